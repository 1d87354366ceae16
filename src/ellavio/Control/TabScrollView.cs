using Xamarin.Forms;

namespace ellavio.Control
{
    /// <summary>
    /// 频道标签横向滚动条
    /// </summary>
    public class TabScrollView : ScrollView
    {
    }
}

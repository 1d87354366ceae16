using Xamarin.Forms;

namespace ellavio.Control
{
    /// <summary>
    /// 聊天输入框: 回车键触发 Completed 的多行输入框
    /// </summary>
    public class ChatEdit : Editor
    {
    }
}

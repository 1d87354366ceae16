using Xamarin.Forms;

namespace ellavio.Pages.News.ListCell
{
    /// <summary>
    /// 首页工具行(工具页的常用工具)
    /// </summary>
    public partial class ToolCell : ViewCell
    {
        public ToolCell()
        {
            InitializeComponent();
        }
    }
}

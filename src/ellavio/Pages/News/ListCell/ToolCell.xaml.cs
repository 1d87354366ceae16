/*
 * Home-list row that reuses the tool tab's static handlers, so its four tap recognizers open the
 * same pages; the wiring must follow InitializeComponent, which creates them.
 */
using Xamarin.Forms;
using ellavio.Pages.tool;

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
            jcTap.Tapped += ToolMain.onJcTapped;
            entdirTap.Tapped += ToolMain.onEntdirTapped;
            materialTap.Tapped += ToolMain.onMaterialTapped;
            quoteTap.Tapped += ToolMain.onQuoteTapped;
        }
    }
}

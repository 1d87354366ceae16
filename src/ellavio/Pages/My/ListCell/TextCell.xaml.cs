/*
 * Row cell whose content comes entirely from its XAML; the code only initializes it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ellavio.Pages.My.ListCell
{
    /// <summary>
    /// 圈子搜索无结果时的提示行
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextCell : ViewCell
    {
        public TextCell()
        {
            InitializeComponent();
        }
    }
}

/*
 * A second selection-list row layout, built only from its compiled XAML, with no code of its own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ellavio.Pages.tool.ListCell
{
    /// <summary>
    /// 选择页规格行
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewCell2 : ViewCell
    {
        public ViewCell2()
        {
            InitializeComponent();
        }
    }
}

/*
 * Option row for a selection list; its layout and bindings are compiled from its XAML at build
 * time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ellavio.Pages.tool.ListCell
{
    /// <summary>
    /// 选择页选项行（钢厂/品名/库房/城市）
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewCell1 : ViewCell
    {
        public ViewCell1()
        {
            InitializeComponent();
        }
    }
}

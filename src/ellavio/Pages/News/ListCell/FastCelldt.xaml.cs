/*
 * Date separator row for the news list, laid out entirely in XAML.
 */
using Xamarin.Forms;

namespace ellavio.Pages.News.ListCell
{
    /// <summary>
    /// 快讯日期分隔行
    /// </summary>
    public partial class FastCelldt : ViewCell
    {
        public FastCelldt()
        {
            InitializeComponent();
        }
    }
}

/*
 * A row with no code of its own; InitializeComponent builds all of it from the XAML markup.
 */
using Xamarin.Forms;

namespace ellavio.Pages.News.ListCell
{
    /// <summary>
    /// 搜索历史标题行(点击清空历史)
    /// </summary>
    public partial class SearchkeyClearCell : ViewCell
    {
        public SearchkeyClearCell()
        {
            InitializeComponent();
        }
    }
}

/*
 * List-row code-behind with no logic: InitializeComponent builds the whole row from its XAML.
 */
using Xamarin.Forms;

namespace ellavio.Pages.News.ListCell
{
    /// <summary>
    /// 热门搜索标题行
    /// </summary>
    public partial class SearchRecommendCell : ViewCell
    {
        public SearchRecommendCell()
        {
            InitializeComponent();
        }
    }
}

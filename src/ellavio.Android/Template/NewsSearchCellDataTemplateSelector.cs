/*
 * Chooses search result cells from a NewsListItem's template string. "1" gives TuWenCell, "4" and
 * "5" give the search keyword cells, "6" gives NewsVicoeCell, "7" gives SearchRecommendCell, and
 * any other value gives DefaultCell. Unlike the news list selector, it has no carousel or ToolCell
 * branch.
 */
using Xamarin.Forms;
using ellavio.Pages.News.ListCell;

namespace ellavio.Template
{
    class NewsSearchCellDataTemplateSelector : DataTemplateSelector
    {
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var news = item as Model.View.NewsListItem;

            // Exact string matches tested in order; template "2", which selects RecommendCell in
            // the news list, falls through to putong here.
            if (news.template == "1")
            {
                return tuji;
            }
            if(news.template == "4")
            {
                return SearchkeyTemplate;
            }
            if(news.template == "5")
            {
                return SearchkeyClearTemplate;
            }
            if(news.template == "6")
            {
                return voicelist;
            }

            if(news.template == "7")
            {
                return  searchrecommend;
            }
            return putong;
        }

        private DataTemplate SearchkeyTemplate = new DataTemplate(()=> new SearchkeyCell());


        private DataTemplate SearchkeyClearTemplate = new DataTemplate(()=> new SearchkeyClearCell());

        private DataTemplate tuji = new DataTemplate(() => new TuWenCell());

        private DataTemplate putong = new DataTemplate(() => new DefaultCell());
        private DataTemplate voicelist = new DataTemplate(()=> new NewsVicoeCell());

        private DataTemplate searchrecommend = new DataTemplate(()=> new SearchRecommendCell());
    }
}

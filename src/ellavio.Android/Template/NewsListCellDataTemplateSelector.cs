/*
 * Picks the news list cell for each item. A HotCarouseModel with type 1 gets the carousel cell,
 * and one with type 0 gets NewsRecVicoeCell. Everything else is read as a NewsListItem, whose
 * template string selects the cell. Strings "1", "2" and "3" map to TuWenCell, RecommendCell and
 * ToolCell, and any other value maps to DefaultCell.
 */
using Xamarin.Forms;
using ellavio.Model.View;
using ellavio.Pages.News.ListCell;

namespace ellavio.Template
{
    class NewsListCellDataTemplateSelector : DataTemplateSelector
    {

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // A HotCarouseModel whose type is neither 0 nor 1 falls through to the NewsListItem
            // path below.
            if (item != null && item is HotCarouseModel)
            {
                var model = item as HotCarouseModel;
                if (model.type == 1)
                {
                    return CarouseImage;
                }
                else if (model.type == 0)
                {
                    return voice;
                }
            }
            var news = item as Model.View.NewsListItem;

            // Exact string equality, so values such as "01" or " 1" match none of the branches and
            // get putong.
            if (news.template == "1")
            {
                return tuji;
            }
            if (news.template == "2")
            {
                return toutiao;
            }
            if(news.template == "3")
            {
                return tool;
            }
            return putong;
        }

        private DataTemplate tuji = new DataTemplate(() => new TuWenCell());

        private DataTemplate putong = new DataTemplate(() => new DefaultCell());

        DataTemplate tool = new DataTemplate(() => new ToolCell());

        private DataTemplate toutiao = new DataTemplate(() => new RecommendCell());

        private DataTemplate CarouseImage = new DataTemplate(() => new CarouselImageCell());

        private DataTemplate voice = new DataTemplate(() => new NewsRecVicoeCell());
    }

}

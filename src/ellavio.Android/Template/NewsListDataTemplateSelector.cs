/*
 * Selects which list view to show for a news ClassItem by its numeric id. Ids 0, 109, 122 and 123
 * get HomeList, NewsFast, VoiceList and VideoList, and any other id gets StandardList.
 */
using Xamarin.Forms;
using ellavio.Model.View;
using ellavio.Pages.News;

namespace ellavio.Template
{
    class NewsListDataTemplateSelector : DataTemplateSelector
    {
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var newsitme = item as Model.View.ClassItem;
            // Any id not listed, for example 110, reaches default and gets st, the StandardList
            // template.
            switch (newsitme.id)
            {
                case 0: //首页
                    return home;
                case 109://快讯
                    return fast;
                case 122://首页原声
                    return voice;
                case 123://视频
                    return video;
                default:
                    return st;
            }
        }

        /// <summary>
        /// Each template is created once per selector, so all items with the same id share one
        /// DataTemplate.
        /// </summary>
        DataTemplate home = new DataTemplate(() => new HomeList());

        DataTemplate st = new DataTemplate(() => new StandardList());

        DataTemplate voice = new DataTemplate(() => new VoiceList());

        DataTemplate fast = new DataTemplate(() => new NewsFast());

        DataTemplate video = new DataTemplate(() => new VideoList());
    }
}

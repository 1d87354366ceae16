/*
 * Chooses by runtime type: FastNewsdtSplit items get FastCelldt, and every other item gets
 * FastCellMessage, including null, since the is test is false for null.
 */
using Xamarin.Forms;
using ellavio.Pages.News.ListCell;

namespace ellavio.Template
{
    class NewsFastDataTemplateSelector : DataTemplateSelector
    {
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if(item is Model.View.FastNewsdtSplit)
            {
                return fastDt;
            }
            return FastMessage;
        }

        /// <summary>
        /// Both templates are created once per selector and shared by all matching items.
        /// </summary>
        DataTemplate fastDt = new DataTemplate(() => new FastCelldt());

        DataTemplate FastMessage = new DataTemplate(() => new FastCellMessage());



    }
}

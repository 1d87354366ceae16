/*
 * Maps a Collect item's numeric type to one of two collection cells. Types 0 and 1 and the tuji
 * and voice NewsClass values use the news-style cell. The word value and every unlisted type use
 * the text-style cell.
 */
using Xamarin.Forms;
using ellavio.Model.Chat;
using ellavio.Model.View;
using ellavio.Pages.My.ListCell;

namespace ellavio.Template
{
    public class CollentCellDataTemplateSelector : DataTemplateSelector
    {
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            Collect model = (Collect)item;
            if (model == null)
            {
                return null;
            }
            // Case labels must be distinct constants, so tuji and voice cannot equal 0 or 1. For
            // example, a type of 0 picks newsCell, and an unlisted type falls through to txtCell.
            switch (model.type)
            {
                case 0:
                case 1:
                case (int)NewsClass.tuji:
                case (int)NewsClass.voice:
                    return newsCell;
                case (int)NewsClass.word:
                    return txtCell;
            }

            return txtCell;
        }

        private DataTemplate newsCell = new DataTemplate(() => new NewsCollectionCell());

        private DataTemplate txtCell = new DataTemplate(() => new TxtCollectionCell());
    }
}

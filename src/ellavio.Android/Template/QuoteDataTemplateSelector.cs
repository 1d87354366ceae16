/*
 * Shows Quotedata rows as QuoteView1, and a row whose no equals -1 as QuoteViewButton.
 */
using Xamarin.Forms;
using ellavio.Pages.tool.quote.Cell;

namespace ellavio.Template
{
    class QuoteDataTemplateSelector : DataTemplateSelector
    {
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // A direct cast, so every item must be a Quotedata; only no equal to -1 selects the
            // button cell.
            if (((ellavio.Model.Tool.Quotedata)item).no == -1)
            {
                return but;
            }
            return quote;

        }

        private DataTemplate but = new DataTemplate(() => new QuoteViewButton());

        private DataTemplate quote = new DataTemplate(() => new QuoteView1());
    }
}

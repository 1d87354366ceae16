/*
 * Returns the same template for every item, choosing it once from the title passed at
 * construction.
 */
using Xamarin.Forms;
using ellavio.Pages.tool.ListCell;

namespace ellavio.Template
{
    class ToolListCellDataTemplateSelector : DataTemplateSelector
    {
        private DataTemplate dt;
        public ToolListCellDataTemplateSelector(string title)
        {
            // Exact string match on the title: that literal gives ViewCell2, and any other title,
            // including null, gives ViewCell1.
            if ("规格" == title)
            {
                dt = new DataTemplate(() => new ViewCell2());
            }
            else
            {
                dt = new DataTemplate(() => new ViewCell1());
            }
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return dt;
        }

    }
}

/*
 * Renders Material items as entry cells, except an item whose id is -1, which gets the button
 * cell.
 */
using Xamarin.Forms;
using ellavio.Pages.tool.material.cell;

namespace ellavio.Template
{
    class MaterialListDataTemplateSelector : DataTemplateSelector
    {
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // A direct cast to Material; only id -1 selects MaterialButtonCell, and any other id,
            // including 0, selects MaterialEntryCell.
            if (((ellavio.Model.Tool.Material)item).id == -1)
            {
                return but;
            }
            return quote;
        }

        private DataTemplate but = new DataTemplate(() => new MaterialButtonCell());

        private DataTemplate quote = new DataTemplate(() => new MaterialEntryCell());
    }
}

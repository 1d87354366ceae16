/*
 * Shows a ServerCircle with id 0 using the My page TextCell, and every other circle using
 * DefaultCell.
 */
using Xamarin.Forms;
using ellavio.Model;

namespace ellavio.Template
{
    public class CircleListCellDataTemplateSelector : DataTemplateSelector
    {
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var id = (item as ServerCircle).id;
            // Only an id of exactly 0 picks t_cell; any other id, for example 5, picks d_cell.
            if (id == 0)
            {
                return t_cell;
            }
            else
            {
                return d_cell;
            }
        }

        private DataTemplate d_cell = new DataTemplate(() => new ellavio.Pages.My.ListCell.DefaultCell());

        private DataTemplate t_cell = new DataTemplate(() => new ellavio.Pages.My.ListCell.TextCell());
    }
}

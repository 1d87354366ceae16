/*
 * Broadcasts the ServerCircle bound to a tapped row through MessagingCenter, sending the cell
 * itself as the sender.
 */
using AsNum.XFControls;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.Model;

namespace ellavio.Pages.My.ListCell
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DefaultCell : ViewCell
    {
        /// <summary>
        /// Subscribers must use this message name and DefaultCell as the sender type to receive the
        /// circle.
        /// </summary>
        public const string AddCircleComplated = "AddCircleComplated";

        public DefaultCell()
        {
            InitializeComponent();
            
        }


        /// <summary>
        /// 选择事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void updateCircle_Tapped(System.Object sender, System.EventArgs e)
        {
            // The casts require the tapped sender to be a StackLayout bound to a ServerCircle;
            // anything else throws InvalidCastException.
            var circle = (ServerCircle)((StackLayout)sender).BindingContext;
            MessagingCenter.Send(this, AddCircleComplated, circle);
        }
    }
}

/*
 * Sizes the cell's image and shows a label when its bound news item has isimg equal to 2, redone
 * each time the binding context changes.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.Model.View;

namespace ellavio.Pages.News.ListCell
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TuWenCell : ViewCell
	{
		public TuWenCell ()
		{
			InitializeComponent ();
            this.BindingContextChanged += TuWenCell_BindingContextChanged;
         
        }
        private void TuWenCell_BindingContextChanged(object sender, EventArgs e)
        {
            // A null context casts to null and hides the label; a non-NewsListItem context throws.
            var data = (NewsListItem)this.BindingContext;
            AbsoluteLayout.SetLayoutFlags(img, AbsoluteLayoutFlags.WidthProportional);
            // Height tracks screen width minus 20, e.g. width 380 gives 360 × 0.4225… ≈ 152.1.
            AbsoluteLayout.SetLayoutBounds(img, new Rectangle(0, 0.5, 1,(MainPage.ScreenWidth-20)*0.4225352112676056));
            if (data != null && data.isimg == 2)
            {
                IsTujiLabel.IsVisible = true;
            }
            else
            {
                IsTujiLabel.IsVisible = false;
            }
        }
	}
}

/*
 * A list cell for a news item that copies the item's title into its label each time the cell's
 * binding context changes.
 */
namespace ellavio.Pages.News.ListCell {
    using global::System;
    using global::System.Collections.Generic;
    using global::Xamarin.Forms;
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class RecommendCell : global::Xamarin.Forms.ViewCell {
        
        public RecommendCell() {
            this.InitializeComponent();
            this.BindingContextChanged += this.RecommendCell_BindingContextChanged;
        }
        
        private void RecommendCell_BindingContextChanged(object sender, global::System.EventArgs e) {
            ellavio.Model.View.NewsListItem info = (ellavio.Model.View.NewsListItem)this.BindingContext;
            // A null context or a null title leaves the label's current text as it is rather than
            // blanking it.
            if (info != null) {
                if (info.title != null) {
                    this.TitleLabel.Text = info.title;
                }
            }
        }
    }
}

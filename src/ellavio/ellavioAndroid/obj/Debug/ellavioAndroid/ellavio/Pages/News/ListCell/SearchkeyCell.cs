/*
 * A list cell for a search-history keyword: binding an item whose state is 1 hides its stack
 * layout, and tapping delete passes the item's title to the enclosing page's
 * DeleteHistoryKeyClick.
 */
namespace ellavio.Pages.News.ListCell {
    using global::System;
    using global::System.Collections.Generic;
    using global::Xamarin.Forms;
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class SearchkeyCell : global::Xamarin.Forms.ViewCell {
        
        public const string DeleteHistoryKey = "DeleteHistoryKey";
        
        public SearchkeyCell() {
            this.InitializeComponent();
            this.BindingContextChanged += this.SearchkeyCell_BindingContextChanged;
        }
        
        private void SearchkeyCell_BindingContextChanged(object sender, global::System.EventArgs e) {
            ellavio.Model.View.NewsListItem item = (ellavio.Model.View.NewsListItem)this.BindingContext;
            if (item != null) {
                // Only state 1 changes visibility; any other state leaves the layout as it
                // currently is.
                if (item.state == 1) {
                    this.Stacklayout.IsVisible = false;
                }
            }
        }
        
        private void onDelTapped(object sender, global::System.EventArgs args) {
            // The page is found from this cell and cast to NewsSearch, so the cell must be hosted
            // inside that page.
            ellavio.Model.View.NewsListItem info = (ellavio.Model.View.NewsListItem)this.BindingContext;
            ((NewsSearch)(global::ellavio.Logic.Utility.PageUtility.FindPage(this))).DeleteHistoryKeyClick(info.title);
        }
    }
}

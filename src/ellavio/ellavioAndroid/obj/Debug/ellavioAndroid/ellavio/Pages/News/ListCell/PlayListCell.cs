/*
 * A list cell that shows a play-list entry's title, rewriting its label whenever the cell's
 * binding context changes and falling back to a fixed placeholder string when the entry has no
 * title.
 */
namespace ellavio.Pages.News.ListCell {
    using global::System;
    using global::System.Collections.Generic;
    using global::Xamarin.Forms;
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class PlayListCell : global::Xamarin.Forms.ViewCell {
        
        public PlayListCell() {
            this.InitializeComponent();
            // The title is set by hand in this handler, so each newly bound item updates the
            // label.
            this.BindingContextChanged += this.PlayListCell_BindingContextChanged;
        }
        
        private void PlayListCell_BindingContextChanged(object sender, global::System.EventArgs e) {
            ellavio.Model.View.PlayListModel info = (ellavio.Model.View.PlayListModel)this.BindingContext;
            if (info == null) {
                return;
            }
            this.Title.Text = info.title == null ? "无题" : info.title;
        }
    }
}

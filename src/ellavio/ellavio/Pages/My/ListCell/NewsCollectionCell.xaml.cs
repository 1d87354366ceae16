/*
 * Shows one collected item in a list, labelling its type whenever the cell is bound and passing
 * the item to the hosting page's DelCollection when the delete control is tapped. The page is
 * looked up at tap time: MyCollectionSearch is checked first and any other page is treated as
 * MyCollection.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.Logic.Utility;

namespace ellavio.Pages.My.ListCell
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsCollectionCell : ViewCell
    {
        public NewsCollectionCell()
        {
            InitializeComponent();
            // Subscribing here lets the label refresh each time the cell is rebound, as when cells
            // are reused.
            BindingContextChanged += NewsCollectionCell_BindingContextChanged;

        }
        void NewsCollectionCell_BindingContextChanged(object sender, EventArgs e)
        {
            // The context is cast to Collect, and a null context is skipped.
            var data = (Model.Chat.Collect)BindingContext;
            if (data != null)
            {
                // Only the tuji and voice types set text, so any other type keeps the label's
                // existing text.
                if (data.type == (int)Model.View.NewsClass.tuji)
                {
                    typeLabel.Text = "图集";
                }
                else if (data.type == (int)Model.View.NewsClass.voice)
                {
                    typeLabel.Text = "语音";
                }
            }
        }

        void OndelTapped(object sender, EventArgs e)
        {
            var data = (Model.Chat.Collect)BindingContext;
            if (data != null)
            {
                var page = PageUtility.FindPage(this);
                // Any page that is not MyCollectionSearch is cast to MyCollection.
                if (page is MyCollectionSearch)
                {
                    ((MyCollectionSearch)page).DelCollection(data);
                }
                else
                {
                    ((MyCollection)page).DelCollection(data);
                }
            }
        }
    }
}

/*
 * Shows a popup list of playlist entries built from a ViocePlayList binding context, with the
 * entry at its position highlighted as current. Tapping a different entry broadcasts that entry's
 * index through MessagingCenter under ChangeViocePlay, and the popup then closes.
 */
using AsNum.XFControls;
using ModernHttpClient;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Extensions;
using ellavio.Pages.News.ListCell;
using System;
using System.Collections.ObjectModel;
using ellavio.Model.News;
using ellavio.Model.View;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ellavio.Pages.News.NewsPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VoicePlayListPoppuPage : PopupPage
    {
        public const string pageName = "ellavio.Pages.News.NewsPage.VoicePlayListPoppuPage";
        /// <summary>
        /// Message key that subscribers listen for, with this page as sender and the tapped entry's
        /// int index as the argument.
        /// </summary>
        public const string ChangeViocePlay = "ChangeViocePlay";
        ObservableCollection<PlayListModel> list = new ObservableCollection<PlayListModel>();
        /// <summary>
        /// Stays -1 until a binding context marks an entry as current; then it holds that entry's
        /// id.
        /// </summary>
        private int Currentid = -1;
        public VoicePlayListPoppuPage()
        {
            InitializeComponent();
            // Entries added to this collection later appear in the list view without reassigning
            // ItemsSource.
            Listview.ItemsSource = list;
           Listview.ItemTemplate = new DataTemplate(typeof(PlayListCell));
            Listview.ItemTapped += Listview_ItemTapped;
            this.BindingContextChanged += VoicePlayListPoppuPage_BindingContextChanged;
        }

        private void VoicePlayListPoppuPage_BindingContextChanged(object sender, EventArgs e)
        {
            var data =BindingContext as ViocePlayList;
            // Contexts that are null or not a ViocePlayList are ignored.
            if (data == null) {
                return;
            }
            for (int i = 0; i < data.list.Count; i++)
            { 
                string color = "#5c5c5c";
                bool flag = false;
                // For example, with position 2 the third entry gets color #4db3d3 and visible
                // true, and every other entry gets #5c5c5c and false.
                if (data.position == i)
                {
                    color = "#4db3d3";
                    flag = true;
                    Currentid = data.list[i].id;
                }
                else {
                    color = "#5c5c5c";
                    flag = false;
                }
                list.Add(new PlayListModel() { 
                    id = data.list[i].id,title=data.list[i].title,color= color,visible=flag
                });
            }
           

        }

        void Listview_ItemTapped(object sender, ItemTappedEventArgs e)
        {
             var dd=Listview.SelectedItem as PlayListModel;
            // Tapping the current entry sends no message; the popup only closes.
            if (Currentid != dd.id)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    // The index sent is that of the first entry whose id matches the tapped one.
                    if (dd.id == list[i].id)
                    {
                        MessagingCenter.Send(this, ChangeViocePlay, i);
                        break;
                    }
                }
            }
            // Runs whether or not a message was sent.
            Navigation.PopPopupAsync();
        }
        void OnCloseTapped(object sender, EventArgs args)
        {
            Navigation.PopPopupAsync();

        }
    }
}

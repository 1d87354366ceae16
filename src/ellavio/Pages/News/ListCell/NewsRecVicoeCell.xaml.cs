/*
 * Row that lists the titles from a HotCarouseModel as tappable labels, rebuilding them whenever
 * the binding context changes. Each label keeps its own index as its binding context. A tap opens
 * VoiceDetailPage with that index and the whole list, subject to PageUtility's open check, which
 * blocks a repeat within one second while that page is already on top.
 */
using System;
using Xamarin.Forms;
using ellavio.Logic.Utility;
using ellavio.Model.View;
using ellavio.Pages.News.NewsPage;

namespace ellavio.Pages.News.ListCell
{
    /// <summary>
    /// 首页语音播报条: 每条语音一行，点击进入播放页
    /// </summary>
    public partial class NewsRecVicoeCell : ViewCell
    {
        public NewsRecVicoeCell()
        {
            InitializeComponent();
            BindingContextChanged += NewsRecVicoeCell_BindingContextChanged;
        }

        void NewsRecVicoeCell_BindingContextChanged(object sender, EventArgs e)
        {
            var model = BindingContext as HotCarouseModel;
            // Cleared first so a reused cell never keeps labels from its previous item; a null
            // model or list leaves the row empty.
            voiceLayout.Children.Clear();
            if (model == null || model.list == null)
                return;
            for (int i = 0; i < model.list.Count; i++)
            {
                // The label's binding context holds the index i, which OnVoiceTapped reads back.
                var label = new Label { Text = model.list[i].title, FontSize = 14, TextColor = Color.FromHex("#5C5C5C"), LineBreakMode = LineBreakMode.TailTruncation, BindingContext = i };
                var tap = new TapGestureRecognizer();
                tap.Tapped += OnVoiceTapped;
                label.GestureRecognizers.Add(tap);
                voiceLayout.Children.Add(label);
            }
        }

        void OnVoiceTapped(object sender, EventArgs e)
        {
            if (PageUtility.OpenPageVerification(VoiceDetailPage.pageName))
            {
                var page = new VoiceDetailPage();
                // Example: tapping the third label opens the player at position 2 of the same
                // list.
                page.BindingContext = new ViocePlayList { position = (int)((Label)sender).BindingContext, list = ((HotCarouseModel)BindingContext).list };
                // Navigates through the hosting page found by walking up the parents.
                PageUtility.FindPage(this).Navigation.PushAsync(page);
            }
        }
    }
}

/*
 * Shows one chat text message on its own page: the bound object's string fills a label, tapping
 * the back control or the blank area pops the page, and a long press opens a multiselect page for
 * that text. Analytics page-start is logged on construction, and page-end is logged on hardware
 * back or on the first tap-back.
 */
using FFImageLoading.Forms;
using FormsControls.Base;
using System;
using System.Timers;
using Xamarin.Forms;
using ellavio.Model.DB;
using Plugin.MediaManager;
using Xamarin.Forms.Internals;
using Plugin.Media.Abstractions;
using Plugin.Media;
using Acr.UserDialogs;
using Xamarin.Forms.Xaml;

namespace ellavio.Pages.Chat
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatTxt : ContentPage, IAnimationPage
    {
        public const string pageName = "ellavio.Pages.Chat.ChatTxt";

        /// <summary>
        /// Set by the first back tap so repeated taps pop and log page-end only once; nothing here
        /// resets it.
        /// </summary>
        private bool flag = false;
        private bool isScroll = false;

        public ChatTxt()
        {
            // PageAnimation has only a getter, so it can be assigned only in the constructor.
            PageAnimation = new FadePageAnimation() { Duration = AnimationDuration.Short };

            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            this.BindingContextChanged += ChatTxt_BindingContextChanged;
            flag = false;
            this.list.Scrolled += List_Scrolled;
            ellavio.DS.DSHelper.UmengAnalytics.PageStart("查看文字信息页");
        }

        /// <summary>
        /// Shares back_Tapped's once-only guard, so the blank area and the back control cannot both
        /// pop the page.
        /// </summary>
        private void blankspace_Tapped(object sender, EventArgs e)
        {
            back_Tapped(sender, e);
        }

        private void ChatTxt_BindingContextChanged(object sender, EventArgs e)
        {
            // The label shows whatever ToString returns, so any bound type works.
            clabel.Text = BindingContext.ToString();
        }

        void List_Scrolled(object sender, ScrolledEventArgs e)
        {
            isScroll = true;
        }

        protected override bool OnBackButtonPressed()
        {
            ellavio.DS.DSHelper.UmengAnalytics.PageEnd("查看文字信息页");
            return base.OnBackButtonPressed();
        }

        private void back_Tapped(object sender, EventArgs e)
        {
            if (flag)
                return;

            flag = true;
            ellavio.DS.DSHelper.UmengAnalytics.PageEnd("查看文字信息页");
            Navigation.PopAsync();
        }

        void OnLongPressing(object sender, EventArgs e)
        {
            // Builds a fresh message from the label text alone, so fields other than type and
            // content keep their defaults.
            var item = new ChatMessage();
            item.ContentType = ContentType.Chat_Text;
            item.Content = clabel.Text;
            var page = new Multiselect();
            page.BindingContext = item;
            this.Navigation.PushAsync(page);
        }

        public IPageAnimation PageAnimation
        {
            get;
        }

        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }
    }
}

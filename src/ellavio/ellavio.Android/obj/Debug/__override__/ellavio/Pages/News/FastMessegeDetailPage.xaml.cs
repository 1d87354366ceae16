/*
 * Shows one quick-news text on a page without a navigation bar. The text is copied from the
 * binding context into clabel whenever that context changes. A long press opens a popup menu, and
 * the page listens over MessagingCenter for the menu's "SendTappedMenu" integer: 0 shares the text
 * and 1 copies it to the clipboard. The hardware back button and the back tap both end the
 * analytics page session and drop that subscription.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MR.Gestures;
using FormsControls.Base;
using Newtonsoft.Json;
using ellavio.DS;
using DSHelper = ellavio.DS.DSHelper;
using Acr.UserDialogs;
using ellavio.Logic.Utility;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;

namespace ellavio.Pages.News
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FastMessegeDetailPage : ContentPage, IAnimationPage
    {
        public const string pageName = "ellavio.Pages.News.FastMessegeDetailPage";

        public FastMessegeDetailPage()
        {
            // IsClose starts true so long presses open the menu until back_Tapped clears it.
            IsClose = true;
            PageAnimation = new FadePageAnimation() { Duration = AnimationDuration.Short };

            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            BindingContextChanged += ChatTxt_BindingContextChanged;
            list.Scrolled += List_Scrolled;

            DSHelper.UmengAnalytics.PageStart("查看快讯信息详情");
            // The subscription is tied to this page instance, so each exit path below removes it.
            MessagingCenter.Subscribe<FastPopuMenu, int>(this, "SendTappedMenu", OnMenuTapped);
        }

        private void OnMenuTapped(FastPopuMenu arg1, int value)
        {
            // Values other than 0 and 1 do nothing.
            if (value == 0)
            {
                //分享
                DSHelper.Share.ShareText(clabel.Text, "http://app.example/");
            }
            else if (value == 1)
            {
                //复制文本
                DependencyService.Get<IExternal>().copy(clabel.Text);
                UserDialogs.Instance.Toast("内容已复制到粘贴版");
            }
        }

        private void ChatTxt_BindingContextChanged(object sender, EventArgs e)
        {
            // Whatever object is bound, its ToString result becomes the text that is shown, shared
            // and copied.
            clabel.Text = BindingContext.ToString();
        }

        private void List_Scrolled(object sender, ScrolledEventArgs e)
        {
            isScroll = true;
        }

        protected override bool OnBackButtonPressed()
        {
            DSHelper.UmengAnalytics.PageEnd("查看快讯信息详情");
            MessagingCenter.Unsubscribe<FastPopuMenu, int>(this, "SendTappedMenu");

            return base.OnBackButtonPressed();
        }

        private bool isScroll, IsClose;

        #region 长按菜单
        private void OnLongPressing(object sender, LongPressEventArgs args)
        {
            if (IsClose)
            {
                PopupPage popupPage = new FastPopuMenu();
                Navigation.PushPopupAsync(popupPage);
            }
        }
        #endregion

        #region 返回关闭页面
        private void back_Tapped(object sender, EventArgs e)
        {
            // Teardown and navigation run only when DelayOperate returns true for this key with
            // 1000.
            if (PageUtility.DelayOperate("ellavio.Pages.News.FastMessegeDetailPageback", 1000))
            {
                // Clearing IsClose stops later long presses from pushing another popup while the
                // page is popping.
                IsClose = false;
                DSHelper.UmengAnalytics.PageEnd("查看快讯信息详情");
                MessagingCenter.Unsubscribe<FastPopuMenu, int>(this, "SendTappedMenu");

                Navigation.PopAsync();
            }
        }
        #endregion

        /// <summary>
        /// Get-only, so the short fade set in the constructor cannot be replaced.
        /// </summary>
        public IPageAnimation PageAnimation { get; }

        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }
    }
}

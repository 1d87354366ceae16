/*
 * Shows a help web page with the navigation bar hidden, and pauses or resumes a video in that page
 * when the app sleeps or resumes. The constructor loads the page, starts page analytics and
 * subscribes to the app sleep and resume events. Both the on-screen back tap and the hardware back
 * button move back through the web history first. Only when no web history is left do they end
 * analytics, unsubscribe and leave the page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FormsControls.Base;
using ellavio.Logic.Utility;
using Acr.UserDialogs;
using ellavio.DS.DSHelper;
using ellavio.Model.Massage;

namespace ellavio.Pages.My
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyProblem : ContentPage, IAnimationPage
    {
        public const string pageName = "ellavio.Pages.My.MyProblem";
        public IPageAnimation PageAnimation { get; } = new PushPageAnimation
        {
            Duration = AnimationDuration.Normal,
            Subtype = AnimationSubtype.FromLeft
        };
        /// <summary>
        /// Set for 300 ms after a handled back tap; a tap that arrives while it is set is ignored
        /// and clears it.
        /// </summary>
        bool flag;
        public MyProblem()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            // When offline the constructor stops here, so the web view gets no source and the
            // sleep and resume handlers are never subscribed.
            if (NetworkUtility.InternetConnectionStatus() == ellavio.Model.Network.NetworkStatus.NotReachable)
            {
                UserDialogs.Instance.Toast("请先打开您的网络");
                return;
            }
            wv.Source = "http://faq.example/problem";
            UmengAnalytics.PageStart("常见问题页");
            // These handlers run script against a player object that the loaded page is expected
            // to define.
            GM.App_OnSleep.Sub(this, OnAppSleep);
            GM.App_OnResume.Sub(this, OnAppResume);
        }

        void OnAppResume(object obj)
        {
            wv.Eval("player.playVideo()");
        }

        void OnAppSleep(object obj)
        {
            wv.Eval("player.pauseVideo()");
        }

        void back_Tapped(object sender, EventArgs e)
        {
            if (flag) { flag = false; return; }
            flag = true;
            // Web history is unwound first; only with no back entry left does the page end
            // analytics, drop both subscriptions and pop.
            if (wv.CanGoBack)
                wv.GoBack();
            else
            {
                UmengAnalytics.PageEnd("常见问题页");
                GM.App_OnResume.Unsub(this);
                GM.App_OnSleep.Unsub(this);
                Navigation.PopAsync();
            }
            // Returning false makes the timer fire once, clearing the flag after 300 ms.
            Device.StartTimer(TimeSpan.FromMilliseconds(300), () =>
            {
                flag = false;
                return false;
            });
        }

        /// <summary>
        /// Returning true consumes the hardware press while the web view still has history to go
        /// back through.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (wv.CanGoBack)
            {
                wv.GoBack();
                return true;
            }
            UmengAnalytics.PageEnd("常见问题页");
            GM.App_OnResume.Unsub(this);
            GM.App_OnSleep.Unsub(this);
            return base.OnBackButtonPressed();
        }


        public void OnAnimationStarted(bool isPopAnimation)
        {}


        public void OnAnimationFinished(bool isPopAnimation)
        {}

    }
}

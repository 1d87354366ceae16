/*
 * Terms-of-service page that slides in from the right, hides the navigation bar, and records
 * analytics around its display. The back tap ends the analytics page before popping, so leaving
 * through that control keeps the start and end paired.
 */
using System;
using FormsControls.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.DS.DSHelper;

namespace ellavio.Pages.My
{
    /// <summary>
    /// 服务条款
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyAgreement : ContentPage, IAnimationPage
    {
        public const string pageName = "ellavio.Pages.My.MyAgreement";

        public MyAgreement()
        {
            // PageAnimation is a get-only auto-property, so it can only be assigned in the
            // constructor.
            PageAnimation = new PushPageAnimation() { Duration = AnimationDuration.Medium, Subtype = AnimationSubtype.FromRight };
            InitializeComponent();
            UmengAnalytics.PageStart("服务条款");
            NavigationPage.SetHasNavigationBar(this, false);
        }

        public IPageAnimation PageAnimation { get; }

        void back_Tapped(object sender, EventArgs e)
        {
            UmengAnalytics.PageEnd("服务条款");
            Navigation.PopAsync();
        }

        /// <summary>
        /// IAnimationPage hooks left empty.
        /// </summary>
        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }
    }
}

/*
 * Shows a full-screen statement page, pushed with a slide-from-right animation, whose binding
 * context carries an integer type that is forwarded to the steel-selection page when the user
 * agrees. Both ways of leaving, the back tap and the hardware back button, report the page end to
 * analytics.
 */
using FormsControls.Base;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.Logic.Utility;

namespace ellavio.Pages.tool.material
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Statement : ContentPage, IAnimationPage
    {
        public const string pageName = "ellavio.Pages.tool.material.Statement";
        /// <summary>
        /// Stays -1 until a binding context arrives, which keeps AgreementClick from navigating.
        /// </summary>
        int type = -1;
        public IPageAnimation PageAnimation { get; } = new PushPageAnimation()
        {
            Duration = AnimationDuration.Short,
            Subtype = AnimationSubtype.FromRight
        };

        public Statement()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            this.BindingContextChanged += Statement_BindingContextChanged; ;
        }

        void Statement_BindingContextChanged(object sender, EventArgs e)
        {
            // The binding context must be a boxed int, and any other value makes this unboxing
            // throw.
            type = (int)BindingContext;
        }
        private void onBackTapped(object sender, EventArgs args)
        {
            Navigation.PopAsync(true);
            DS.DSHelper.UmengAnalytics.PageEnd("材质书免责声明页");
        }

        void AgreementClick(object sender, EventArgs args)
        {            
            // Navigation needs both a positive type and a passing page check for the target page.
            if (type > 0 && PageUtility.OpenPageVerification(MulSelectSteel.pageName))
            {
                var page = new MulSelectSteel() { BindingContext= type };
                Navigation.PushAsync(page);
            }
        }
        protected override bool OnBackButtonPressed()
        {
            DS.DSHelper.UmengAnalytics.PageEnd("材质书免责声明页");
            return base.OnBackButtonPressed();
        }
        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }
    }
}

/*
 * Lets the user set a new password for a mobile number that arrives as the page's binding context.
 * The constructor subscribes to the "UpdatePassComplated" message, and Button_Clicked checks both
 * entries and then starts UserClient.UpdatePass with the mobile and trimmed password. The server's
 * reply comes back through MessagingCenter to UpdatePassed rather than as a return value. Every
 * way of leaving the page (success, the back tap or the hardware back button) ends the analytics
 * page and unsubscribes first.
 */
using Acr.UserDialogs;
using FormsControls.Base;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.Logic.Api;
using ellavio.Logic.Utility;
using ellavio.Model;
using ellavio.Model.Server;

namespace ellavio.Pages.RegLogin
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyPwdReset : ContentPage, IAnimationPage
    {
        public const string pageName = "ellavio.Pages.RegLogin.MyPwdReset";

        private string mobile;

        public IPageAnimation PageAnimation { get; }

        public MyPwdReset()
        {
            mobile = string.Empty;
            PageAnimation = new PushPageAnimation()
            {
                Duration = AnimationDuration.Short,
                Subtype =AnimationSubtype.FromLeft
            };
            InitializeComponent();
            // The subscription stays active until CancelListening runs, and only a UserClient
            // sender is delivered to UpdatePassed.
            MessagingCenter.Subscribe<UserClient, ServerState>(this, "UpdatePassComplated", UpdatePassed);
            flag = false;
            this.BindingContextChanged += MyPwdReset_BindingContextChanged;
            ControlUtility.TextClear(pass, pclear, passclear);
            ControlUtility.TextClear(pass1, pclear1, passclear1);
            DS.DSHelper.UmengAnalytics.PageStart("找回密码修改密码页");
            NavigationPage.SetHasNavigationBar(this, false);
        }

        private void MyPwdReset_BindingContextChanged(object sender, EventArgs e)
        {
            // The mobile number is whatever the binding context's ToString returns, so the caller
            // must set it before submitting; until then an empty string is sent.
            mobile = BindingContext.ToString();
        }

        private void UpdatePassed(UserClient arg1, ServerState arg2)
        {
            UserDialogs.Instance.HideLoading();
            // Only status 1 counts as success. Any other status shows the server's error and keeps
            // the page and subscription alive so the user can retry.
            if (arg2.status == 1)
            {
                UserDialogs.Instance.Toast("密码修改成功");
                CancelListening();
                DS.DSHelper.UmengAnalytics.PageEnd("找回密码修改密码页");
                Navigation.PopAsync();
                return;
            }
            UserDialogs.Instance.Toast(arg2.error);
        }

        private bool flag;
        private void back_Tapped(object sender, EventArgs e)
        {
            // Guards against repeated taps so PageEnd and PopAsync run once; the flag is never
            // reset.
            if (flag) return;
            flag = true;
            DS.DSHelper.UmengAnalytics.PageEnd("找回密码修改密码页");
            CancelListening();
            Navigation.PopAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            DS.DSHelper.UmengAnalytics.PageEnd("找回密码修改密码页");
            CancelListening();
            return base.OnBackButtonPressed();
        }

        private void CancelListening()
        {
            MessagingCenter.Unsubscribe<UserClient, ServerState>(this, "UpdatePassComplated");
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            // Checks run in this order: password not blank, trimmed length 6 to 16, confirmation
            // not blank, then both match. For example, "  abc12  " trims to 5 characters and is
            // rejected.
            if (string.IsNullOrEmpty(pass.Text) || string.IsNullOrEmpty(pass.Text.Trim()))
            {
                UserDialogs.Instance.Toast("请输入密码");
                return;
            }
            if (pass.Text.Trim().Length < 6)
            {
                UserDialogs.Instance.Toast("密码长度不能小于6位");
                return;
            }
            if (pass.Text.Trim().Length > 16)
            {
                UserDialogs.Instance.Toast("密码长度不能超过16位");
                return;
            }
            if (string.IsNullOrEmpty(pass1.Text) || string.IsNullOrEmpty(pass1.Text.Trim()))
            {
                UserDialogs.Instance.Toast("请输入确认密码");
                return;
            }
            if (pass1.Text.Trim() != pass.Text.Trim())
            {
                UserDialogs.Instance.Toast("两次输入的密码不一致");
                return;
            }
            UserClient userClient = new UserClient();
            //mobile, password
            Dictionary<string, string> d = new Dictionary<string, string>();
            d.Add("mobile", mobile);
            d.Add("password", pass.Text.Trim());
            UserDialogs.Instance.ShowLoading("数据提交中");
            // The result arrives later as a message; UpdatePassed hides the loading dialog shown
            // above.
            userClient.UpdatePass(d);
        }

        /// <summary>
        /// Empty callbacks that the IAnimationPage interface requires.
        /// </summary>
        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }
    }
}

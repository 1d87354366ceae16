/*
 * Runs a change-password page: it checks the old password, the new password (at least 6 characters
 * after trimming) and a matching confirmation, then sends the mobile number and both passwords
 * through UserClient.UpdatePassword behind a loading dialog. The server's answer arrives later as
 * an "UpdatePasswordComplated" message that UpdatePassworded handles. That handler either closes
 * the page or lets the user try again. Success, the hardware back button and the tapped back
 * control each remove the message subscription and end the analytics page before leaving.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FormsControls.Base;
using FFImageLoading.Forms;

namespace ellavio.Pages.My
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyModifyPwd : ContentPage, IAnimationPage
    {
        public const string pageName = "ellavio.Pages.My.MyModifyPwd";
                
        public MyModifyPwd()
        {
            // PageAnimation is get-only, so it can only be set here in the constructor; the page
            // slides in from the right.
            this.PageAnimation = new PushPageAnimation() { Duration = AnimationDuration.Short, Subtype = AnimationSubtype.FromRight };
            InitializeComponent();
            // The system bar is hidden, so back_Tapped provides the way back.
            NavigationPage.SetHasNavigationBar(this, false);
            flag = false;
            
            ellavio.Logic.Utility.ControlUtility.TextClear(oldpass, this.oclear, this.oldpassclear);
            ellavio.Logic.Utility.ControlUtility.TextClear(newpass, this.nclear, this.newpassclear);
            ellavio.Logic.Utility.ControlUtility.TextClear(newpass1, this.nclear1, this.newpassclear1);


            //订阅消息
            MessagingCenter.Subscribe<ellavio.Logic.Api.UserClient, ellavio.Model.Server.ServerState>(this, "UpdatePasswordComplated", UpdatePassworded);

            // Matched by a PageEnd call on each of the three exit paths below.
            ellavio.DS.DSHelper.UmengAnalytics.PageStart("修改密码页");
        }

        /// <summary>
        /// 修改密码回应
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="ss"></param>
        private void UpdatePassworded(ellavio.Logic.Api.UserClient sender, ellavio.Model.Server.ServerState ss)
        {
            // Hidden before either branch, so the failure toast is not left behind the loading
            // dialog.
            Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            // Only status 1 counts as success; any other value shows the server's error text.
            if (ss.status == 1)
            {
                ellavio.DS.DSHelper.UmengAnalytics.PageEnd("修改密码页");
                Acr.UserDialogs.UserDialogs.Instance.Toast("修改成功", null);
                // Unsubscribing before the pop stops later messages from reaching a page that has
                // been closed.
                MessagingCenter.Unsubscribe<ellavio.Logic.Api.UserClient, ellavio.Model.Server.ServerState>(this, "UpdatePasswordComplated");
                Navigation.PopAsync();
            }
            else
            {
                // Re-enables the button that next_button_Clicked disabled, so the user can retry.
                this.next_button.IsEnabled = true;
                Acr.UserDialogs.UserDialogs.Instance.Toast(ss.error, null);
            }
        }

        /// <summary>
        /// 下一步
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void next_button_Clicked(object sender, EventArgs e)
        {
            // Disabled at once to block double submits; each failed check re-enables it before
            // returning.
            this.next_button.IsEnabled = false;
            // Null is tested before Trim so Trim never runs on null; input made only of spaces
            // counts as empty.
            if (this.oldpass.Text == null || string.IsNullOrEmpty(this.oldpass.Text.Trim()))
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast("请输入旧密码", null);
                next_button.IsEnabled = true;
                return;
            }

            if (this.newpass.Text == null || string.IsNullOrEmpty(this.newpass.Text.Trim()))
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast("请输入新密码", null);
                next_button.IsEnabled = true;
                return;
            }

            // Length is measured after trimming, e.g. "  abc12  " gives 5 and is rejected.
            if (this.newpass.Text.Trim().Length < 6)
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast("密码长度不能小于6位", null);
                next_button.IsEnabled = true;
                return;
            }

            if (this.newpass1.Text == null || string.IsNullOrEmpty(this.newpass1.Text.Trim()))
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast("请输入确认密码", null);
                next_button.IsEnabled = true;
                return;
            }

            // Both sides are trimmed, so "abc123 " and "abc123" count as equal.
            if (this.newpass.Text.Trim() != this.newpass1.Text.Trim())
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast("两次输入的密码不一致", null);
                next_button.IsEnabled = true;
                return;
            }

            Dictionary<string, string> query = new Dictionary<string, string>();
            // Needs ChatCache.user to be set.
            query.Add("mobile", ellavio.Logic.Utility.ChatCache.user.mobile);
            query.Add("oldpassword", this.oldpass.Text.Trim());
            query.Add("password", this.newpass.Text.Trim());

            var client = new ellavio.Logic.Api.UserClient();
            Acr.UserDialogs.UserDialogs.Instance.ShowLoading("数据提交中");
            // Returns nothing here; the button stays disabled until UpdatePassworded receives the
            // reply.
            client.UpdatePassword(query);
        }

        /// <summary>
        /// 返回建被单击
        /// </summary>
        /// <returns></returns>
        protected override bool OnBackButtonPressed()
        {
            ellavio.DS.DSHelper.UmengAnalytics.PageEnd("修改密码页");
            MessagingCenter.Unsubscribe<ellavio.Logic.Api.UserClient, ellavio.Model.Server.ServerState>(this, "UpdatePasswordComplated");
            // Cleanup runs first, then the default back handling decides the outcome.
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Set on the first back tap, so further taps while the page is closing do not pop twice.
        /// </summary>
        bool flag = false;
        /// <summary>
        /// 返回键点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void back_Tapped(object sender, EventArgs e)
        {
            if (flag)
            {
                return;
            }
            flag = true;
            ellavio.DS.DSHelper.UmengAnalytics.PageEnd("修改密码页");
            MessagingCenter.Unsubscribe<ellavio.Logic.Api.UserClient, ellavio.Model.Server.ServerState>(this, "UpdatePasswordComplated");
            Navigation.PopAsync();
        }

        public IPageAnimation PageAnimation { get; }
        public void OnAnimationStarted(bool isPopAnimation)
        { }

        public void OnAnimationFinished(bool isPopAnimation)
        { }
    }
}

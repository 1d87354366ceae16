/*
 * Edits one text field of the user's profile. Setting the binding context to an EasyUser fills the
 * entry. The OK tap validates the text against rules chosen by the field name, strips apostrophes
 * and submits a one-entry dictionary through UserClient.UpdateUsers while a loading dialog shows.
 * The "UpdateUsersComplated" message then hides the dialog and closes the page. Every exit path
 * ends the analytics page session and drops the message subscription.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using FormsControls.Base;

using System.Text.RegularExpressions;
using Rg.Plugins.Popup.Pages;
using ellavio.Logic.Api;
using ellavio.Model.Server;
using ellavio.Model.local;
using ellavio.Logic.Utility;

namespace ellavio.Pages.My
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyModifyText : ContentPage , IAnimationPage
    {
        public IPageAnimation PageAnimation { get; } = new PushPageAnimation() { Duration = AnimationDuration.Short, Subtype = AnimationSubtype.FromRight };
        /// <summary>
        /// Set only when the binding context changes; ok_Tapped dereferences it, so an EasyUser
        /// must be bound before OK is tapped.
        /// </summary>
        EasyUser euser;
        public const string pageName = "ellavio.Pages.My.MyModifyText";
        public MyModifyText()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            // The subscription accepts this message from any UserClient sender, not only the
            // client created in ok_Tapped.
            MessagingCenter.Subscribe<UserClient, ServerState>(this, "UpdateUsersComplated", UpdateUsersed);
            

            this.BindingContextChanged += MyModifyText_BindingContextChanged;
            flag = false;
            ControlUtility.TextClear(this.content, cclear, contentclear);

            DS.DSHelper.UmengAnalytics.PageStart("修改用户文本信息页");
        }
        private void MyModifyText_BindingContextChanged(object sender, EventArgs e)
        {
            // A binding context of another type makes this cast throw.
            euser = (EasyUser)this.BindingContext;
            content.Placeholder = "请输入" + euser.title;
            content.Text = euser.value;
            if (euser.name == "phone")
            {
                content.Keyboard = Keyboard.Telephone;
            }
        }
        private void UpdateUsersed(UserClient arg1, ServerState arg2)
        {
            UserDialogs.Instance.HideLoading();

            DS.DSHelper.UmengAnalytics.PageEnd("修改用户文本信息页");
            MessagingCenter.Unsubscribe<UserClient, ServerState>(this, "UpdateUsersComplated");

            this.Navigation.PopAsync();
        }
        /// <summary>
        /// Guards back_Tapped against repeated taps popping the page twice; it is never reset after
        /// being set.
        /// </summary>
        private bool flag = false;
        private void back_Tapped(object sender, EventArgs e)
        {
            if (flag)
            {
                return;
            }
            flag = true;
            DS.DSHelper.UmengAnalytics.PageEnd("修改用户文本信息页");
            MessagingCenter.Unsubscribe<UserClient, ServerState>(this, "UpdateUsersComplated");
            this.Navigation.PopAsync();
        }
        /// <summary>
        /// Hardware back does the same cleanup as back_Tapped but does not set flag.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {

            DS.DSHelper.UmengAnalytics.PageEnd("修改用户文本信息页");
            MessagingCenter.Unsubscribe<UserClient, ServerState>(this, "UpdateUsersComplated");

            return base.OnBackButtonPressed();
        }
        private void ok_Tapped(object sender, EventArgs e)
        {
            // Normalising null to empty keeps the Length checks below from throwing.
            if (content.Text == null)
            {
                content.Text = string.Empty;
            }
            if (euser.ischeck)
            {
                // When ischeck is set the field is required, so whitespace-only input is rejected
                // too.
                if (string.IsNullOrEmpty(content.Text) || string.IsNullOrEmpty(content.Text.Trim()))
                {
                    UserDialogs.Instance.Toast("请输入" + euser.title);
                    return;
                }
            }
            if (euser.name == "phone"|| "company" == euser.name|| "name" == euser.name)
            {
                // Length is measured before trimming, so 19 letters plus two trailing spaces (21)
                // is rejected even though 19 would be sent.
                if (content.Text.Length > 20)
                {
                    UserDialogs.Instance.Toast(euser.title + "长度不能超过20个字");
                    return;
                }
            }
            if (euser.name == "companyshort" )
            {
                if (content.Text.Length >16)
                {
                    UserDialogs.Instance.Toast(euser.title + "长度不能超过16个字");
                    return;
                }
            }
            if (euser.name == "site")
            {
                if (content.Text.Length > 40)
                {
                    UserDialogs.Instance.Toast(euser.title + "长度不能超过40个字");
                    return;
                }
            }

            Dictionary<string, string> up = new Dictionary<string, string>();
            // Trims, then removes every apostrophe, so " O'Neil " is sent as "ONeil".
            string text = Regex.Replace(content.Text.Trim(), "'", "");
            up.Add(euser.name, text);
            var uclient = new UserClient();
            UserDialogs.Instance.ShowLoading("数据提交中");
            // The page stays open here; it closes only when the completion message reaches
            // UpdateUsersed.
            uclient.UpdateUsers(up,"");
        }
        /// <summary>
        /// Required by IAnimationPage; both hooks do no work.
        /// </summary>
        public void OnAnimationStarted(bool isPopAnimation)
        {
            // before push or pop animation
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
            // after push or pop animation
        }
    }
}

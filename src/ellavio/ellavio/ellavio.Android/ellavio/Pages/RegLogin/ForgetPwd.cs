/*
 * Forgot-password page: the user enters a phone number, requests a verification code, types the
 * code and submits it for checking. Server replies arrive as MessagingCenter messages subscribed
 * in the constructor, and their handlers show toasts, run the resend countdown or push the reset
 * page. Before the page is left by the back control, the hardware back button or a successful
 * password update, CancelListening removes all three subscriptions.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using ellavio.Logic.Api;
using ellavio.Model.Server;
using ellavio.Logic.Utility;
using ellavio.Model.local;
using System.Text.RegularExpressions;
using ellavio.Pages.My;

using FormsControls.Base;

namespace ellavio.Pages.RegLogin
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgetPwd : ContentPage, IAnimationPage
    {
        /// <summary>
        /// Seconds left on the resend countdown; it starts at 60 and goes back to 60 when the
        /// countdown ends.
        /// </summary>
        int number;
        public const string pageName = "ellavio.Pages.RegLogin.ForgetPwd";
        /// <summary>
        /// Set on the first back tap so that later taps neither end analytics again nor pop a
        /// second time; nothing in this class clears it.
        /// </summary>
        bool flag;

        public IPageAnimation PageAnimation
        {
            get;
        }

        public ForgetPwd()
        {
            number = 60;
            PageAnimation = new FormsControls.Base.PushPageAnimation()
            {
                Duration = AnimationDuration.Normal,
                Subtype = FormsControls.Base.AnimationSubtype.FromBottom
            };

            InitializeComponent();

            // Each subscription's sender type and message name must match the Unsubscribe calls in
            // CancelListening exactly, or that handler stays registered.
            MessagingCenter.Subscribe<LoginRegClient, ServerState>
            (
                this,
                "GetCodeComplated",
                GetCodeed
            );

            MessagingCenter.Subscribe<UserClient, ServerState>
            (
                this,
                "CheckMobileCodeComplated",
                CheckMobileCodeed
            );

            MessagingCenter.Subscribe<UserClient, ServerState>
            (
                this,
                "UpdatePassComplated",
                UpdatePassed
            );
            flag = false;
            ControlUtility.TextClear(mobile, mclear, mobileclear);
            ControlUtility.TextClear(code, cclear, codeclear);
            
            DS.DSHelper.UmengAnalytics.PageStart("找回密码页");
            NavigationPage.SetHasNavigationBar(this, false);
        }

        /// <summary>
        /// 密码修改完成
        /// </summary>
        /// <param name="arg1"></param>
        /// <param name="arg2"></param>
        void UpdatePassed(UserClient arg1, ServerState arg2)
        {
            // Only status 1 counts as success; any other status is ignored here with no toast.
            if (arg2.status == 1)
            {
                DS.DSHelper.UmengAnalytics.PageEnd("找回密码页");
                CancelListening();
                Navigation.PopAsync();
            }
        }

        /// <summary>
        /// 验证码校验完成
        /// </summary>
        /// <param name="arg1"></param>
        /// <param name="arg2"></param>
        void CheckMobileCodeed(UserClient arg1, ServerState arg2)
        {
            // Hides the loading dialog that ok_Clicked shows before CheckMobileCode, whether the
            // check succeeded or failed.
            UserDialogs.Instance.HideLoading();


            if (arg2.status == 1)
            {
                if (PageUtility.OpenPageVerification("ellavio.Pages.RegLogin.MyPwdReset"))
                {
                    var p = new MyPwdReset();
                    // The reset page gets the trimmed phone number as its BindingContext.
                    p.BindingContext = mobile.Text.Trim();
                    Navigation.PushAsync(p);
                }
            }
            else
            {
                UserDialogs.Instance.Toast(arg2.error);
            }
        }

        /// <summary>
        /// 验证码获取完成
        /// </summary>
        /// <param name="arg1"></param>
        /// <param name="arg2"></param>
        void GetCodeed(LoginRegClient arg1, ServerState arg2)
        {
            if (arg2.status == 1)
            {
                UserDialogs.Instance.Toast("验证码获取成功");

                // Countdown trace: the button is disabled and shows 60. Each one-second tick
                // lowers it, to 0 after 60 ticks. The next tick restores the label, re-enables the
                // button and resets number to 60. Returning false stops the timer, about 61
                // seconds in all.
                button_sms.IsEnabled = false;
                button_sms.Text = number.ToString();
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    if (number > 0)
                    {
                        number--;
                        button_sms.Text = number.ToString();
                        return true;
                    }
                    else
                    {
                        button_sms.Text = "获取验证码";
                        button_sms.IsEnabled = true;
                        number = 60;
                        return false;
                    }
                });
            }
            else
            {
                UserDialogs.Instance.Toast(arg2.error);
            }
        }

        private void button_sms_Clicked(object sender, EventArgs e)
        {
            // Text is checked for null before Trim is called on it, so a null Text never reaches
            // Trim.
            if (string.IsNullOrEmpty(mobile.Text) || string.IsNullOrEmpty(mobile.Text.Trim()))
            {
                UserDialogs.Instance.Toast("请输入手机号");
                return;
            }

            // The pattern requires exactly 11 digits: a 1, then one of 3, 4, 5, 7 or 8, then nine
            // more digits. A number whose second digit is 2 or 6 is rejected.
            if (!Regex.IsMatch(mobile.Text.Trim(), "^1[34578]\\d{9}$"))
            {
                UserDialogs.Instance.Toast("手机号格式不正确");
                return;
            }

            if (mobile.Text.Trim().Length>11)
            {
                UserDialogs.Instance.Toast("手机号长度不能超过11位");
                return;
            }

            var c = new LoginRegClient();
            // Sends the code request for the trimmed number, then opens MyCode with an EasyUser
            // whose value is that number and whose ischeck is false.
            c.GetImgCode(mobile.Text.Trim());

            if (PageUtility.OpenPageVerification("ellavio.Pages.My.MyCode"))
            {
                var u = new EasyUser();
                u.value = mobile.Text.Trim();
                u.ischeck = false;
                var m = new MyCode();
                m.BindingContext = u;
                Navigation.PushAsync(m);
            }

        }

        private void back_Tapped(object sender, EventArgs e)
        {
            if (flag)
            {
                return;
            }
            else
            {
                flag = true;
                DS.DSHelper.UmengAnalytics.PageEnd("找回密码页");
                CancelListening();
                Navigation.PopAsync();
            }  
        }

        /// <summary>
        /// The hardware back path does not check flag; it ends analytics, unsubscribes and leaves
        /// the result to the base class.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            DS.DSHelper.UmengAnalytics.PageEnd("找回密码页");
            CancelListening();
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Uses the same sender types and message names as the constructor's Subscribe calls.
        /// </summary>
        void CancelListening()
        {
            MessagingCenter.Unsubscribe<LoginRegClient, ServerState>
            (
                this,
                "GetCodeComplated"
            );

            MessagingCenter.Unsubscribe<UserClient, ServerState>
            (
                this,
                "CheckMobileCodeComplated"
            );

            MessagingCenter.Unsubscribe<UserClient, ServerState>
            (
                this,
                "UpdatePassComplated"
            );
        }

        private void ok_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(mobile.Text) || string.IsNullOrEmpty(mobile.Text.Trim()))
            {
                UserDialogs.Instance.Toast("请输入手机号");
                return;
            }

            if (!Regex.IsMatch(mobile.Text.Trim(), "^1[34578]\\d{9}$"))
            {
                UserDialogs.Instance.Toast("手机号格式不正确");
                return;
            }

            if (mobile.Text.Trim().Length > 11)
            {
                UserDialogs.Instance.Toast("手机号长度不能超过11位");
                return;
            }

            // The code is only checked for being non-blank; its length and format are not
            // validated.
            if (string.IsNullOrEmpty(code.Text) || string.IsNullOrEmpty(code.Text.Trim()))
            {
                UserDialogs.Instance.Toast("请输入验证码");
                return;
            }

            var u = new UserClient();
            // The server expects the keys "mobile" and "code". The answer comes back through the
            // CheckMobileCodeComplated message to CheckMobileCodeed.
            var d = new Dictionary<string, string>();
            d.Add("mobile", mobile.Text.Trim());
            d.Add("code", code.Text.Trim());

            UserDialogs.Instance.ShowLoading("数据提交中");
            u.CheckMobileCode(d);
        }

        /// <summary>
        /// Empty callbacks that satisfy IAnimationPage; the page does nothing when an animation
        /// starts or ends.
        /// </summary>
        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }
    }
}

/*
 * Drives a phone-number registration screen. The constructor subscribes to two messages: the
 * result of an SMS code request, and a signal from the profile-completion step. The SMS button
 * checks the number, asks LoginRegClient for a code and opens MyCode. Next checks every field and
 * the agreement toggle, then calls AddUsersNew and opens PerfectInfo on success. The countdown
 * field `number` and the one-shot `flag` are shared across handlers, and every exit path calls
 * CancelListening so the subscriptions are removed before the page leaves.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Acr.UserDialogs;
using FormsControls.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.DS.DSHelper;
using ellavio.Logic.Api;
using ellavio.Logic.Utility;
using ellavio.Model.local;
using ellavio.Model.Massage;
using ellavio.Model.Server;
using ellavio.Pages.My;

namespace ellavio.Pages.RegLogin
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Reg : ContentPage,IAnimationPage
    {
        public const String pageName = "ellavio.Pages.RegLogin.Reg";

        public const String LoginDataStorageComplated = "LoginDataStorageComplated";

        /// <summary>
        /// 获取验证码的数字
        /// </summary>
        private int number;
        /// <summary>
        /// Set by the first title-bar back tap and never cleared, so later taps do nothing.
        /// </summary>
        private bool flag;

        public IPageAnimation PageAnimation { get; }

        public Reg()
        {
            number = 60;

            PageAnimation = new PushPageAnimation
            {
                Duration = AnimationDuration.Medium,
                Subtype = AnimationSubtype.FromBottom
            };
            InitializeComponent();

            // Result of a code request arrives here; GetCodeed starts the countdown or shows the
            // error.
            MessagingCenter.Subscribe<LoginRegClient, ServerState>(this, LoginRegClient.GetCodeComplated, GetCodeed);


            // When the profile-completion step reports its data stored, LoginDataStorageed closes
            // this page too.
            ellavio.Model.Massage.GM.PerfectInfo.Sub(this,LoginDataStorageed);

            flag = false;

            ControlUtility.TextClear(mobile, mclear, mobileclear);
            ControlUtility.TextClear(code, cclear, codeclear);
            ControlUtility.TextClear(password, pclear, passwordclear);
            ControlUtility.TextClear(invitationcode, iclear, invitationcodeclear);
            UmengAnalytics.PageStart("注册页");
            NavigationPage.SetHasNavigationBar(this, false);
        }

        /// <summary>
        /// Message handler: ends the analytics page, drops both subscriptions, then pops this page.
        /// </summary>
        private void LoginDataStorageed(object sender)
        {
            UmengAnalytics.PageEnd("注册页");

            CancelListening();
            Navigation.PopAsync();
        }

        private void GetCodeed(LoginRegClient arg1, ServerState arg2)
        {
            UserDialogs.Instance.HideLoading();

            // A status of 1 means success; any other status shows the server's error text.
            if (arg2.status == 1)
            {
                UserDialogs.Instance.Toast("验证码获取成功");
                button_sms.IsEnabled = false;
                button_sms.Text = number.ToString();
                // Ticks once a second; returning true keeps the timer alive. From 60 the label
                // counts 59 down to 0, and the next tick restores the label, re-enables the button
                // and resets to 60.
                Device.StartTimer(new TimeSpan(TimeSpan.TicksPerSecond), () =>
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
            // Whitespace-only input counts as empty because of the second, trimmed check.
            if (String.IsNullOrEmpty(mobile.Text) || String.IsNullOrEmpty(mobile.Text.Trim()))
            {
                UserDialogs.Instance.Toast("请输入手机号");
                return;
            }
            // Accepts exactly 11 digits: a leading 1, then 3, 4, 5, 7 or 8, then nine more digits,
            // for example 13812345678.
            if (!Regex.IsMatch(mobile.Text.Trim(), @"^1[34578]\d{9}$"))
            {
                UserDialogs.Instance.Toast("手机号格式不正确");
                return;
            }
            if (mobile.Text.Trim().Length > 11)
            {
                UserDialogs.Instance.Toast("手机号长度不能超过11位");
                return;
            }

            var dt = new LoginRegClient();
            // Fires the code request without awaiting it; its outcome comes back through the
            // GetCodeComplated message.
            dt.GetImgCode(mobile.Text.Trim());


            if (PageUtility.OpenPageVerification(MyCode.pageName))
            {
                EasyUser eu = new EasyUser();
                eu.value = mobile.Text.Trim();
                eu.ischeck = true;
                // MyCode gets the trimmed number with ischeck set, wrapped in an EasyUser as its
                // binding context.
                var s = new MyCode() { BindingContext = eu };
                Navigation.PushAsync(s);
            }
        }

        private void protocol_Tapped(object sender, EventArgs e)
        {
            if (PageUtility.OpenPageVerification(MyAgreement.pageName))
            {
                Navigation.PushAsync(new MyAgreement());
            }
        }

        /// <summary>
        /// Checks run in order and the first failure shows a toast and returns. The password must
        /// be 6 to 16 characters after trimming, and the agreement toggle must hold "1".
        /// </summary>
        private async void next_Clicked(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(mobile.Text) || String.IsNullOrEmpty(mobile.Text.Trim()))
            {
                UserDialogs.Instance.Toast("请输入手机号");
                return;
            }
            if (!Regex.IsMatch(mobile.Text.Trim(), @"^1[34578]\d{9}$"))
            {
                UserDialogs.Instance.Toast("手机号格式不正确");
                return;
            }
            if (mobile.Text.Trim().Length > 11)
            {
                UserDialogs.Instance.Toast("手机号长度不能超过11位");
                return;
            }

            if (String.IsNullOrEmpty(code.Text) || String.IsNullOrEmpty(code.Text.Trim()))
            {
                UserDialogs.Instance.Toast("请输入验证码");
                return;
            }
            if (String.IsNullOrEmpty(password.Text) || String.IsNullOrEmpty(password.Text.Trim()))
            {
                UserDialogs.Instance.Toast("请输入密码");
                return;
            }
            if (password.Text.Trim().Length < 6)
            {
                UserDialogs.Instance.Toast("密码长度不能小于6位");
                return;
            }
            if (password.Text.Trim().Length > 16)
            {
                UserDialogs.Instance.Toast("密码长度不能超过16位");
                return;
            }
            // Needs the toggle's BindingContext to be non-null, since ToString is called on it
            // directly.
            if (checkboximg.BindingContext.ToString() != "1")
            {
                UserDialogs.Instance.Toast("未同意服务条款");
                return;
            }


            var dt = new LoginRegClient();
            var para = new Dictionary<string, string>();
            para.Add("mobile", mobile.Text.Trim());
            para.Add("code", code.Text.Trim());
            para.Add("password", password.Text.Trim());
            String devid = DeviceUtility.GetDeviceId();
            para.Add("devid",devid);
            // Device and push identifiers go with every registration request.
            String pushid = Push.GetRegID();
            para.Add("pushid",pushid);
            // The invite code is added only if it is a plain integer: "0", or digits with no
            // leading zero and an optional minus sign. The regex tests the untrimmed text, so "
            // 12" is not sent.
            if (!(String.IsNullOrEmpty(invitationcode.Text) || String.IsNullOrEmpty(invitationcode.Text.Trim())) && Regex.IsMatch(invitationcode.Text, @"^-?[1-9]\d*$|^0$"))
            {
                para.Add("invite", invitationcode.Text);
            }

            UserDialogs.Instance.ShowLoading("数据提交中");
            var result = await dt.AddUsersNew(para);

            // The loading overlay is hidden before the status is checked, so it closes on both
            // success and failure.
            UserDialogs.Instance.HideLoading();
            if (result.status == 1)
            {
                if (PageUtility.OpenPageVerification(PerfectInfo.pageName))
                {
                    // The "reg" binding context tells PerfectInfo it was opened from registration.
                    Navigation.PushAsync(new PerfectInfo() { BindingContext = "reg" });
                }                
            }
            else
            {
                UserDialogs.Instance.Toast(result.error);
            }
        }

        private void checkbox_Tapped(object sender, EventArgs e)
        {
            String status = checkboximg.BindingContext.ToString();
            // Flips the stored state between "1" and "0". Going from "1" to "0" shows
            // checkbox1_y.png; going from "0" to "1" shows checkbox1.png.
            checkboximg.BindingContext = status == "1" ? "0" : "1";
            checkboximg.Source = status == "1" ? "checkbox1_y.png" : "checkbox1.png";
        }

        /// <summary>
        /// 标题中返回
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
            UmengAnalytics.PageEnd("注册页");
            CancelListening();
            Navigation.PopAsync();
        }

        /// <summary>
        /// Hardware back: same cleanup as the title-bar back, then default handling.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            UmengAnalytics.PageEnd("注册页");
            CancelListening();
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Removes both subscriptions made in the constructor, so later messages no longer reach
        /// this page after it closes.
        /// </summary>
        private void CancelListening()
        {
            MessagingCenter.Unsubscribe<LoginRegClient, ServerState>(this, LoginRegClient.GetCodeComplated);
            ellavio.Model.Massage.GM.PerfectInfo.Unsub(this);

        }

        /// <summary>
        /// Part of IAnimationPage; both callbacks do nothing here.
        /// </summary>
        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }
    }
}

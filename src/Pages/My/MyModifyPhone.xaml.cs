/*
 * A page for changing the signed-in user's phone number, in its first step. The mobile field
 * starts with the cached number. Requesting a code checks the number's format, starts a request on
 * a LoginRegClient and opens the MyCode page. Submitting sends the number and code to
 * UserClient.CheckMobileCode. Replies come back as MessagingCenter messages: a successful code
 * check opens MyModifyPhone2, and a successful mobile update closes this page. The iscode and
 * number fields link the code-send reply to the button's countdown, and every way of leaving the
 * page removes all four subscriptions first.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using ellavio.Logic.Api;
using Acr.UserDialogs;
using ellavio.Model.Server;
using ellavio.Logic.Utility;
using Newtonsoft.Json;
using ellavio.Model.local;
using ellavio.DS.DSHelper;
using Xamarin.Forms.Xaml;
using System.Text.RegularExpressions;
using FormsControls.Base;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;

namespace ellavio.Pages.My
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyModifyPhone : ContentPage, IAnimationPage
    {
        #region 页面参数定义
        /// <summary>
        /// Fully qualified page name, in the same form as the names this page passes to
        /// PageUtility.OpenPageVerification for the pages it opens.
        /// </summary>
        public const string pageName = "ellavio.Pages.My.MyModifyPhone";

        /// <summary>
        /// 剩余时间
        /// </summary>
        int number = 60;
        /// <summary>
        /// 是否重新获取验证码
        /// </summary>
        bool iscode = true;

        /// <summary>
        /// Set by the first back tap so that repeated taps don't end page analytics and pop the
        /// page more than once.
        /// </summary>
        bool flag;

        /// <summary>
        /// Required by IAnimationPage; it is set once in the constructor.
        /// </summary>
        public IPageAnimation PageAnimation { get; }
        #endregion
        
        #region 构造函数
        public MyModifyPhone()
		{
            // The animation is set before InitializeComponent, so the page slides in from the
            // right.
            PageAnimation = new PushPageAnimation { Duration = AnimationDuration.Normal, Subtype = AnimationSubtype.FromRight };
            InitializeComponent();

            // The system navigation bar is hidden, so leaving goes through the page's own back
            // layout (back_Tapped) or the hardware back button.
            NavigationPage.SetHasNavigationBar(this, false);


            //监听发送成功后
            MessagingCenter.Subscribe<LoginRegClient, ServerState>(this, "GetCodeComplated", GetCodeed);

            //监听验证码后
            MessagingCenter.Subscribe<UserClient, ServerState>(this, "CheckMobileCodeComplated", CheckMobileCodeed);

            //修改手机号后  
            MessagingCenter.Subscribe<UserClient, ServerState>(this, "UpdateMobileComplated", UpdateMobileed);

            //修改手机号2返回后  
            MessagingCenter.Subscribe<MyModifyPhone2>(this, "BackPageComplated", CloseMyModifyPhone2);

            flag = false;
            // The mobile entry starts with the cached user's number, and both the code request and
            // the submit check this text.
            mobile.Text = ChatCache.user.mobile;

            ControlUtility.TextClear(code, cclear, codeclear);

            //友盟统计打开页面
            DS.DSHelper.UmengAnalytics.PageStart("修改手机号页1");
        }

        /// <summary>
        /// 修改手机号2返回后  
        /// </summary>
        /// <param name="obj"></param>
        private void CloseMyModifyPhone2(MyModifyPhone2 obj)
        {
            // Turns the code-sent reply handling back on once the second page reports that it went
            // back.
            iscode = true;
        }

        /// <summary>
        /// 修改手机号后  
        /// </summary>
        /// <param name="arg1"></param>
        /// <param name="arg2"></param>
        private void UpdateMobileed(UserClient arg1, ServerState arg2)
        {
            // Only status 1 counts as success; any other reply is ignored here, with no message
            // shown.
            if (arg2.status == 1)
            {
                DS.DSHelper.UmengAnalytics.PageEnd("修改手机号页1");
                // Subscriptions are removed before popping, so the closed page no longer reacts to
                // later messages.
                CancelListening();

                Navigation.PopAsync();
            }
        }
        #endregion

        #region 获取验证码完成后
        /// <summary>
        /// 验证码应答
        /// </summary>
        /// <param name="arg1"></param>
        /// <param name="arg2"></param>
        private void CheckMobileCodeed(UserClient arg1, ServerState arg2)
        {
            // Closes the loading indicator that ok_Clicked opened, whether the check passed or
            // failed.
            UserDialogs.Instance.HideLoading();
            if (arg2.status == 1)
            {
                // After a successful check, GetCodeed ignores code-sent replies until
                // BackPageComplated arrives.
                iscode = false;

                MessagingCenter.Unsubscribe<LoginRegClient, ServerState>(this, "GetCodeComplated");

                if (PageUtility.OpenPageVerification("ellavio.Pages.My.MyModifyPhone2"))
                {
                    MyModifyPhone2 myModifyPhone2 = new MyModifyPhone2();
                    // The second page gets the trimmed number as a plain string in its binding
                    // context.
                    myModifyPhone2.BindingContext = mobile.Text.Trim();
                    Navigation.PushAsync(myModifyPhone2);
                }
            }
            else
            {
                UserDialogs.Instance.Toast(arg2.error);
                return;
            }
        }
        /// <summary>
        /// 获取验证码应答
        /// </summary>
        /// <param name="arg1"></param>
        /// <param name="arg2"></param>
        private void GetCodeed(LoginRegClient arg1, ServerState arg2)
        {
            // While iscode is false, the reply is dropped, so the countdown doesn't start.
            if (iscode)
            {
                if (arg2.status == 1)
                {
                    UserDialogs.Instance.Toast("验证码获取成功");

                    // The button stays disabled until the countdown finishes, which blocks new
                    // requests.
                    button_sms.IsEnabled = false;
                    button_sms.Text = number.ToString();
                    // 10,000,000 ticks is one second, and the callback runs again while it returns
                    // true. Example: the button shows 60, then 59 after one second, and so on down
                    // to 0. The next tick restores the label and re-enables the button, about 61
                    // seconds in all.
                    Device.StartTimer(new TimeSpan(10000000), () =>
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
                            // Resets the counter so the next successful request counts down from
                            // 60 again.
                            number = 60;
                            return false;
                        }
                    });
                }
                else
                {
                    UserDialogs.Instance.Toast(arg2.error);
                    return;
                }
            }

        }
        #endregion

        #region 页面本身控件事件函数
        /// <summary>
        /// 点击返回布局，后退
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void back_Tapped(object sender, EventArgs e)
        {
            // Ignores taps after the first one has started leaving the page.
            if (flag)
                return;
            flag = true;

            //友盟统计关闭页面
            DS.DSHelper.UmengAnalytics.PageEnd("修改手机号页1");
            CancelListening();
            Navigation.PopAsync();

        }
        /// <summary>
        /// 按下安卓返回键，后退
        /// </summary>
        /// <returns></returns>
        protected override bool OnBackButtonPressed()
        {
            //友盟统计关闭页面
            DS.DSHelper.UmengAnalytics.PageEnd("修改手机号页1");
            CancelListening();
            // Subscriptions are removed first, and then the base class decides how the back press
            // is handled.
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// 移除订阅
        /// </summary>
        private void CancelListening()
        {
            // Each unsubscribe must use the same generic types and message name as the matching
            // Subscribe in the constructor, or that handler stays registered.
            MessagingCenter.Unsubscribe<LoginRegClient, ServerState>(this, "GetCodeComplated");
            MessagingCenter.Unsubscribe<UserClient, ServerState>(this, "CheckMobileCodeComplated");
            MessagingCenter.Unsubscribe<UserClient, ServerState>(this, "UpdateMobileComplated");
            MessagingCenter.Unsubscribe<MyModifyPhone2>(this, "BackPageComplated");
        }
        /// <summary>
        /// 点击提交布局，申请提交
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ok_Clicked(object sender, EventArgs e)
        {

            // Rejects a null, empty or whitespace-only number.
            if (string.IsNullOrEmpty(mobile.Text) || string.IsNullOrEmpty(mobile.Text.Trim()))
            {
                UserDialogs.Instance.Toast("请输入手机号");
                return;
            }
            // Accepts exactly 11 digits that start with 1 followed by 3, 4, 5, 7 or 8. For
            // example, "13800000000" passes and "12800000000" fails.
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
            if (string.IsNullOrEmpty(code.Text) || string.IsNullOrEmpty(code.Text.Trim()))
            {
                UserDialogs.Instance.Toast("请输入验证码");
                return;
            }

            UserClient userClient = new UserClient();
            Dictionary<string, string> postValues = new Dictionary<string, string>();
            postValues.Add("mobile", mobile.Text.Trim());
            postValues.Add("code", code.Text.Trim());
            UserDialogs.Instance.ShowLoading("数据提交中");
            // The outcome comes back later as the CheckMobileCodeComplated message, which
            // CheckMobileCodeed handles and which also hides the loading indicator.
            userClient.CheckMobileCode(postValues);
            return;
        }

        /// <summary>
        /// 点击获取验证码按钮，获取验证码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void button_sms_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(mobile.Text) || string.IsNullOrEmpty(mobile.Text.Trim()))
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
            LoginRegClient loginRegClient = new LoginRegClient();
            // The request is started before the MyCode page opens, and its reply reaches this page
            // only through the GetCodeComplated subscription.
            loginRegClient.GetImgCode(mobile.Text.Trim());

            if (PageUtility.OpenPageVerification("ellavio.Pages.My.MyCode"))
            {
                // MyCode gets the trimmed number in an EasyUser with ischeck set to false as its
                // binding context.
                EasyUser newinfo = new EasyUser();
                newinfo.value = mobile.Text.Trim();
                newinfo.ischeck = false;

                MyCode myCode = new MyCode();
                myCode.BindingContext = newinfo;
                Navigation.PushAsync(myCode);
            }
        }

        /// <summary>
        /// 点击客服电话布局，拨打售后号码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void phone_Tapped(object sender, EventArgs e)
        {
            // The sender must be a Label whose binding context holds the number to dial; a
            // different sender or a null context throws.
            Label lable = (Label)sender;
            External.openDial(lable.BindingContext.ToString());
        }

        /// <summary>
        /// 打开页面时发起动画
        /// </summary>
        /// <param name="isPopAnimation"></param>
        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        /// <summary>
        /// 关闭页面时发起动画
        /// </summary>
        /// <param name="isPopAnimation"></param>
        public void OnAnimationFinished(bool isPopAnimation)
        {
        }
        #endregion

    }
}

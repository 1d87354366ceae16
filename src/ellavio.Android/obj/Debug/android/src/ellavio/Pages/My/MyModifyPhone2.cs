/*
 * Lets the user replace the account's phone number: the current number comes in as the binding
 * context, and the user types a new number and a verification code, then submits both. Code
 * requests go through LoginRegClient and a pushed MyCode page. Server replies reach the page as
 * MessagingCenter messages, which drive the resend countdown or close the page after a successful
 * update. Both subscriptions are made in the constructor and removed by CancelListening on each of
 * the three exits, so handlers do not outlive the page.
 */
namespace ellavio.Pages.My {
    using CarouselView.FormsPlugin.Abstractions;
    using FormsControls.Base;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using ellavio.DS;
    using DSHelper = ellavio.DS.DSHelper;
    using ellavio.Logic.Api;
    using ellavio.Logic.Utility;
    using ellavio.Model.local;
    using ellavio.Model.Server;
    
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyModifyPhone2 : ContentPage, IAnimationPage {
        
        public const string pageName = "ellavio.Pages.My.MyModifyPhone2";
        
        /// <summary>
        /// Message sent with this page as sender when the user leaves through either back path, so
        /// other pages can react to the return.
        /// </summary>
        public const string BackPageComplated = "BackPageComplated";
        
        /// <summary>
        /// The number being replaced, taken from the binding context and sent to the server under
        /// the "mobile" key.
        /// </summary>
        private string mobile;
        
        /// <summary>
        /// Seconds left before another code can be requested; 60 is both the starting value and the
        /// value restored when the countdown ends.
        /// </summary>
        private int number;
        
        /// <summary>
        /// Set by the first back tap so repeated taps neither send the back message nor pop twice;
        /// nothing resets it.
        /// </summary>
        private bool flag;
        
        public IPageAnimation PageAnimation {
            get;
        }

        public MyModifyPhone2() {
            this.mobile = string.Empty;
            this.number = 60;
            PushPageAnimation animation = new PushPageAnimation();
            animation.Duration = AnimationDuration.Short;
            animation.Subtype = AnimationSubtype.FromBottom;
            this.PageAnimation = animation;
            this.InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            // Subscriptions are keyed by sender type and message name, so CancelListening must
            // unsubscribe with exactly these pairs.
            MessagingCenter.Subscribe<LoginRegClient, ServerState>(this, "GetCodeComplated", GetCodeed);
            MessagingCenter.Subscribe<UserClient, ServerState>(this, "UpdateMobileComplated", UpdateMobileed);
            this.BindingContextChanged += MyModifyPhone2_BindingContextChanged;
            this.flag = false;
            Logic.Utility.ControlUtility.TextClear(mobile1, mclear1, mobileclear1);
            Logic.Utility.ControlUtility.TextClear(code, cclear, codeclear);
            DSHelper.UmengAnalytics.PageStart("修改手机号页2");
        }
        
        private void MyModifyPhone2_BindingContextChanged(object sender, System.EventArgs e) {
            // Fires when the caller assigns BindingContext; its string form becomes the old
            // number, so it must be set before OK is pressed.
            this.mobile = this.BindingContext.ToString();
        }
        
        private void UpdateMobileed(UserClient arg1, ServerState arg2) {
            Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            // A status of 1 means success: the page unsubscribes and pops. Any other status shows
            // the server's error text and keeps the page open for another try.
            if ((arg2.status == 1)) {
                DSHelper.UmengAnalytics.PageEnd("修改手机号页2");
                this.CancelListening();
                this.Navigation.PopAsync();
            }
            else {
                Acr.UserDialogs.UserDialogs.Instance.Toast(arg2.error, null);
            }
        }
        
        private void GetCodeed(LoginRegClient arg1, ServerState arg2) {
            if ((arg2.status == 1)) {
                Acr.UserDialogs.UserDialogs.Instance.Toast("验证码获取成功", null);
                // Disabling the button stops a second request from starting a second timer on the
                // shared counter.
                this.button_sms.IsEnabled = false;
                this.button_sms.Text = this.number.ToString();
                // 10,000,000 ticks is one second. The button shows 60, then 59 … 0, one value per
                // second; on the next tick the label and button are restored, number is reset to
                // 60 and returning false stops the timer.
                Device.StartTimer(new System.TimeSpan(10000000), () => {
                    if ((this.number > 0)) {
                        this.number = (this.number - 1);
                        this.button_sms.Text = this.number.ToString();
                        return true;
                    }
                    else {
                        this.button_sms.Text = "获取验证码";
                        this.button_sms.IsEnabled = true;
                        this.number = 60;
                        return false;
                    }
                });
            }
            else {
                Acr.UserDialogs.UserDialogs.Instance.Toast(arg2.error, null);
            }
        }
        
        private void button_sms_Clicked(object sender, System.EventArgs e) {
            if ((string.IsNullOrEmpty(this.mobile1.Text) 
                        || string.IsNullOrEmpty(this.mobile1.Text.Trim()))) {
                Acr.UserDialogs.UserDialogs.Instance.Toast("请输入手机号", null);
                return;
            }
            // Requires 11 digits: a leading 1, then 3, 4, 5, 7 or 8, then nine more digits. For
            // example, "13800000000" passes and "12800000000" fails.
            if ((System.Text.RegularExpressions.Regex.IsMatch(this.mobile1.Text.Trim(), "^1[34578]\\d{9}$") == false)) {
                Acr.UserDialogs.UserDialogs.Instance.Toast("手机号格式不正确", null);
                return;
            }
            if ((this.mobile1.Text.Trim().Length > 11)) {
                Acr.UserDialogs.UserDialogs.Instance.Toast("手机号长度不能超过11位", null);
                return;
            }
            // The code request is sent before MyCode is opened. If PageUtility allows it, MyCode
            // is pushed with the new number and ischeck set.
            LoginRegClient client = new LoginRegClient();
            client.GetImgCode(this.mobile1.Text.Trim());
            if (PageUtility.OpenPageVerification("ellavio.Pages.My.MyCode")) {
                EasyUser user = new EasyUser();
                user.value = this.mobile1.Text.Trim();
                user.ischeck = true;
                MyCode my = new MyCode();
                my.BindingContext = user;
                this.Navigation.PushAsync(my);
            }
        }
        
        private void back_Tapped(object sender, System.EventArgs e) {
            if (this.flag) {
                return;
            }
            this.flag = true;
            // The message and the analytics page-end call go out before unsubscribing and popping,
            // while the page is still on the stack.
            MessagingCenter.Send<MyModifyPhone2>(this, BackPageComplated);
            DSHelper.UmengAnalytics.PageEnd("修改手机号页2");
            this.CancelListening();
            this.Navigation.PopAsync();
        }
        
        /// <summary>
        /// Handles the hardware back button with the same message, analytics and unsubscribe steps,
        /// then returns the base result, which decides whether the pop happens.
        /// </summary>
        protected override bool OnBackButtonPressed() {
            MessagingCenter.Send<MyModifyPhone2>(this, BackPageComplated);
            DSHelper.UmengAnalytics.PageEnd("修改手机号页2");
            this.CancelListening();
            return base.OnBackButtonPressed();
        }
        
        private void CancelListening() {
            MessagingCenter.Unsubscribe<LoginRegClient, ServerState>(this, "GetCodeComplated");
            MessagingCenter.Unsubscribe<UserClient, ServerState>(this, "UpdateMobileComplated");
        }
        
        private void ok_Clicked(object sender, System.EventArgs e) {
            if ((string.IsNullOrEmpty(this.mobile1.Text) 
                        || string.IsNullOrEmpty(this.mobile1.Text.Trim()))) {
                Acr.UserDialogs.UserDialogs.Instance.Toast("请输入手机号", null);
                return;
            }
            if ((System.Text.RegularExpressions.Regex.IsMatch(this.mobile1.Text.Trim(), "^1[34578]\\d{9}$") == false)) {
                Acr.UserDialogs.UserDialogs.Instance.Toast("手机号格式不正确", null);
                return;
            }
            if ((this.mobile1.Text.Trim().Length > 11)) {
                Acr.UserDialogs.UserDialogs.Instance.Toast("手机号长度不能超过11位", null);
                return;
            }
            if ((string.IsNullOrEmpty(this.code.Text) 
                        || string.IsNullOrEmpty(this.code.Text.Trim()))) {
                Acr.UserDialogs.UserDialogs.Instance.Toast("请输入验证码", null);
                return;
            }
            // The old number, the code and the new number go in under the keys "mobile", "code"
            // and "newmobile".
            System.Collections.Generic.Dictionary<string, string> dic = new System.Collections.Generic.Dictionary<string, string>();
            dic.Add("mobile", this.mobile);
            dic.Add("code", this.code.Text.Trim());
            dic.Add("newmobile", this.mobile1.Text.Trim());
            Acr.UserDialogs.UserDialogs.Instance.ShowLoading("提交数据中", null);
            // The outcome is handled in UpdateMobileed, which also hides the loading dialog shown
            // above.
            this.UpdateMobile(dic);
        }
        
        private async System.Threading.Tasks.Task UpdateMobile(System.Collections.Generic.Dictionary<string, string> dic) {
            UserClient client = new UserClient();
            await client.UpdateMobile(dic);
        }
        
        /// <summary>
        /// Required by IAnimationPage; the page does nothing when its push animation starts or
        /// finishes.
        /// </summary>
        public void OnAnimationStarted(bool isPopAnimation) {
        }
        
        public void OnAnimationFinished(bool isPopAnimation) {
        }
    }
}

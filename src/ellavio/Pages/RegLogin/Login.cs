/*
 * A login page that checks the entered mobile number and password, then sends them with the device
 * id and push id through LoginRegClient. The server's answer arrives later as a
 * "LoginInfoComplated" message handled by Logined. On success, a user whose circleuser is empty is
 * sent to PerfectInfo; any other user has local chat data loaded before GM.Login is sent, and this
 * page's own GM.Login handler then closes it. The three subscriptions made in the constructor are
 * removed through CancelListening on every path that leaves the page.
 */
using System;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using FormsControls.Base;
using Acr.UserDialogs;

using AsNum.XFControls;

using ellavio.Model.Network;
using ellavio.Logic.Utility;
using ellavio.Logic.Api;
using ellavio.Logic.Chat;
using ellavio.DS;
using DSHelper = ellavio.DS.DSHelper;

using ellavio.Model.Server;
using ellavio.Model.Massage;

namespace ellavio.Pages.RegLogin {
	[global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class Login : global::Xamarin.Forms.ContentPage, IAnimationPage {
		public const string pageName = "ellavio.Pages.RegLogin.Login";
		
		/// <summary>
		/// Set on the first back tap and never cleared, so back_Tapped pops the page at most once.
		/// </summary>
		private bool flag ;


		public IPageAnimation PageAnimation { get; } = new PushPageAnimation {
			Duration = AnimationDuration.Medium,
			Subtype = AnimationSubtype.FromRight
		};


		public Login()
        {
            InitializeComponent();
			// Answers the GM.Login.Send issued in LoginDataedAsync: it hides the spinner, drops
			// all subscriptions and pops this page.
			GM.Login.Sub(this, async obj => {
				UserDialogs.Instance.HideLoading();
				CancelListening();
				await Navigation.PopAsync();
			});
			MessagingCenter.Subscribe<LoginRegClient, LoginData>(this, "LoginInfoComplated", Logined);
			// Raised once PerfectInfo finishes, so this page closes itself after profile
			// completion.
			GM.PerfectInfo.Sub(this, LoginDataStorageed);
			
			flag = false;
            ControlUtility.TextClear(mobile, mclear, mobileclear);
            ControlUtility.TextClear(password, pclear, passwordclear);

			DSHelper.UmengAnalytics.PageStart("登录页");

			NavigationPage.SetHasNavigationBar(this, false);
			
        }
		
		void LoginDataStorageed(object sender)
		{
            DSHelper.UmengAnalytics.PageEnd("登录页");
            Navigation.PopAsync();
			CancelListening();
		}

		void loginbtn_Clicked(object sender, EventArgs e)
		{
			// CheckLoginInfo returns true when the input is rejected. It disables the button
			// before validating and re-enables it only on a validation failure or a failed server
			// status.
			if (CheckLoginInfo()) return;

			UserDialogs.Instance.ShowLoading("登录中...");
			try
			{
				Dictionary<string, string> dict = new Dictionary<string, string>();
				dict.Add("mobile", mobile.Text.Trim());
				dict.Add("password", password.Text.Trim());
				var devid = DeviceUtility.GetDeviceId();
				dict.Add("devid", devid);
				var pushid = DSHelper.Push.GetRegID();
				dict.Add("pushid", pushid);
				LoginRegClient client = new LoginRegClient();
				// Sets "USERLOGINKEY" to false before the request is sent.
				CacheUtility.Add("USERLOGINKEY", false);
				// The result does not come back from this call but arrives through MessagingCenter
				// in Logined. The catch below covers only exceptions thrown while building or
				// sending the request.
				client.LoginInfo(dict);
			}
			catch (Exception ex)
			{
				UserDialogs.Instance.HideLoading();
				UserDialogs.Instance.Toast("登录失败,请稍后重试.");
			}
		}

		void Logined(LoginRegClient sender, LoginData ld)
		{
			
			// The returned task is not awaited, so exceptions inside LoginDataedAsync are not
			// observed here.
			LoginDataedAsync(ld);
        }

		async Task LoginDataedAsync(LoginData ld)
		{
			if (ld.status == 1)
			{
				// An empty circleuser array is treated as an incomplete profile, which leads to
				// PerfectInfo instead of finishing the login.
				if (ChatCache.user.circleuser.Length==0)
				{
                    UserDialogs.Instance.HideLoading();
                    if (PageUtility.OpenPageVerification("ellavio.Pages.RegLogin.PerfectInfo"))
					{
						var perfinfo = new PerfectInfo();
						perfinfo.BindingContext = "login";
						await Navigation.PushAsync(perfinfo);
					}
				}
				else
                {
                    // A failure while loading local chat data is swallowed, so the login still
                    // completes.
                    try
                    {
                        await NewChatClient.InitLocalData();
                    }
                    catch (Exception ex)
                    {
                    }
                    // The spinner is hidden on the main thread because this code runs after an
                    // await.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        UserDialogs.Instance.HideLoading();
                    });
                    
                    GM.Login.Send();

				}
			}
			else
			{
                UserDialogs.Instance.HideLoading();
                UserDialogs.Instance.Toast(ld.error);
				// Restores the button that CheckLoginInfo disabled, so the user can try again.
				loginbtn.IsEnabled = true;
			}

		}

		public bool CheckLoginInfo()
		{
			var status = NetworkUtility.InternetConnectionStatus();
			if (status == NetworkStatus.NotReachable)
			{
				UserDialogs.Instance.Toast("请先打开您的网络");
				return true;
			}
			loginbtn.IsEnabled = false;
			if (string.IsNullOrEmpty(mobile.Text) || string.IsNullOrEmpty(mobile.Text.Trim()))
			{
				loginbtn.IsEnabled = true;
				UserDialogs.Instance.Toast("请输入手机号");
				return true;
			}
			// Requires exactly 11 digits: a 1, then one of 3, 4, 5, 7 or 8, then nine more digits.
			// For example, "13912345678" passes, while "12912345678" fails on its second digit.
			if (!Regex.IsMatch(mobile.Text.Trim(), "^1[34578]\\d{9}$"))
			{
				loginbtn.IsEnabled = true;
				UserDialogs.Instance.Toast("手机号格式不正确");
				return true;
			}
			if (mobile.Text.Trim().Length>11)
			{
				loginbtn.IsEnabled = true;
				UserDialogs.Instance.Toast("手机号长度不能超过11位");
				return true;
			}
			if (string.IsNullOrEmpty(password.Text) || string.IsNullOrEmpty(password.Text.Trim()))
			{
				loginbtn.IsEnabled = true;
				UserDialogs.Instance.Toast("请输入密码");
				return true;
			}

			if (password.Text.Trim().Length > 16)
			{
				loginbtn.IsEnabled = true;
				UserDialogs.Instance.Toast("密码长度不能超过16位");
				return true;
			}
			return false;
		}

		void reg_Tapped(object sender, EventArgs e)
		{
			if (PageUtility.OpenPageVerification("ellavio.Pages.RegLogin.Reg"))
			{
				Navigation.PushAsync(new Reg());
			}
		}

		void back_Tapped(object sender, EventArgs e)
		{
			if (flag) return;
			flag = true;
			DSHelper.UmengAnalytics.PageEnd("登录页");
			CancelListening();
			Navigation.PopAsync();
		}

        /// <summary>
        /// The hardware back button ends the analytics page and unsubscribes before the default
        /// back handling runs.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            DSHelper.UmengAnalytics.PageEnd("登录页");
            CancelListening();	
            return base.OnBackButtonPressed();
		}

        /// <summary>
        /// This must run before the page is left; otherwise the handlers stay registered to this
        /// instance and respond to later logins.
        /// </summary>
        private void CancelListening()
		{
            GM.Login.Unsub(this);
            MessagingCenter.Unsubscribe<LoginRegClient, LoginData>(this, "LoginInfoComplated");
            GM.PerfectInfo.Unsub(this);
        }

		void forget_Tapped(object sender, EventArgs e)
		{
			if (PageUtility.OpenPageVerification("ellavio.Pages.RegLogin.ForgetPwd"))
			{
				Navigation.PushAsync(new ForgetPwd());
			}
		}

		#region function

		/// <summary>
		/// Left empty; the method is required by IAnimationPage.
		/// </summary>
		public void OnAnimationStarted(bool isPopAnimation)
		{
			
		}

		public void OnAnimationFinished(bool isPopAnimation)
		{
			
		}

		#endregion

	}
}

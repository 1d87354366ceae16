/*
 * Shows the cached user's name, avatar and company in a profile view and routes taps on its
 * entries to other pages. The constructor sets a slide-from-bottom push animation, fills the
 * header once, then subscribes to login, circle-update, profile-update and logout messages, each
 * of which re-runs InitUserInfo or resets the header. Every tap handler first calls CheckUser, and
 * opens its target page only when no redirect happened and OpenPageVerification accepts the page's
 * full type name. All user state is read from ChatCache.user at the moment of each call.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ellavio.Pages.My {
	[global::Xamarin.Forms.Xaml.XamlCompilation(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class MyView : global::Xamarin.Forms.ContentView, global::FormsControls.Base.IAnimationPage {
		/// <summary>
		/// Full type name of this view, in the same form as the strings passed to
		/// OpenPageVerification.
		/// </summary>
		public const string pageName = "ellavio.Pages.My.MyView";

		/// <summary>
		/// Assigned once in the constructor and only read afterwards, through the IAnimationPage
		/// interface.
		/// </summary>
		public FormsControls.Base.IPageAnimation PageAnimation { get; }

		public MyView () {
			PageAnimation = new FormsControls.Base.PushPageAnimation { Duration = FormsControls.Base.AnimationDuration.Short, Subtype = FormsControls.Base.AnimationSubtype.FromBottom};
			// InitializeComponent must run before InitUserInfo, because InitUserInfo writes to the
			// named XAML elements it creates.
			InitializeComponent ();

			InitUserInfo();
			// Login-info and circle-update replies both go to Logined, so either server reply
			// refreshes the header.
			Xamarin.Forms.MessagingCenter.Subscribe<Logic.Api.LoginRegClient, Model.Server.LoginData>(this, "LoginInfoComplated", Logined);
			Xamarin.Forms.MessagingCenter.Subscribe<Logic.Api.LoginRegClient, Model.Server.LoginData>(this, "UpdateUsersCircleComplated", Logined);
			Model.Massage.GM.Logout.Sub(this, LogoutMessaged);
			Xamarin.Forms.MessagingCenter.Subscribe<My.MyModifyInfo>(this, "UpdateUsersComplated", UpdateUsersed);
			// Subscribed with Application.Current as the source filter, so only "Logout" messages
			// sent from that application object reach AppLoggedOut.
			Xamarin.Forms.MessagingCenter.Subscribe<Xamarin.Forms.Application>(Xamarin.Forms.Application.Current, "Logout", AppLoggedOut);
		}

		private void UpdateUsersed(My.MyModifyInfo obj)
		{
			InitUserInfo();
		}

		private void exited(Pages.Chat.ChatMain obj) {
			InitUserInfo();
		}

		/// <summary>
		/// Refreshes only when the server reports status 1; any other status leaves the header
		/// unchanged.
		/// </summary>
		private void Logined(Logic.Api.LoginRegClient arg1, Model.Server.LoginData ld) {
			if (ld.status == 1) {
				InitUserInfo();
			}
		}

		/// <summary>
		/// Picks the signed-in or signed-out header by whether the cached user has a non-empty
		/// mobile number; both branches post their UI writes to the main thread, so message
		/// callbacks on any thread can call it.
		/// </summary>
		public void InitUserInfo() {
			if (Logic.Utility.ChatCache.user != null && !string.IsNullOrEmpty(Logic.Utility.ChatCache.user.mobile)) {
				Device.BeginInvokeOnMainThread(() => {
					// A signed-in user without circle data sees a prompt text in place of their
					// name.
					if (Logic.Utility.ChatCache.user.circleuser != null && Logic.Utility.ChatCache.user.circleuser.Length > 0) {
						name.Text = Logic.Utility.ChatCache.user.name;
					} else {
						name.Text = "点击完善资料";
					}
					// The img field can hold several comma-separated sources and only the first is
					// shown, e.g. "a.png,b.png" shows "a.png".
					avatarimg.Source = Logic.Utility.ChatCache.user.img.Split(',')[0];
					sexdiv.IsVisible = true;
					shortCompany.Text = Logic.Utility.ChatCache.user.companyshort;
					MyDetails.IsVisible = true;
				});
			} else {
				Device.BeginInvokeOnMainThread(() => {
					name.Text = "登录/注册";
					sexdiv.IsVisible = false;
					avatarimg.Source = "defalut_man.png";
					MyDetails.IsVisible = false;
				});
			}

		}
		private void avatar_Tapped(object sender, EventArgs e) {
			if (CheckUser()) return;

			if (Logic.Utility.PageUtility.OpenPageVerification("ellavio.Pages.My.MyModifyInfo"))
				Navigation.PushAsync(new My.MyModifyInfo());
		}

		/// <summary>
		/// Shows a loading dialog and waits for a location fix, passing false and 10 straight to
		/// GetLoction. It packs latitude and longitude as strings, then on the main thread creates
		/// the circle page and calls GetAllCircle with that dictionary before pushing the page.
		/// </summary>
		private async void circlebtn_TappedAsync(object sender, EventArgs e) {
			if (CheckUser()) return;

			var cp = new Logic.Api.CircleClient();
			Acr.UserDialogs.UserDialogs.Instance.ShowLoading("定位信息获取中");
			var a = await Logic.Utility.LocationUtility.GetLoction(false, 10);
			var dic = new Dictionary<string, string>()
			{
				{ "latitude" ,a.Latitude.ToString()},
					{ "longitude" ,a.Longitude .ToString()},
			};
			Acr.UserDialogs.UserDialogs.Instance.ShowLoading("数据加载中");
			Device.BeginInvokeOnMainThread(() => {
				if (Logic.Utility.PageUtility.OpenPageVerification("ellavio.Pages.My.MyCoterie")) {
					var page = new My.MyCoterie(false);
					cp.GetAllCircle(dic);
					page.BindingContext = false;
					Navigation.PushAsync(page);
				}
			});

		}

		/// <summary>
		/// Asks the server for the user state before opening the password page; any status other
		/// than 1 shows the returned error as a toast and stays here.
		/// </summary>
		private async void updatepwd_Tapped(object sender, EventArgs e) {
			if (CheckUser()) return;

			var cp = new Logic.Api.UserClient();
			var s = await cp.CheckUserState();
			if (s.status == 1) {
				if (Logic.Utility.PageUtility.OpenPageVerification("ellavio.Pages.My.MyModifyPwd"))
					Navigation.PushAsync(new My.MyModifyPwd());
			} else {
				Acr.UserDialogs.UserDialogs.Instance.Toast(s.error);
			}
		}

		private void info_Tapped(object sender, EventArgs e) {
			if (CheckUser()) return;

			if (Logic.Utility.PageUtility.OpenPageVerification("ellavio.Pages.My.MyModifyInfo"))
				Navigation.PushAsync(new My.MyModifyInfo());
		}

		private void myCollention_Tapped(object sender, EventArgs e) {
			if (CheckUser()) return;

			if (Logic.Utility.PageUtility.OpenPageVerification("ellavio.Pages.My.MyCollection"))
				Navigation.PushAsync(new My.MyCollection());
		}

		private void btnshare_Tapped(object sender, EventArgs e) {
			if (CheckUser()) return;

			if (Logic.Utility.PageUtility.OpenPageVerification("ellavio.Pages.My.MyInvite"))
				Navigation.PushAsync(new My.MyInvite());
		}

		private void feedback_Tapped(object sender, EventArgs e) {
			if (CheckUser()) return;

			if (Logic.Utility.PageUtility.OpenPageVerification("ellavio.Pages.My.MyFeedback"))
				Navigation.PushAsync(new My.MyFeedback());
		}

		private void Problem_Tapped(object sender, EventArgs e) {
			if (CheckUser()) return;

			if (Logic.Utility.PageUtility.OpenPageVerification("ellavio.Pages.My.MyProblem"))
				Navigation.PushAsync(new My.MyProblem());
		}

		private void setting_Tapped(object sender, EventArgs e) {
			if (CheckUser()) return;

			if (Logic.Utility.PageUtility.OpenPageVerification("ellavio.Pages.My.MySet"))
				Navigation.PushAsync(new My.MySet());
		}

		/// <summary>
		/// Returns true when it has redirected, so callers stop; false means the user has a mobile
		/// number and circle data. The mobile number is checked first, so a user lacking both goes
		/// to login, not to the info-completion page.
		/// </summary>
		private bool CheckUser() {
			if (string.IsNullOrEmpty(Logic.Utility.ChatCache.user.mobile)) {
				if (Logic.Utility.PageUtility.OpenPageVerification("ellavio.Pages.RegLogin.Login"))
					Navigation.PushAsync(new RegLogin.Login());

				return true;
			} else if (Logic.Utility.ChatCache.user.circleuser == null || Logic.Utility.ChatCache.user.circleuser.Length == 0) {
				if (Logic.Utility.PageUtility.OpenPageVerification("ellavio.Pages.RegLogin.PerfectInfo"))
					Navigation.PushAsync(new RegLogin.PerfectInfo() { BindingContext = "" });
				return true;
			}

			return false;
		}


		private void myDynamic_Tapped(object sender, EventArgs e) {
			if (CheckUser()) return;
			// The personal page receives the cached user's id as its BindingContext.
			if (Logic.Utility.PageUtility.OpenPageVerification("ellavio.Pages.Dynamic.myDynamic.DynamicPersonal"))
				Navigation.PushAsync(new Dynamic.myDynamic.DynamicPersonal() { BindingContext = Logic.Utility.ChatCache.user.id });
		}

		private void myAgreement_Tapped(object sender, EventArgs e) {
			if (CheckUser()) return;

			if (Logic.Utility.PageUtility.OpenPageVerification("ellavio.Pages.tool.agreement.AgreeMantMain"))
				Navigation.PushAsync(new Pages.tool.agreement.AgreeMantMain());
		}


		/// <summary>
		/// Required by IAnimationPage; nothing happens when an animation starts or finishes.
		/// </summary>
		public void OnAnimationStarted(bool isPopAnimation) {

		}

		public void OnAnimationFinished(bool isPopAnimation) {

		}

		/// <summary>
		/// Re-reads the cache, so after a logout message the header shows whatever state
		/// ChatCache.user then holds.
		/// </summary>
		private void LogoutMessaged(Model.Massage.MessageModel sender) {
			InitUserInfo();
		}

		/// <summary>
		/// Resets name, gender block and avatar to the signed-out look directly, without reading
		/// the cache.
		/// </summary>
		private void AppLoggedOut(global::Xamarin.Forms.Application sender) {
			Device.BeginInvokeOnMainThread(() => {
				name.Text = "登录/注册";
				sexdiv.IsVisible = false;
				avatarimg.Source = "defalut_man.png";
			});
		}
	}
}

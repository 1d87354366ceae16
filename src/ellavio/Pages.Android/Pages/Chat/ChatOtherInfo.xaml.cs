/*
 * Shows another chat user's profile: assigning a user id as BindingContext starts InitAsync, which
 * fetches the user through NewChatClient behind a loading indicator and fills the labels and
 * avatar. The fetched user is kept in a field that the nickname and avatar handlers read, so those
 * handlers do nothing until loading has completed. Tap handlers open a dialer, a nickname prompt,
 * a personal dynamics page, an image viewer, or a chat with this user. Leaving through the back
 * button or the back tap records the analytics page end.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using AsNum.XFControls;
using FormsControls.Base;
using FormsControls.Droid;
using ellavio.DS;
using DSHelper = ellavio.DS.DSHelper;
using ellavio.Logic.Chat;
using ellavio.Logic.Converter;
using ellavio.Logic.Utility;
using ellavio.Model.DB;
using ellavio.Model.Local;
using ellavio.Pages.RegLogin;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using Plugin.Connectivity;

namespace ellavio.Pages.Chat
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ChatOtherInfo : ContentPage,IAnimationPage
    {
		/// <summary>
		/// Compared by PageUtility.OpenPageVerification and passed to the image viewer as the page
		/// it was opened from.
		/// </summary>
		public const string pageName = "ellavio.Pages.Chat.ChatOtherInfo";
		ChatUser user;
		int uid;

        /// <summary>
        /// Gate for dialing: a dial clears it and SetCallPhone sets it back after three seconds.
        /// </summary>
        private bool _IsCall = true;
        /// <summary>
        /// When true, send_Clicked leaves this page on the stack before pushing the chat.
        /// </summary>
        public bool IsFromGroup = false;

		public ChatOtherInfo ()
		{
            PageAnimation = new PushPageAnimation()
            {
                Duration = FormsControls.Base.AnimationDuration.Normal,
                Subtype = AnimationSubtype.FromRight
            };
            InitializeComponent ();
			NavigationPage.SetHasNavigationBar(this, false);
			// Loading starts only when a binding context is assigned, so callers set
			// BindingContext to the user id after construction.
			BindingContextChanged += ChatOtherInfo_BindingContextChanged;
			DSHelper.UmengAnalytics.PageStart ("其他用户信息页");
		}

		void ChatOtherInfo_BindingContextChanged (object sender, EventArgs e)
		{
			// The binding context is read as an int, and a zero id means nothing is loaded.
			uid =(int) BindingContext;
			if (uid == 0) {
				return;
			}
			// Started without being awaited, so this handler returns before the user data arrives.
			InitAsync ();
		}

		async Task InitAsync(){
			if (uid == 0) {
				return;
			}
			UserDialogs.Instance.ShowLoading ("正在加载用户数据");
			try{
				user = await NewChatClient.RefreshUserInfo (uid);
			}catch(Exception){
				UserDialogs.Instance.Toast ("用户资料加载失败");
				return;
			}finally{
				UserDialogs.Instance.HideLoading ();
			}
			// A null user or a missing mobile number is treated as the session having been signed
			// in elsewhere, so the page offers login instead of showing partial data.
			if (user == null || user.Mobile == null) {
				UserDialogs.Instance.Toast ("您的账号已经在其他设备登录，请重新登录!");
				if (PageUtility.OpenPageVerification (Login.pageName)) {
					this.Navigation.PushAsync (new Login ());
				}
				return;
			}

			string nickname = user.GetNickName ();
			// An empty or null nickname is shown as placeholder text.
			nickname = string.IsNullOrEmpty (nickname) ? "未设置" : nickname;
			nick.Text = nickname;
			name.Text = user.Name;
			circle.Text = user.GroupNames;
			companyshort.Text = user.Companyshort;
			// Only Sex == 1 counts as male; any other value, including 0, gets the female text and
			// images.
			sex.Text = user.Sex == 1 ? "男" : "女";
			seximg.Source = user.Sex == 1 ? "man.png" : "woman.png";
			mobile.Text = user.Mobile;
			if (string.IsNullOrEmpty (user.Img)) {
				img.Source = user.Sex == 1 ? "defalut_man.png" : "defalut_woman.png";
			} else {
				// The converter receives the whole user plus the Cached parameter and returns the
				// avatar image source.
				img.Source = (ImageSource)new ChatMessageAvatarConverter ().Convert (user, null, ChatMessageAvatarConverter.Cached, null);
			}
		}

		//退出
		void back_Tapped (object sender, EventArgs e)
		{
			DSHelper.UmengAnalytics.PageEnd ("其他用户信息页");
			CancelListening ();
			Navigation.PopAsync ();
		}

		protected override bool OnBackButtonPressed ()
		{
			DSHelper.UmengAnalytics.PageEnd ("其他用户信息页");
			CancelListening ();
			return base.OnBackButtonPressed ();

		}

		void call_Tapped (object sender, EventArgs e)
		{
            // 防止打电话 弹出Toast时响应点击事件
			if (_IsCall) {
                DS.DSHelper.External.openDial(mobile.Text);
                _IsCall = false;
			}
            // Every tap queues a reset. For example, a dial at 0s and a tap at 1s: the tap is
            // ignored, and the first reset at 3s re-enables dialing.
            Task.Run(() => SetCallPhone());
		}

        private async Task SetCallPhone() {
            await Task.Delay(TimeSpan.FromSeconds(3));
            _IsCall = true;
        }

		void nickbtn_Tapped (object sender, EventArgs e)
		{
			if (user == null) {
				return;
			}
			if (PageUtility.OpenPageVerification (ChatOtherInfoupdatenickname.pageName)) {
                UserDialogs.Instance.Prompt(new PromptConfig
                {
                    Title = "设置" + user.Name + "的昵称",
                    InputType = InputType.Default,
                    OkText = "确定",
                    CancelText = "取消",
                    OnAction = async result =>
                    {
                        if (result.Ok)
                        {
                            // Runs only after the user confirms. On success, both the label and
                            // the chat index data take the new nickname.
                            if (await NewChatClient.SetNickName(user.Id, result.Text))
                            {
                                nick.Text = result.Text;
                                NewChatClient.SetIndexDataNickName(user.Id, result.Text);
                                UserDialogs.Instance.Toast("设置成功");
                            }
                            else
                            {
                                UserDialogs.Instance.Toast("设置失败");
                            }
                        }
                    }
                });

			}
		}

		public IPageAnimation PageAnimation
		{
			get;
		}

		async  void send_Clicked (object sender, EventArgs e)
		{
			// Fetches or creates the chat index for uid. Outside a group, this profile page is
			// popped first so that going back from the chat skips it.
			var cindex = await NewChatClient.CreateOrGetUserIndexData (uid);
			if (!IsFromGroup)
			    await this.Navigation.PopAsync ();

			chat = new Chat ();
			chat.BindingContext = cindex;
			// Marks the index as the open chat and clears its unread count before the chat page is
			// pushed.
			NewChatClient.OpenChatData = cindex;
			NewChatClient.ClearChatIndexNumber (cindex);
			this.Navigation.PushAsync (chat, true);
		}

		Chat chat;
		public const string OpenChatComplated = "OpenChatComplated";
		public const string CloseGroupSetComplated = "CloseGroupSetComplated";

		void CancelListening ()
		{
		}

		void TapGestureRecognizer_Tapped (object sender, EventArgs e)
		{
			if (PageUtility.OpenPageVerification (Pages.Dynamic.myDynamic.DynamicPersonal.pageName)) {
				var perDynamic = new Pages.Dynamic.myDynamic.DynamicPersonal ();
				// The personal dynamics page is bound to the same user id.
				perDynamic.BindingContext = uid;
				this.Navigation.PushAsync (perDynamic);
			}
		}

		void avatar_Tapped (object sender, EventArgs e)
		{
			if (user == null) {
				return;
			}
			//c头像
			if (string.IsNullOrEmpty (user.Img)) {
				UserDialogs.Instance.Toast("该用户未设置头像。");
				return;
			}
			try{
				List<ImageModel> imagelist = new List<ImageModel> ();
				// Img holds comma-separated small and big image paths; for example, "a.jpg,b.jpg"
				// gives small a.jpg and big b.jpg, and a value without a comma uses the same path
				// for both.
				var Source = user.Img.Split(',')[0];
				var bigSource = user.Img.Contains(",") ? user.Img.Split(',')[1] : Source;
				// Paths without an http or https scheme get the fixed image host prefix.
				if (Source.IndexOf("http:") == -1 && Source.IndexOf("https:") == -1) {
					Source = "http://static.imagehost.example/" + Source;
				}
				if (bigSource.IndexOf("http:") == -1 && bigSource.IndexOf("https:") == -1)
				{
					bigSource = "http://static.imagehost.example/" + bigSource;
				}
				imagelist.Add (new ImageModel () {
					smailImage = Source,
					bigImage = bigSource
					
				});
				if (PageUtility.OpenPageVerification (ChatImgs.pageName)) {
					var chatImgs = new ChatImgs ();
					// The viewer opens at index 0 of this one-image list and is given this page's
					// name and uid.
					chatImgs.BindingContext = new CharImages () {
						index = 0,
						imagelist = imagelist,
						page = ChatOtherInfo.pageName,
						type = 0,
						uid = uid,
						ischat = true
					};
					this.Navigation.PushAsync (chatImgs);
				}
			}catch(Exception){
				// Any failure while building the list or opening the viewer ends in this toast.
				UserDialogs.Instance.Toast("用户头像获取失败。");
			}
		}

		/// <summary>
		/// The animation callbacks do nothing.
		/// </summary>
		public void OnAnimationStarted (bool isPopAnimation)
		{
		}

		public void OnAnimationFinished (bool isPopAnimation)
		{
		}

	}
}

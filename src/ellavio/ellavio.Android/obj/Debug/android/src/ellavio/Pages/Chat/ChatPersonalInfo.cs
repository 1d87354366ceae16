/*
 * Shows the signed-in chat user's profile from ChatCache.user and opens that user's dynamics page
 * or a full-size avatar preview. Analytics PageStart runs on construction, and PageEnd runs on
 * either the on-screen back tap or the hardware back button. The flag stops repeated back taps
 * from popping twice.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ellavio.Pages.Chat
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ChatPersonalInfo : global::Xamarin.Forms.ContentPage, global::FormsControls.Base.IAnimationPage {
		
		public const string pageName = "ellavio.Pages.Chat.ChatPersonalInfo";

		public global::FormsControls.Base.IPageAnimation PageAnimation { get; }
		
		/// <summary>
		/// Set on the first back tap, so further taps before the pop completes return early instead
		/// of popping again and logging PageEnd twice.
		/// </summary>
		bool flag = false;

		public ChatPersonalInfo ()
		{
			PageAnimation = new global::FormsControls.Base.PushPageAnimation() { Duration = global::FormsControls.Base.AnimationDuration.Short, Subtype = global::FormsControls.Base.AnimationSubtype.FromBottom };
			InitializeComponent ();
			NavigationPage.SetHasNavigationBar(this, false);
			flag = false;
			// Must follow InitializeComponent, because Init writes to the named controls it
			// creates.
			Init();
			global::ellavio.DS.DSHelper.UmengAnalytics.PageStart("自己用户信息页");
		}
		
		// 初始化
		private void Init()
		{
			name.Text = Logic.Utility.ChatCache.user.name;
			// 长度超过16个字符截取
			circle.Text = Logic.Utility.ChatCache.user.circle.Length > 16 ? Logic.Utility.ChatCache.user.circle.Substring(0, 16) : Logic.Utility.ChatCache.user.circle;
			mobile.Text = Logic.Utility.ChatCache.user.mobile;
			sex.Text = Logic.Utility.ChatCache.user.sex == 1 ? "男" : "女";
			// img holds comma-separated entries; the first is shown here, while avatar_Tapped
			// prefers the second.
			img.Source = Logic.Utility.ChatCache.user.img.Split(',')[0];
			seximg.Source = Logic.Utility.ChatCache.user.sex == 1 ? "man.png" : "woman.png";
			companyshort.Text = Logic.Utility.ChatCache.user.companyshort;
		}
		
		// 返回按钮
		private void back_Tapped(object sender,EventArgs e)
		{
			if(flag)
				return;
			flag = true;
			global::ellavio.DS.DSHelper.UmengAnalytics.PageEnd("自己用户信息页");
			Navigation.PopAsync();
		}
		
		private void MyDynamaic_Tapped(object sender, System.EventArgs e)
		{
			if(Logic.Utility.PageUtility.OpenPageVerification("ellavio.Pages.Dynamic.myDynamic.DynamicPersonal"))
			{
				var page = new global::ellavio.Pages.Dynamic.myDynamic.DynamicPersonal();
				// The dynamics page receives only the user id as its binding context.
				page.BindingContext = Logic.Utility.ChatCache.user.id;
				Navigation.PushAsync(page);
			}
		}
		
		// 页面退出几种情况：
		// 1是android自带的返回键
		// 2是点击标题的返回键
		protected override bool OnBackButtonPressed()
		{
			// The hardware back button skips back_Tapped, so PageEnd is logged here as well.
			global::ellavio.DS.DSHelper.UmengAnalytics.PageEnd("自己用户信息页");
			return base.OnBackButtonPressed();
		}
		
		private void avatar_Tapped(object sender, System.EventArgs e)
		{
			// "a.png,b.png" gives "b.png"; a value without a comma is used whole.
			var img = (Logic.Utility.ChatCache.user.img.Contains(',') ? Logic.Utility.ChatCache.user.img.Split(',')[1] : Logic.Utility.ChatCache.user.img.Split(',')[0]);
			if(Logic.Utility.PageUtility.OpenPageVerification("ellavio.Pages.Chat.ChatImgs"))
			{
				// 进入大图预览
				var page = new ChatImgs();
				var imgs = new System.Collections.Generic.List<global::ellavio.Model.Local.ImageModel>();
				imgs.Add(new global::ellavio.Model.Local.ImageModel{ bigImage = img });
				// Index 0 selects the single image in the list.
				var cimgs = new global::ellavio.Model.Local.CharImages { page = pageName, index = 0, imagelist = imgs, ischat = false };
				page.BindingContext = cimgs;
				Navigation.PushAsync(page);
			}
		}
		
	    public void OnAnimationStarted(bool isPopAnimation)
		{
			
		}

	    public void OnAnimationFinished(bool isPopAnimation)
		{
			
		}
	}
}

/*
 * Shows a generated quote image: the constructor starts a download of the image URL into the cache
 * directory, saves the copy to the album and displays it once saved. The cached path in filepath
 * is then shared by the handlers that publish it as a dynamic, upload it for a chat message or
 * open a full-size preview. Leaving through either back path calls OfferClient.RemoveImg on the
 * original URL and ends the analytics page.
 */
using Acr.UserDialogs;
using FormsControls.Base;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.DS.DSHelper;
using ellavio.Logic.Tool;
using ellavio.Logic.Utility;
using ellavio.Model.DB;
using ellavio.Model.Dynamic;
using ellavio.Model.local;
using ellavio.Pages.Chat;
using ellavio.Pages.Dynamic;
using ellavio.Pages.tool.calculate;

namespace ellavio.Pages.tool.quote {
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class PreView : ContentPage , IAnimationPage{

		public const string pageName = "ellavio.Pages.tool.quote.PreView";

		/// <summary>
		/// Remote image URL, kept so the back paths can pass it to RemoveImg.
		/// </summary>
		private string url;

		/// <summary>
		/// Local cache path, assigned when the download starts, before it is awaited; the handlers
		/// test it for null.
		/// </summary>
		private string filepath;

		public IPageAnimation PageAnimation { get; }

		public PreView (string url) {
            PageAnimation = new PushPageAnimation()
            {
                Duration = AnimationDuration.Short,
				Subtype = AnimationSubtype.FromRight,
            };
            InitializeComponent ();
			NavigationPage.SetHasNavigationBar(this,false);
			this.url = url;
			DownLoadimg(url);
			UmengAnalytics.PageStart("报价单生成图片结果页");

		}

		private async Task DownLoadimg(string url){
			// Takes the text after the last slash, so "a/b/q.png" gives "q.png"; with no slash,
			// LastIndexOf is -1 and the whole URL is used.
			string filename = url.Substring(url.LastIndexOf("/") + 1); 
			filepath = FileHelper.GetCacheDirectory() + "/" + filename;
			await FileDownLoadUtility.FileDownLoadAsync(url, filepath); 
			bool save = FileHelper.SaveToAlbum(filepath);
			if (save)
			{
				UserDialogs.Instance.Toast("保存成功");
				// The image is shown only when the album save succeeds.
				resultimg.Source = filepath;
			}
			else
			{
				UserDialogs.Instance.Toast("保存失败");
			}
		}

		private async Task Uploadimage(string path)
		{
			// On success, filePath holds comma-separated entries.
			FileModel model = await FileUpLoadUtility.FileUpLoad(path," vallezo_chat");
			if (model.state)
			{
				string[] paths = model.filePath.Split(',');
				if (PageUtility.OpenPageVerification("ellavio.Pages.Chat.Multiselect"))
				{
					Multiselect page = new Multiselect();
					ChatMessage chat = new ChatMessage();
					chat.ContentType = ContentType.Chat_Image;
					// Joins only the first two entries into the chat content, so at least two are
					// expected.
					chat.Content = paths[0] + "," + paths[1];
					page.BindingContext = chat;
					Navigation.PushAsync(page);
				}
			}
			else
			{
				UserDialogs.Instance.Toast(model.mess);
			}
		}

		private void ShareDynamic(object sender , EventArgs args) {
			if (filepath == null)
			{
				UserDialogs.Instance.Toast("没有图片");
				return;
			}
			if (PageUtility.OpenPageVerification("ellavio.Pages.Dynamic.DynamicPublish"))
			{
				DynamicPublish page = new DynamicPublish();
				page.BindingContext = filepath;
				Navigation.PushAsync(page);
			}
		}

		private void ShareFriend(object sender , EventArgs args) {
			Uploadimage(filepath);
		}
		
		private void ViewBingImgTapped(object sender, EventArgs args)
		{
			if (filepath == null)
			{
				UserDialogs.Instance.Toast("没有图片");
				return;
			}
			ViewBigImage viewbing = new ViewBigImage();
			viewbing.urls.Add(filepath);
			if (PageUtility.OpenPageVerification("ellavio.Pages.tool.calculate.ToolPreviewImage"))
			{
				ToolPreviewImage page = new ToolPreviewImage();
				page.BindingContext = viewbing;
				Navigation.PushAsync(page);
			}
		}

		private void onBackTapped(object sender, EventArgs args){
			// Pops only when DelayOperate returns true for this key and 1000.
			if (PageUtility.DelayOperate("ellavio.Pages.tool.quote.PreViewback", 1000))
			{
				new OfferClient().RemoveImg(url);
				UmengAnalytics.PageEnd("报价单生成图片结果页");
				Navigation.PopAsync();
			}
		}
		/// <summary>
		/// Hardware back repeats the cleanup from onBackTapped, without the DelayOperate check.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			new OfferClient().RemoveImg(url);
			UmengAnalytics.PageEnd("报价单生成图片结果页");
			return base.OnBackButtonPressed();
		}

        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }
    }
}

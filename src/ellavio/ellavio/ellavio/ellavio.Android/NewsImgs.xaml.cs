/*
 * Shows an article's images in a swipeable carousel and keeps the caption and "n/total" index in
 * step with the slide on screen. Setting the BindingContext to a NewsBindContentModel starts
 * loading. The article comes from the local news cache if it is there, otherwise from the server,
 * and SetData parses its JSON content into carousel items and a matching caption array. The page
 * also handles favouriting, likes, sharing and caption font size. A slide can raise a popup menu
 * that sends the current image to a contact, a post or the photo album, and both back paths remove
 * the message subscriptions made in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CarouselView.FormsPlugin.Abstractions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.DS.DSHelper;
using ellavio.Logic.Api;
using ellavio.Logic.news;
using ellavio.Logic.Utility;
using ellavio.Model;
using ellavio.Model.Chat;
using ellavio.Model.DB;
using ellavio.Model.Massage;
using ellavio.Model.Server;
using ellavio.Model.View;
using ellavio.Pages.Chat;
using ellavio.Pages.Dynamic;
using ellavio.Pages.RegLogin;

namespace ellavio.Pages.News.NewsPage
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NewsImgs : ContentPage,FormsControls.Base.IAnimationPage
	{
		public const string pageName = "ellavio.Pages.News.NewsPage.NewsImgs";
		public FormsControls.Base.IPageAnimation PageAnimation { get; }
		/// <summary>
		/// SetData fills list and desc together, so one carousel position indexes both: list feeds
		/// the carousel and desc feeds the caption label.
		/// </summary>
		ObservableCollection<TuJi> list = new ObservableCollection<TuJi>();
		JArray desc = new JArray();
		Article article;
		/// <summary>
		/// Key passed to PageUtility.DelayOperate to throttle repeated share taps within 1000 ms.
		/// </summary>
		private string IsClickShare = "IsClickShare";
		/// <summary>
		/// Caption font size in use. It starts at 16 until a positive size from the cache or the
		/// font popup replaces it, and it is passed to the popup as its starting value.
		/// </summary>
		private int Fontsize = 16;
		private ArticleClient articleClient = new ArticleClient();
		public NewsImgs()
		{
			PageAnimation = new FormsControls.Base.PushPageAnimation()
			{
				Duration = FormsControls.Base.AnimationDuration.Medium,
				Subtype = FormsControls.Base.AnimationSubtype.FromRight
			};
			InitializeComponent();

			NavigationPage.SetHasNavigationBar(this, false);

			imagesListCarousel.ItemsSource = list;
			// Each slide is an ImageContent view; those views send the ShowPopMenu and
			// SwipingEnabled messages subscribed below.
			imagesListCarousel.ItemTemplate = new DataTemplate(() =>
			{
				return new ImageContent();
			});

			// Both subscriptions are keyed on this page and are removed in onBackTapped and
			// OnBackButtonPressed.
			MessagingCenter.Subscribe<ImageContent>(this, "ShowPopMenu", ShowMenu);
			MessagingCenter.Subscribe<ImageContent, bool>(this, "SwipingEnabled", ChangeSwipingEnabled);

			UmengAnalytics.PageStart("文章图集页");
			// Loading is driven by the binding context rather than the constructor, so the caller
			// must set BindingContext after constructing the page.
			BindingContextChanged += NewsImgs_BindingContextChanged;
			imagesListCarousel.PropertyChanged += ImagesListCarousel_PropertyChanged;
		}

		private void NewsImgs_BindingContextChanged(object sender, EventArgs e)
		{
			// Direct cast, so a binding context of another type throws here; a null context skips
			// loading.
			NewsBindContentModel newsModel = (NewsBindContentModel)this.BindingContext;

			if (newsModel != null && newsModel.item != null)
			{
				// LoadData is started without being awaited, so the network check below runs
				// straight away.
				LoadData(newsModel.item);
			}

			if (NetworkUtility.InternetConnectionStatus() == Model.Network.NetworkStatus.NotReachable)
			{
				UserDialogs.Instance.Toast("请打开网络");//Internet未打开
				return;
			}
		}

		/// <summary>
		/// Lets a slide turn carousel swiping off and back on through the SwipingEnabled message.
		/// </summary>
		private void ChangeSwipingEnabled(ImageContent arg1, bool flag)
		{
			imagesListCarousel.IsSwipingEnabled = flag;
		}

		/// <summary>
		/// 当图集滚动时改变描述
		/// </summary>
		private async void ImagesListCarousel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{

			if (e.PropertyName == "Position" && desc.Count > 0)
			{
				// The caption is blanked and the handler yields 10 ms before reading Position, so
				// caption and index are set from the position held after that wait; a negative
				// position leaves the caption blank.
				descLabel.Text = "";
				await Task.Delay(TimeSpan.FromMilliseconds(10));
				int i = imagesListCarousel.Position;
				if (i < 0) { return; }
				descLabel.Text = desc[i].ToString();
				// Example: position 2 with 5 captions shows "3/5".
				indexLabel.Text = (i + 1) + "/" + desc.Count;
			}

		}

		/// <summary>
		/// Cache first: a cached article is shown without a network call and is not saved again.
		/// Otherwise the server result is shown, and cached, only when its status is 1.
		/// </summary>
		private async Task LoadData(NewsListItem item)
		{
			ArticleClient ac = new ArticleClient();
			NewsDataCache newsCache = new NewsDataCache();
			article = newsCache.GetNewsDetailCache(item);
			if (article != null)
			{
				SetData(article, false,ac);
				return;
			}

			ArticleLoad articleLoaded = await ac.GetArticleByID(item.id);
			if (articleLoaded.status == 1)
			{
				SetData(articleLoaded.data, true, ac);
			}
		}

		/// <summary>
		/// 设置数据
		/// </summary>
		private void SetData(Article article, bool isSaveCache, ArticleClient ac)
		{
			// The field is replaced even when the argument is null, and the other handlers then
			// act as if no article is loaded.
			this.article = article;
			if (article != null)
			{
				list.Clear();
				desc.Clear();
				// content must be a JSON array of objects, each read for its "url" and "desc"
				// strings. For example, two objects give slides at positions 0 and 1 and an index
				// of "1/2"; content that is not an array, or an element that is not an object,
				// throws.
				JArray array = JArray.Parse(article.content);
				int i = 0;
				foreach (JObject item in array) {
					TuJi tj = new TuJi();
					tj.position = i++;
					tj.title = article.title;
					tj.url = item.Value<string>("url");
					tj.desc = item.Value<string>("desc");
					list.Add(tj);
					desc.Add(tj.desc);
				}
				titleLabel.Text = article.title ?? "";
				LikeCountLabel.Text = "" + article.likecount;

				descLabel.Text = desc.Count > 0 ? desc[0].ToString() : "";
				// With no images this shows "1/0".
				indexLabel.Text = "1/" + desc.Count;

				// The favourite icon is set only when the user has a mobile and a circleuser
				// value; a collectid greater than zero marks the article as already favourited.
				if (ChatCache.user.mobile != null && ChatCache.user.circleuser != null)
				{
					if (article.collectid > 0)
					{
						Collectionimg.Source = "collection_check.png";
					}
					else
					{
						Collectionimg.Source = "collection.png";
					}
				}

			}

			// Reports a read to the server on every call, whether the article came from the cache
			// or the network.
			ac.UpReadArticleCount(article.id);

			ShowLikeCount();


			GetFontSize();

			if (isSaveCache)
			{
				NewsDataCache newsCache = new NewsDataCache();
				newsCache.SaveNewsDetailCache(article);
			}
		}

		/// <summary>
		/// Applies a positive cached font size to the caption; zero or less keeps the current size.
		/// </summary>
		private async Task GetFontSize()
		{
			NewsDataCache newsCache = new NewsDataCache();
			int size = newsCache.GetFontSize();
			if (size > 0)
			{
				descLabel.FontSize = size;
				Fontsize = size;
			}
		}
		private void OnChangeFontsizeTapped(object sender, EventArgs args)
		{
			if (PageUtility.OpenPageVerification("ellavio.Pages.News.NewsPage.FontsizePopupPage"))
			{
				// Unsubscribing first means opening the popup repeatedly still leaves a single
				// ChangeFontsize handler.
				MessagingCenter.Unsubscribe<FontsizePopupPage, int>(this, "ChangeFontsize");
				MessagingCenter.Subscribe<FontsizePopupPage, int>(this, "ChangeFontsize", ChangeFontsized);
				var fontsizePopup = new FontsizePopupPage();
				fontsizePopup.BindingContext = Fontsize;
				Navigation.PushPopupAsync(fontsizePopup, true);
			}
		}


		private void ChangeFontsized(FontsizePopupPage arg1, int size)
		{
			if (size > 0)
			{

				Fontsize = size;
				descLabel.FontSize = size;
			}
		}

		/// <summary>
		/// Toggles the favourite. It needs a network connection, a loaded article and a logged-in
		/// user with a circleuser value; a collectid of 0 adds the favourite and any other value
		/// deletes it.
		/// </summary>
		private void OnPertainTapped(object sender, EventArgs args)
		{
			if (NetworkUtility.InternetConnectionStatus() == Model.Network.NetworkStatus.NotReachable)
			{
				UserDialogs.Instance.Toast("请先打开您的网络");//Internet未打开
				return;
			}

			if (article == null)
			{
				return;
			}

			if (String.IsNullOrEmpty(ChatCache.user.mobile) || ChatCache.user.circleuser == null || ChatCache.user.circleuser.Length == 0)
			{
				UserDialogs.Instance.Toast("请登录才能使用收藏功能");
				return;
			}

			if (article.collectid == 0)
			{
				AddCollect();
			}
			else
			{
				DelCollect();
			}

		}

		private async void AddCollect()
		{
			Dictionary<string, string> postParams = new Dictionary<string, string>();
			postParams.Add("type", "2");
			postParams.Add("linkid", article.id + "");
			postParams.Add("name", article.title);
			postParams.Add("img", article.img);
			postParams.Add("content", article.content);

			CollectClient collect = new CollectClient();
			AddCollect add = await collect.AddCollect(postParams);
			if (add.status == 1)
			{
				UserDialogs.Instance.Toast("收藏成功");
				Collectionimg.Source = "collection_check.png";

				NewsDataCache newsCache = new NewsDataCache();
				// The id returned by the server becomes collectid so a later tap can delete by it,
				// and the article is written back to the cache so a reopened page shows the same
				// state.
				article.collectid = add.data;
				newsCache.SaveNewsDetailCache(article);
				GM.RefreshCollent.Send("");
			}
			else
			{
				UserDialogs.Instance.Toast(add.error);
			}
		}

		private async void DelCollect()
		{
			Dictionary<string, string> postParams = new Dictionary<string, string>();
			// The server deletes by the collect id stored when the favourite was added, not by the
			// article id.
			postParams.Add("id", article.collectid + "");

			CollectClient collect = new CollectClient();
			DelCollect del = await collect.DelCollect(postParams);
			if (del.status == 1)
			{
				UserDialogs.Instance.Toast("取消收藏成功");
				Collectionimg.Source = "collection.png";

				NewsDataCache newsCache = new NewsDataCache();
				article.collectid = 0;
				newsCache.SaveNewsDetailCache(article);
				GM.RefreshCollent.Send("");
			}
			else
			{
				UserDialogs.Instance.Toast(del.error);
			}
		}

		//点赞
		private void onPraiseTapped(object sender, EventArgs args)
		{
			if (article == null)
			{
				return;
			}

			NewsDataCache newsCache = new NewsDataCache();
			string figureud = newsCache.GetArticleFigureUp();

			// The liked-article record is a comma-separated list of ids, and wrapping both sides
			// in commas stops partial matches. For example, with "12,345", id 34 searches ",34,"
			// in ",12,345," and is not found, while id 345 is found.
			if (figureud == null || (figureud != null && ("," + figureud + ",").IndexOf("," + article.id + ",") == -1))
			{
				Praised(article.id);
				return;
			}
			DelPraised(article.id);
		}

		/// <summary>
		/// On success, removes the id from the local liked list, then takes the server's data as
		/// the new like count. If that value cannot be converted to an int, the icons and count
		/// stay as they were, but the id is still removed locally.
		/// </summary>
		private async Task DelPraised(int id)
		{
			ServerState ss = await articleClient.DelPraise(article.id);
			if (ss.status == 1)
			{
				NewsDataCache newsCache = new NewsDataCache();
				string figureud = newsCache.GetArticleFigureUp();
				if (figureud == null)
				{
					figureud = "";
				}
				newsCache.SaveDelArticleFigureUp(figureud, article.id);

				try
				{
					int likecount = Convert.ToInt32(ss.data);
					LikeimgFull.IsVisible = false;
					LikeimgEmpty.IsVisible = true;
					LikeCountLabel.Text = "" + likecount;
					article.likecount = likecount;
					newsCache.SaveNewsDetailCache(article);

				}
				catch (Exception)
				{
				}
			}
			else
			{
				UserDialogs.Instance.Toast(ss.error);
			}
		}
		/// <summary>
		/// Mirror of DelPraised: adds the id to the local liked list, then shows the filled icon
		/// and the server's count and caches the updated article.
		/// </summary>
		private async Task Praised(int id)
		{
			ServerState ss = await articleClient.Praise(article.id);
			if (ss.status == 1)
			{
				NewsDataCache newsCache = new NewsDataCache();
				string figureud = newsCache.GetArticleFigureUp();
				if (figureud == null)
				{
					figureud = "";
				}
				newsCache.SaveAddArticleFigureUp(figureud, article.id);
				try
				{
					int likecount = Convert.ToInt32(ss.data);
					LikeimgFull.IsVisible = true;
					LikeimgEmpty.IsVisible = false;
					LikeCountLabel.Text = "" + likecount;
					article.likecount = likecount;
					newsCache.SaveNewsDetailCache(article);
				}
				catch (Exception)
				{
				}
			}
			else
			{
				UserDialogs.Instance.Toast(ss.error);
			}
		}

		/// <summary>
		/// Uses the same comma-delimited membership test as onPraiseTapped to choose which like
		/// icon to show.
		/// </summary>
		private void ShowLikeCount()
		{
			if (article == null)
			{
				return;
			}
			NewsDataCache newsCache = new NewsDataCache();
			string figureud = newsCache.GetArticleFigureUp();
			if (figureud == null || (figureud != null && ("," + figureud + ",").IndexOf("," + article.id + ",") == -1))
			{
				LikeimgFull.IsVisible = false;
				LikeimgEmpty.IsVisible = true;
			}
			else
			{
				LikeimgFull.IsVisible = true;
				LikeimgEmpty.IsVisible = false;
			}
		}

		/// <summary>
		/// 分享图集
		/// </summary>
		private void onShareTapped(object sender, EventArgs args)
		{
			if (NetworkUtility.InternetConnectionStatus() == Model.Network.NetworkStatus.NotReachable)
			{
				UserDialogs.Instance.Toast("请先打开您的网络");
				return;
			}
			// Requires a loaded article and a share tap not throttled by DelayOperate; after
			// sharing, the server's share counter is incremented.
			if (!PageUtility.DelayOperate(IsClickShare, 1000) || article == null) return;
			Share.ShareWeb(article.title, article.scontent, article.share, "http://news.example/static/images/logo1.png");
			articleClient.UpShareArticleCount(article.id);
		}

		/// <summary>
		/// 显示弹层菜单
		/// </summary>
		private void ShowMenu(ImageContent obj)
		{
			div.IsVisible = true;
		}

		private void canel_Tapped(object sender, EventArgs e)
		{
			div.IsVisible = false;
		}

		/// <summary>
		/// 发送给联系人
		/// </summary>
		private void Contacts_Tapped(object sender, EventArgs e)
		{
			// CheckUser returns true when it has sent the user to a login or profile page instead,
			// so the action stops here.
			if (CheckUser()) { return; }
			if (PageUtility.OpenPageVerification("ellavio.Pages.Chat.Multiselect"))
			{
				// The carousel position indexes list as built in SetData, which picks the image
				// currently shown.
				int index = imagesListCarousel.Position;
				string path = list[index].url;
				Pages.Chat.Multiselect select = new Pages.Chat.Multiselect();
				ChatMessage msg = new ChatMessage();
				msg.ContentType = ContentType.Chat_Image;
				// The image URL is sent twice, joined by a comma, as the content of an image chat
				// message; dynamic_Tapped builds the same pair for the publish page.
				msg.Content = path + "," + path;
				select.BindingContext = msg;
				Navigation.PushAsync(select);
				div.IsVisible = false;
			}
			div.IsVisible = false;
		}

		private void dynamic_Tapped(object sender, EventArgs e)
		{
			if (CheckUser()) { return; }
			if (PageUtility.OpenPageVerification("ellavio.Pages.Dynamic.DynamicPublish"))
			{
				int index = imagesListCarousel.Position;
				string path = list[index].url;
				DynamicPublish pht = new DynamicPublish();
				pht.BindingContext = path + "," + path;
				Navigation.PushAsync(pht);
			}
			div.IsVisible = false;
		}



		public void save_Tapped(object sender, EventArgs e)
		{
			// The download is not awaited, so the menu hides at once and loadImage hides it again
			// when the download finishes.
			loadImage();

			div.IsVisible = false;
		}

		private async Task loadImage()
		{
			int index = imagesListCarousel.Position;
			string path = list[index].url;
			// The file name is whatever follows the last '/', e.g. ".../img/a.jpg" is saved to the
			// cache directory as "a.jpg" before being copied to the album.
			string filename = path.Substring(path.LastIndexOf("/") + 1);

			string filepath = FileHelper.GetCacheDirectory() + "/" + filename;

			await FileDownLoadUtility.FileDownLoadAsync(path, filepath);
			div.IsVisible = false;

			if (FileHelper.SaveToAlbum(filepath))
			{
				UserDialogs.Instance.Toast("保存成功");
			}
			else
			{
				UserDialogs.Instance.Toast("保存失败");
			}
		}


		/// <summary>
		/// Both back paths end page analytics and drop the two slide subscriptions, so this page
		/// stops receiving slide messages after it leaves.
		/// </summary>
		private void onBackTapped(object sender, EventArgs args)
		{
			UmengAnalytics.PageEnd("文章图集页");
			MessagingCenter.Unsubscribe<ImageContent>(this, "ShowPopMenu");
			MessagingCenter.Unsubscribe<ImageContent, bool>(this, "SwipingEnabled");
			Navigation.PopAsync(true);
		}

		protected override bool OnBackButtonPressed()
		{
			UmengAnalytics.PageEnd("文章图集页");
			MessagingCenter.Unsubscribe<ImageContent>(this, "ShowPopMenu");
			MessagingCenter.Unsubscribe<ImageContent, bool>(this, "SwipingEnabled");
			return base.OnBackButtonPressed();
		}
		/// <summary>
		/// Treats value as Unix seconds counted from 1970-01-01 with no time-zone conversion, e.g.
		/// 86400 gives "1970-01-02 00:00:00".
		/// </summary>
		private string TimeConverter(int value)
		{
			double time = Convert.ToDouble(value);
			DateTime date = new DateTime(1970, 1, 1).AddSeconds(time);
			return date.ToString("yyyy-MM-dd HH:mm:ss");
		}

		/// <summary>
		/// Adds an http scheme to the protocol-relative player address. Replace changes every
		/// occurrence, but only when one is found after index 0.
		/// </summary>
		private string HtmlContentConverter(string htmlString)
		{
			if (htmlString.IndexOf("//player.youku.com") > 0)
			{
				htmlString = htmlString.Replace("//player.youku.com", "http://player.youku.com");
			}
			return htmlString;
		}

		/// <summary>
		/// Returns true when the user cannot go on: no mobile opens Login, and a null or empty
		/// circleuser opens PerfectInfo. Each page is pushed only if OpenPageVerification allows
		/// it.
		/// </summary>
		private Boolean CheckUser()
		{
			if (String.IsNullOrEmpty(ChatCache.user.mobile))
			{
				if (PageUtility.OpenPageVerification("ellavio.Pages.RegLogin.Login"))
				{
					Navigation.PushAsync(new Login());
				}
				return true;
			}
			if (ChatCache.user.circleuser == null || ChatCache.user.circleuser.Length == 0)
			{
				if (PageUtility.OpenPageVerification("ellavio.Pages.RegLogin.PerfectInfo"))
				{
					PerfectInfo pi = new PerfectInfo();
					pi.BindingContext = "";
					Navigation.PushAsync(pi);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Required by IAnimationPage; neither animation callback does anything here.
		/// </summary>
		public void OnAnimationStarted(bool isPopAnimation)
		{
		}

		public void OnAnimationFinished(bool isPopAnimation)
		{
		}
	}
}

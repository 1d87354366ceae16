/*
 * Shows one news article in a WebView and handles the reader's actions on it: likes, bookmarks,
 * sharing, font size and listening to the article as speech. Setting a NewsBindContentModel as
 * BindingContext starts PageInit. PageInit builds the related-news HTML and loads the article from
 * cache or server (LoadData), splits its text into speech chunks (GetContentText), and fetches a
 * speech token (GetBaiduToken). htmlConver then either renders local HTML or loads a hosted page
 * for video articles. Links in the page that use the custom "xaml:" scheme are caught in
 * wv_Navigating to open an image viewer or reload this same page with another article. Audio state
 * is kept in the lab_audio label text; PlayContent and Au_Completion advance Chapter, downloading
 * and playing one mp3 file per chunk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;

using ellavio.Model.View;
using ellavio.Model.Chat;
using ellavio.Model.Dynamic;
using ellavio.Model.Massage;

using ellavio.Logic.Api;
using ellavio.DS.DSHelper;
using DSHelper = ellavio.DS.DSHelper;
using ellavio.Logic.news;
using System.Text.RegularExpressions;
using Rg.Plugins.Popup.Extensions;
using Newtonsoft.Json.Linq;
using ellavio.Pages.Dynamic;
using ellavio.Pages.RegLogin;
using Acr.UserDialogs;
using ellavio.Logic.Utility;
using ellavio.DS;
using ModernHttpClient;
using System.IO;
using System.Net.Http;
using AsNum.XFControls;
using FormsControls.Base;
using System.Net;
using ellavio.Model.Server;
using ellavio.Model.Network;

namespace ellavio.Pages.News.NewsPage
{
    public partial class DefaultPage : ContentPage, IAnimationPage
    {
        /// <summary>
        /// Fully qualified page name, in the same form as the names passed to
        /// PageUtility.OpenPageVerification for other pages.
        /// </summary>
        public const string pageName = "ellavio.Pages.News.NewsPage.DefaultPage";

        /// <summary>
        /// Article currently shown; null until LoadData or ArticleLoaded sets it, and the tap
        /// handlers return early while it is null.
        /// </summary>
        Article article = null;
        ArticleClient ac = null;
        /// <summary>
        /// HTML fragment of related-news links built by LoadData and placed at the end of the page
        /// by htmlConver; it is reset only when the related-article request succeeds, so a failed
        /// request leaves the previous fragment.
        /// </summary>
        string hotFiveArticle = "";
        /// <summary>
        /// Key passed to PageUtility.DelayOperate to throttle repeated share taps.
        /// </summary>
        string IsClickShare = "IsClickShare";
        /// <summary>
        /// Running number given to each rewritten img tag; each number equals that image's position
        /// in ListImgUrl.
        /// </summary>
        int ViewimgIndex = 0;
        /// <summary>
        /// Cleared while the app sleeps and set again on resume; PlayAudio starts playback only
        /// while it is true.
        /// </summary>
        bool _IsToPlay = true;
        /// <summary>
        /// Set when the article content holds the embedded video player URL; a video article hides
        /// the audio bar.
        /// </summary>
        bool _IsVideo = false;
        /// <summary>
        /// Set by GetContentText when no speech text came back; htmlConver then hides the audio
        /// bar.
        /// </summary>
        bool _ContentIsNullOrEmpty = false;
        /// <summary>
        /// Filled in tag order by myReplace, so the index in a "xaml:viewimageN" link selects the
        /// matching URL here.
        /// </summary>
        List<string> ListImgUrl = new List<string>();//保存图片Url
        /// <summary>
        /// Font size in px given to the page's doZoom script; 16 until a positive cached value or a
        /// popup choice replaces it.
        /// </summary>
        int Fontsize = 16;
        /// <summary>
        /// Once set, PlayAudio no longer starts playback, so a download that finishes after leaving
        /// stays silent.
        /// </summary>
        bool isExit = false;
        /// <summary>
        /// Unused slots stay null; PlayContent and its download loop stop at the first null slot.
        /// </summary>
        string[] ContentText = null;//采用百度语音Api播送文章内容时文章内容
        /// <summary>
        /// Starts at -1 because PlayContent increments before use, so the first chunk played is
        /// index 0.
        /// </summary>
        int Chapter = -1;//记录播放到第几段
        /// <summary>
        /// Stays empty until GetBaiduToken succeeds; PlayContent will not start while it is empty.
        /// </summary>
        string Tok = string.Empty;//采用百度语音Api播送文章内容时的Token
        /// <summary>
        /// Platform audio player from DependencyService, created on the first play request.
        /// </summary>
        IAudio Au;

        /// <summary>
        /// Slide-in-from-right push animation exposed through IAnimationPage.
        /// </summary>
        public IPageAnimation PageAnimation { get; } = new PushPageAnimation()
        {
            Duration = AnimationDuration.Medium,
            Subtype = AnimationSubtype.FromRight,
        };

        /// <summary>
        /// Nothing is loaded here; content loading starts only when a BindingContext is assigned.
        /// </summary>
        public DefaultPage()
        {
            ac = new ArticleClient();
            InitializeComponent();
            // The toolbar item calls OnMoreClicked, which forwards to sharing.
            ToolbarItems.Add(new ToolbarItem("Filter", "more_white.png", OnMoreClicked, ToolbarItemOrder.Default, 0));
            UmengAnalytics.PageStart("文章图文页");
            this.BindingContextChanged += DefaultPage_BindingContextChanged;
            // These app sleep and resume subscriptions are removed again in Exit.
            GM.App_OnSleep.Sub(this, OnAppSleep);
            GM.App_OnResume.Sub(this, OnAppResume);
        }
        /// <summary>
        /// 更改导航图标
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Turns the navigation bar back on every time the page appears.
            this.SetValue(NavigationPage.HasNavigationBarProperty, true);
        }
        private void OnAppResume(object obj)
        {
            // Allows audio playback again and restarts the page's video through script; the script
            // expects a player object in the loaded page.
            _IsToPlay = true;
            wv.Eval("player.playVideo()");
        }

        private void OnAppSleep(object obj)
        {
            // Blocks new audio playback and pauses the page's video through script.
            _IsToPlay = false;
            wv.Eval("player.pauseVideo()");
            //音频正在播放
            if (audioLay.IsVisible && Au != null && lab_audio.Text == "播放中")
            {
                // The label text doubles as playback state, so audio is paused only when the label
                // reads 播放中, and the label is switched to the paused state so a later tap resumes
                // it.
                Pause();
                lab_audio.Text = "暂停中";
                auimg.Source = "play.png";
            }
        }

        private void DefaultPage_BindingContextChanged(object sender, EventArgs e)
        {
            // A direct cast: any non-null BindingContext of another type throws, while null is
            // ignored by the check below.
            NewsBindContentModel item = (NewsBindContentModel)this.BindingContext;
            if (item != null && item.item != null)
            {
                PageInit(item.item, item.tid);
            }
        }

        /// <summary>
        /// 图文页初始化
        /// </summary>
        /// <param name="item"></param>
        /// <param name="tid"></param>
        void PageInit(NewsListItem item, int tid)
        {
            // All three are started without awaiting, so the requests run at the same time and
            // this method returns before any of them finishes.
            LoadData(item, tid);
            GetContentText(item.id);
            GetBaiduToken();
        }

        /// <summary>
        /// 获取文章浅析内容
        /// </summary>
        /// <returns></returns>
        async Task GetContentText(int aid)
        {
            // Speech text of the article; null or empty marks the article as having nothing to
            // read.
            string content = await new ArticleClient().GetContentText(aid);
            if (content!=null&&content.Length>0)
            {
                // Cuts the text into chunks of at most 500 characters, ending each chunk after the
                // last '。' inside that 500-character window. For example, 1200 characters whose
                // last '。' in the first window is at index 479 give a first chunk of 480
                // characters and leave 720 for the next pass.
                int Count = 500;
                // Every chunk holds at least one character, so content.Length slots always
                // suffice.
                ContentText = new string[content.Length];
                string str = content;
                for (int i = 0; i < content.Length; i++)
                {
                    if (string.IsNullOrEmpty(str))
                    {
                        break;
                    }
                    int Idex = 0;
                    if (str.Length <= Count)
                    {
                        Idex = str.Length;
                    }
                    else
                    {
                        // With no '。' in the window, LastIndexOf gives -1 and Idex becomes 0, so
                        // the cut falls back to exactly 500 characters.
                        Idex = str.Substring(0, Count).LastIndexOf('。') + 1;
                        if (Idex <= 0)
                        {
                            Idex = Count;
                        }
                    }
                    ContentText[i] = str.Substring(0, Idex);
                    str = str.Substring(Idex);
                }
                // htmlConver reads this flag to decide whether to show the audio bar.
                _ContentIsNullOrEmpty = false;
            }
            else
            {
                _ContentIsNullOrEmpty = true;
            }
           
        }


        /// <summary>
        /// 初始化数据加载
        /// </summary>
        /// <param name="item"></param>
        /// <param name="tid"></param>
        /// <returns></returns>
        async Task LoadData(NewsListItem item, int tid)
        {
            // Related articles are requested by the category id tid, not by the article id.
            var res = await (new ArticleClient().GetFiveArticle(tid));
            if (res.status == 1)//获取推荐此文章的5条新闻
            {
                hotFiveArticle = "";
                List<NewsListItem> lst = res.data;
                if (lst != null && lst.Count > 0)
                {
                    hotFiveArticle += "<h2>相关新闻</h2>";
                    for (int i = 0; i < lst.Count; i++)
                    {
                        // Each related link uses the xaml: scheme with a JSON-like payload that
                        // wv_Navigating parses. The doubled braces are string.Format escapes, so
                        // id 42 and tid 3 give href='xaml:{aid:42,tid:3}'. Title, image and source
                        // are HTML-encoded.
                        hotFiveArticle += string.Format("<a href='xaml:{{aid:{0},tid:{1}}}'>", lst[i].id, tid) +
                        "<div class=\"imgcont\"><img src = \"" + WebUtility.HtmlEncode(lst[i].img) + "\"/></div>" +
                        "<div class=\"txtcont\"><h3>" + WebUtility.HtmlEncode(lst[i].title) + "</h3>" +
                        "<span>" + WebUtility.HtmlEncode(lst[i].source) + "</span></div></a>";
                    }
                }
            }
            // The cache is tried first; a cached article still has its read count bumped on the
            // server.
            NewsDataCache cache = new NewsDataCache();
            article = cache.GetNewsDetailCache(item);
            if (article != null)
            {
                // The server records one more read and returns randomread, which replaces the
                // displayed count.
                var ret = await ac.UpReadArticleCount(article.id);
                if (ret.status == 1)
                {
                    article.readcount = ret.data.randomread;
                }
                htmlConver(article);
            }
            else
            {
                // Not cached, so it is fetched from the server; ArticleLoaded is async void and is
                // not awaited.
                ArticleLoaded(item);
            }
        }
        /// <summary>
        /// 数据提交到服务器并获取具体Html页面数据
        /// </summary>
        async void ArticleLoaded(NewsListItem item)
        {
            // Fetches the full article by id, then bumps its read count the same way as the cached
            // path.
            var result = await ac.GetArticleByID(item.id);
            if (result.status == 1)
            {
                article = result.data;
                var ret = await ac.UpReadArticleCount(article.id);
                if (ret.status == 1)
                {
                    article.readcount = ret.data.randomread;
                }
                htmlConver(article);
                // Cached after a successful fetch, so the next open of this article takes
                // LoadData's cache path.
                NewsDataCache cache = new NewsDataCache();
                cache.SaveNewsDetailCache(article);
            }
            else
            {
                // On failure the toast tells a missing network apart from other errors; nothing is
                // retried.
                if (NetworkUtility.InternetConnectionStatus() == NetworkStatus.NotReachable)
                {
                    UserDialogs.Instance.Toast("请打开网络");
                    return;
                }
                UserDialogs.Instance.Toast("加载内容时出错,请重试.");
                return;
            }
        }
        /// <summary>
        /// 转换Html并加载到wv
        /// </summary>
        /// <param name="article"></param>
        async void htmlConver(Article article)
        {
            // Loaded first so the inline doZoom call at the end of the generated body uses the
            // saved size.
            await GetFontSize();
            HtmlWebViewSource src = new HtmlWebViewSource();
            // A video article loads the hosted article page by URL instead of local HTML and marks
            // the page as video, which hides the audio bar.
            if (article.content.Contains("//player.youku.com"))
            {
                wv.Source = "http://news.example/article?id=" + article.id;
                _IsVideo = true;
            }
            else
            {
                // Builds the whole page: doZoom in the head, then title, source, time, converted
                // body, read count, editor and the related-news fragment, with doZoom called last
                // using Fontsize. ChangeFontsized later calls the same doZoom through wv.Eval.
                // Text fields are HTML-encoded, while the body is inserted as HTML after
                // HtmlContentConverter.
                src.Html = "<!DOCTYPE><html><head> <meta charset=\"utf - 8\">" +
                "<meta name =\"viewport\" content = \"width=device-width,initial-scale=1,maximum-scale=1,user-scalable=no\">" +
                "<meta content = \"telephone=no\" name = \"format-detection\" />" +
                " <script src =\"hammer.js\" ></script > <script language = JavaScript >" +
                "function doZoom(size){ document.getElementById('content').style.fontSize=size+'px'; " +
                " document.getElementById('content').style.lineHeight=(size*1.5)+'px'; " +
                "document.getElementById('content p').style.lineHeight=(size*1.5)+'px'; " +
                "document.getElementById('content div').style.lineHeight=(size*1.5)+'px';}</script >" +
                "<link rel=\"stylesheet\" href=\"news.css\"></head><body id=\"body\" >" +
                "<div class=\"mainbody\"><h1 id = \"title\" >" + WebUtility.HtmlEncode(article.title) + "</h1>" +
                "<div class=\"time_author\" id=\"time_author\"><span id=\"source\">" + WebUtility.HtmlEncode(article.source) + "</span>&nbsp;&nbsp;" +
                "<span id =\"time\" >" + TimeConverter(article.retime) + "</span> &nbsp;&nbsp;&nbsp;</div>" +
                "<div class=\"contact\" id=\"content\">" + HtmlContentConverter(article.content) + "</div>" +
                "<div class=\"author\"><div class=\"readcount\">阅读：<span id = \"readcount\" >" + article.readcount + "</ span ></div >" +
                "<div class=\"editor\">[&nbsp;责任编辑：<span id=\"author\">" + WebUtility.HtmlEncode(article.author) + "</span>&nbsp;]</div></div>" +
                "<br><div class=\"hotArticles\" id=\"hotArticles\">" + hotFiveArticle + "</div></div>" +
                " <script language = JavaScript >doZoom(" + Fontsize + ");</script ></body></html>";
                // The base URL comes from the platform resource helper, so the relative hammer.js
                // and news.css references resolve against the app's bundled files.
                src.BaseUrl = DependencyService.Get<IResourcesHelper>().Get();
                wv.Source = src;
            }
            // The like icons come from the locally stored liked-id list; the count comes from the
            // article.
            ShowLikeCount();
            LikeCountLabel.Text = article.likecount + "";
            // The bookmark icon is set only for a user with both a mobile number and circleuser;
            // otherwise the image is left as it was.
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
            // The audio bar is shown only for a non-video article with speech text.
            if (!_IsVideo && !_ContentIsNullOrEmpty)
            {
                audioLay.IsVisible = true;
            }
            else
            {
                audioLay.IsVisible = false;
            }
            if (_IsVideo)
            {
                // After a 100 ms wait the font size is applied to the loaded hosted page through
                // the same doZoom script.
                await Task.Delay(TimeSpan.FromMilliseconds(100));
                wv.Eval($"doZoom({Fontsize})");
            }
        }

        /// <summary>
        /// 记录用户设置的字体大小--当进入新的文章详情页时，使用设置的字体大小
        /// </summary>
        async Task GetFontSize()
        {
            // No await inside, so this runs synchronously. Only a positive cached size replaces
            // Fontsize, and any exception keeps the current size.
            try
            {
                var t = new NewsDataCache().GetFontSize();
                if (t > 0)
                {
                    Fontsize = t;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// 修改字体大小
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void OnChangeFontsizeTapped(object sender, EventArgs args)
        {if (PageUtility.OpenPageVerification("ellavio.Pages.News.NewsPage.FontsizePopupPage"))
            {
                // Unsubscribing first keeps repeated opens from registering the callback more than
                // once, which would otherwise run it once per registration.
                MessagingCenter.Unsubscribe<FontsizePopupPage, int>(this, "ChangeFontsize");
                MessagingCenter.Subscribe<FontsizePopupPage, int>(this, "ChangeFontsize", ChangeFontsized);
                var p = new FontsizePopupPage();
                // The popup gets the current size as its BindingContext and replies through the
                // "ChangeFontsize" message.
                p.BindingContext = Fontsize;
                Navigation.PushPopupAsync(p);
            }
        }

        /// <summary>
        /// 字体size更改页回调
        /// </summary>
        /// <param name="arg1"></param>
        /// <param name="size"></param>
        void ChangeFontsized(FontsizePopupPage arg1, int size)
        {
            // Sizes of zero or less are ignored; a valid size is kept for later pages built here
            // and applied to the loaded page at once.
            if (size > 0)
            {
                Fontsize = size;
                wv.Eval($"doZoom({size})");
            }
        }

        /// <summary>
        /// 收藏功能
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void OnPertainTapped(object sender, EventArgs args)
        {
            // Checks run in order: network, article loaded, then login; CheckUser returning true
            // means it has already opened a login or profile page, so the action stops.
            if (NetworkUtility.InternetConnectionStatus() == NetworkStatus.NotReachable)
            {
                UserDialogs.Instance.Toast("请先打开您的网络");
                return;
            }
            if (article == null)
            {
                return;
            }
            if (CheckUser())
            {
                UserDialogs.Instance.Toast("请登录才能使用收藏功能");
                return;
            }
            // A collectid of 0 means not bookmarked; any other value is the server's bookmark id,
            // which DelCollect sends back to remove it.
            if (article.collectid == 0)
            {
                AddCollect();
            }
            else
            {
                DelCollect();
            }
        }

        /// <summary>
        /// 添加收藏
        /// </summary>
        async void AddCollect()
        {
            // Sends type "1" with the article's id, title, image and content; the server's reply
            // data becomes collectid and is cached, and RefreshCollent is broadcast so bookmark
            // lists can reload.
            Dictionary<string, string> d = new Dictionary<string, string>();
            d.Add("type", "1");
            d.Add("linkid", article.id.ToString());
            d.Add("name", article.title);
            d.Add("img", article.img);
            d.Add("content", article.content);
            var res = await new CollectClient().AddCollect(d);
            if (res.status == 1)
            {
                UserDialogs.Instance.Toast("收藏成功");
                Collectionimg.Source = "collection_check.png";
                NewsDataCache cache = new NewsDataCache();
                article.collectid = res.data;
                cache.SaveNewsDetailCache(article);
                GM.RefreshCollent.Send("");
            }
            else
            {
                UserDialogs.Instance.Toast(res.error);
            }
        }

        /// <summary>
        /// 删除收藏
        /// </summary>
        async void DelCollect()
        {
            // Removes the bookmark by its server id; on success collectid goes back to 0 and the
            // cache is updated.
            Dictionary<string, string> d = new Dictionary<string, string>();
            d.Add("id", article.collectid.ToString());
            var res = await new CollectClient().DelCollect(d);
            if (res.status == 1)
            {
                UserDialogs.Instance.Toast("取消收藏成功");
                Collectionimg.Source = "collection.png";
                NewsDataCache cache = new NewsDataCache();
                article.collectid = 0;
                cache.SaveNewsDetailCache(article);
                GM.RefreshCollent.Send("");
            }
            else
            {
                UserDialogs.Instance.Toast(res.error);
            }
        }

        /// <summary>
        /// 点赞操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void onPraiseTapped(object sender, EventArgs args)
        {
            if (NetworkUtility.InternetConnectionStatus() == NetworkStatus.NotReachable)
            {
                UserDialogs.Instance.Toast("请先打开您的网络");
                return;
            }
            if (article == null)
            {
                return;
            }
            NewsDataCache dataCache = new NewsDataCache();
            // Liked ids are kept as one comma-separated string; wrapping it in commas makes only
            // whole ids match. For example, "5,112" becomes ",5,112,", and a search for ",12,"
            // gives -1, so article 12 counts as not liked and Praised is called.
            var allIDs = dataCache.GetArticleFigureUp();
            if (allIDs == null || (allIDs != null && ("," + allIDs + ",").IndexOf($",{article.id},") == -1))
            {
                Praised();
            }
            else
            {
                DelPraised();
            }
        }

        /// <summary>
        /// 取消点赞
        /// </summary>
        async void DelPraised()
        {
            // The server returns the new like count in data. The local liked-id list is updated
            // first, so if data cannot be converted to an int, the list has changed while the
            // icons, label and cached count stay as they were.
            var result = await ac.DelPraise(article.id);
            if (result.status == 1)
            {
                NewsDataCache cache = new NewsDataCache();
                var allIDs = cache.GetArticleFigureUp();
                if (allIDs == null)
                {
                    allIDs = "";
                }
                cache.SaveDelArticleFigureUp(allIDs, article.id);
                try
                {
                    int likecount = Convert.ToInt32(result.data);
                    LikeimgFull.IsVisible = false;
                    LikeimgEmpty.IsVisible = true;
                    LikeCountLabel.Text = likecount + "";
                    article.likecount = likecount;
                    cache.SaveNewsDetailCache(article);
                }
                catch
                {

                }
                return;
            }
            UserDialogs.Instance.Toast(result.error);
        }

        /// <summary>
        /// 点赞
        /// </summary>
        async void Praised()
        {
            // Mirrors DelPraised: the id is added to the local liked list, then the icons and
            // count switch to the liked state from the server's returned count.
            var result = await ac.Praise(article.id);
            if (result.status == 1)
            {
                NewsDataCache cache = new NewsDataCache();
                var allIDs = cache.GetArticleFigureUp();
                if (allIDs == null)
                {
                    allIDs = "";
                }
                cache.SaveAddArticleFigureUp(allIDs, article.id);
                try
                {
                    int likecount = Convert.ToInt32(result.data);
                    LikeimgFull.IsVisible = true;
                    LikeimgEmpty.IsVisible = false;
                    LikeCountLabel.Text = likecount + "";
                    article.likecount = likecount;
                    cache.SaveNewsDetailCache(article);
                }
                catch
                {

                }
                return;
            }
            UserDialogs.Instance.Toast(result.error);
        }

        /// <summary>
        /// 判断是否点赞
        /// </summary>
        void ShowLikeCount()
        {
            // Shows the filled or empty like icon using the same comma-wrapped id lookup as
            // onPraiseTapped.
            if (article == null)
            {
                return;
            }
            NewsDataCache dataCache = new NewsDataCache();
            var allIDs = dataCache.GetArticleFigureUp();
            if (allIDs == null || (allIDs != null && ("," + allIDs + ",").IndexOf($",{article.id},") == -1))
            {
                LikeimgFull.IsVisible = false;
                LikeimgEmpty.IsVisible = true;
                return;

            }
            LikeimgFull.IsVisible = true;
            LikeimgEmpty.IsVisible = false;

        }

        /// <summary>
        /// 转换时间格式
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        string TimeConverter(int value)
        {
            // Treats value as seconds since 1970-01-01 UTC: one second is 10,000,000 ticks and
            // 621355968000000000 is that date's tick count. A value of 0 therefore gives
            // 1970-01-01 00:00 UTC, then converted to local time.
            long ticks = value;
            DateTime time = (new DateTime(ticks * 10000000 + 621355968000000000)).ToLocalTime();
            return time.ToString("yyyy-MM-dd HH:mm");
        }

        /// <summary>
        /// 转换正文，设置图片打开动作
        /// </summary>
        /// <param name="htmlString"></param>
        /// <returns></returns>
        string HtmlContentConverter(string htmlString)
        {
            // For video content, protocol-relative player URLs are given the http: scheme so they
            // still load when the page's base URL is local.
            if (htmlString.IndexOf("//player.youku.com") >= 0 && (htmlString.IndexOf("http://player.youku.com") == -1 || htmlString.IndexOf("https://player.youku.com") == -1))
            {
                htmlString = htmlString.Replace("//player.youku.com", "http://player.youku.com");
            }
            else
            {
                // Reset for each article so image numbering starts at 0 and lines up with
                // ListImgUrl.
                ViewimgIndex = 0;
                ListImgUrl.Clear();
                //正则表达式过滤标签内前面的代码
                MatchEvaluator me = new MatchEvaluator(myReplace);
                if (htmlString.IndexOf("<img") >= 0)
                {
                    // The regex captures each img tag's src value in the imgUrl group and passes
                    // every match to myReplace. The input here is article.content.
                    htmlString = System.Text.RegularExpressions.Regex.Replace(article.content, @"<img\b[^<>]*?\bsrc[\s\t\r\n]*=[\s\t\r\n]*[""']?[\s\t\r\n]*(?<imgUrl>[^\s\t\r\n""'<>]*)[^<>]*?/?[\s\t\r\n]*>", me);
                }
            }
            // Any player URL left in the converted HTML marks the article as video.
            if (htmlString.IndexOf("//player.youku.com") >= 0)
            {
                _IsVideo = true;
            }
            return htmlString;
        }

        /// <summary>
        /// Records the captured src and adds an onclick that opens "xaml:viewimageN", where N is
        /// the post-incremented counter. For example, the second image becomes xaml:viewimage1 and
        /// is stored at ListImgUrl[1].
        /// </summary>
        public string myReplace(Match match)
        {
            string OldStrin = "";
            OldStrin = match.Value;
            GroupCollection gc = match.Groups;
            Group g = gc["imgUrl"];
            Capture c = g.Captures[0];
            ListImgUrl.Add(c.Value);
            return OldStrin.Replace("<img", "<img onclick = 'window.open(\"xaml:viewimage"+(ViewimgIndex++)+"\")'");
        }

        /// <summary>
        /// The toolbar back button: ends the analytics page, releases resources through Exit, then
        /// pops this page.
        /// </summary>
        void OnBackTapped(object sender, EventArgs args)
        {
            UmengAnalytics.PageEnd("文章图文页");
            Exit();
            Navigation.PopAsync();
        }

        /// <summary>
        /// Hardware back takes the same cleanup path as OnBackTapped before the default handling.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            UmengAnalytics.PageEnd("文章图文页");
            Exit();
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// 退出释放资源
        /// </summary>
        void Exit()
        {
            // Setting isExit stops later PlayAudio calls from starting sound; clearing the WebView
            // source unloads the page and its video.
            isExit = true;
            wv.Source = "";
            if (Au != null)
            {
                Au.Stop();
            }
            GM.App_OnResume.Unsub(this);
            GM.App_OnSleep.Unsub(this);
        }

        protected override void OnDisappearing()
        {
            // Playing audio is paused so it can be resumed on return. Audio still loading is
            // stopped, and isExit is set so that finishing downloads do not start playback.
            base.OnDisappearing();
            //音频正在播放
            if (audioLay.IsVisible && Au != null && lab_audio.Text == "播放中")
            {
                Pause();
                lab_audio.Text = "暂停中";
                auimg.Source = "play.png";
            }
            else if( audioLay.IsVisible && Au != null && lab_audio.Text == "加载中")
            {
                isExit = true;
                Au.Stop();
            }
            // The page's video is paused through script whenever the page disappears.
            wv.Eval("player.pauseVideo()");
        }

        /// <summary>
        /// 处理webview打开事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void wv_Navigating(object sender, WebNavigatingEventArgs e)
        {
            // Every URL containing "xaml:" is cancelled and handled here instead of being loaded
            // by the WebView.
            string local = "xaml:";
            string url = e.Url;
            if (url.Contains(local))
            {
                e.Cancel = true;
                if (url.Contains("xaml:viewimage"))
                {
                    // The number after the prefix is the image index, e.g. "xaml:viewimage3" gives
                    // 3, which becomes the viewer's starting position over a copy of every
                    // collected URL.
                    int index = Convert.ToInt32(url.Substring("xaml:viewimage".Length));
                    ViewBigImage v = new ViewBigImage();
                    v.position = index;
                    v.ShowDel = false;
                    for (int i = 0; i < ListImgUrl.Count; i++)
                    {
                        v.urls.Add(ListImgUrl[i]);
                    }
                    // The preview is pushed modally only when PageUtility.OpenPageVerification
                    // approves it.
                    if (PageUtility.OpenPageVerification("ellavio.Pages.Dynamic.PreViewImage"))
                    {
                        NavigationPage n = new NavigationPage(new PreViewImage { BindingContext = v });
                        Navigation.PushModalAsync(n, false);
                    }
                }
                else
                {
                    //如果播放语音时阻止打开文章
                    if (lab_audio.Text != "加载中")
                    {
                        // The URL is decoded before the text after "xaml:" is parsed as JSON, so
                        // percent-escaped braces and commas become literal characters.
                        url = WebUtility.UrlDecode(url);
                        JObject json = JObject.Parse(url.Substring(local.Length));
                        NewsListItem item = new NewsListItem();
                        item.id = json["aid"].Value<int>();
                        // Reloads this same page instance with the linked article and its
                        // category; AudioInit then stops any playback and resets the chunk
                        // counter.
                        PageInit(item, json["tid"].Value<int>());
                        AudioInit();
                    }
                }
            }
        }

        /// <summary>
        /// 语音播音
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void OnPlayAudio(object sender, EventArgs args)
        {   
            // The label text is the audio state: 听新闻 is idle, 加载中 is loading, and 播放中 and 暂停中
            // toggle between playing and paused. Starting detaches the tap handler so taps during
            // loading do nothing; PlayAudio or ResetAudio attaches it again.
            if (lab_audio.Text == "听新闻")
            {
                lab_audio.Text = "加载中";
                auimg.Source = "loading.png";
                tap_audio.Tapped -= OnPlayAudio;
                if (Au == null)
                {
                    // The player is created and its Completion handler subscribed only while Au is
                    // null, so the handler is attached once.
                    Au = DependencyService.Get<IAudio>();
                    Au.Completion += Au_Completion;
                }
                // Restarts from the first chunk, since PlayContent increments before reading.
                Chapter = -1;
                PlayContent();
            }
            else if(lab_audio.Text == "播放中")
            {
                Pause();
                lab_audio.Text = "暂停中";
                auimg.Source = "play.png";
            }
            else if(lab_audio.Text == "暂停中")
            {
                Resume();
                lab_audio.Text = "播放中";
                auimg.Source = "pause.png";
            }
            
            
        }

        /// <summary>
        /// 获取百度语音鉴权
        /// </summary>
        /// <returns></returns>
        public async Task GetBaiduToken()
        {
            // Expects JSON with status and data.access_token; on an empty reply or another status,
            // Tok keeps its previous value.
            string result = await ApiClient.PostAsync("baidu", "GetOauth");
            if (!string.IsNullOrEmpty(result))
            {
                JObject jb = JObject.Parse(result);
                if (jb != null)
                {
                    if (jb["status"].Value<int>() == 1)
                    {
                        Tok = jb["data"]["access_token"].Value<string>();
                    }
                }
            }
        }

        /// <summary>
        /// 播放语音的状态初始化
        /// </summary>
        void AudioInit()
        {
            // Returns the audio bar to idle: stops the player, shows the idle label and icon, and
            // resets the chunk counter.
            if (Au != null)
            {
                Au.Stop();
            }
            lab_audio.Text = "听新闻";
            auimg.Source = "play.png";
            Chapter = -1;
        }

        /// <summary>
        /// 加载失败时恢复播放按钮状态
        /// </summary>
        private void ResetAudio()
        {
            // The handler is reattached only in the loading state, because that is the state in
            // which OnPlayAudio removed it; this avoids subscribing it twice.
            if (lab_audio.Text == "加载中")
            {
                tap_audio.Tapped += OnPlayAudio;
            }
            AudioInit();
        }

        /// <summary>
        /// 开始播放语音
        /// </summary>
        async void PlayContent()
        {
            // Called to start playback and again from Au_Completion for each next chunk. Playback
            // ends and the bar returns to idle when the token, text or article is missing or the
            // counter passes the last slot.
            Chapter++;
            if (string.IsNullOrEmpty(Tok) || ContentText == null || Chapter >= ContentText.Length || article == null)
            {
                ResetAudio();
                return;
            }
            if (!string.IsNullOrEmpty(Tok) && ContentText != null && Chapter < ContentText.Length && article!=null)
            {
                // A null slot lies past the last real chunk, so reaching it ends playback.
                if (string.IsNullOrEmpty(ContentText[Chapter]))
                {
                    AudioInit();
                    return;
                }
                string osPath = DSHelper.FileHelper.GetAudioDirectory();   //获取平台的储存文件路径    
                // One file per article and chunk in the platform audio folder, e.g. article 42
                // chunk 0 gives "<dir>bdad_42_0.mp3"; an existing file is played without
                // downloading.
                string fileTemplat = "{0}bdad_{1}_{2}.mp3";
                string filePath = string.Format(fileTemplat, osPath, article.id, Chapter);
                //文件存在直接进行播放
                if (System.IO.File.Exists(filePath))
                {
                    PlayAudio(filePath);
                }
                else
                {
                    string Msg = string.Empty;
                    // On a cache miss, every remaining chunk from the current one onward is
                    // downloaded in order before anything plays, stopping at the first null slot
                    // or the first failure.
                    for (int j = Chapter; j < ContentText.Length; j++)
                    {
                        string ge = ContentText[j];
                        if (string.IsNullOrEmpty(ge))
                        {
                            break;
                        }
                        string msg = await DownAudio(string.Format(fileTemplat, osPath, article.id, j), ge);
                        if (!string.IsNullOrEmpty(msg))
                        {
                            Msg = msg;
                            break;
                        }
                    }
                    // With no error the current chunk is played. After an error it still plays if
                    // that chunk's file was already written; otherwise it shows a toast and
                    // returns to idle.
                    if (string.IsNullOrEmpty(Msg))//只要下载成功就进行一次播放，否则提示网络不稳
                    {
                        PlayAudio(filePath);
                    }
                    else
                    {
                        if (System.IO.File.Exists(filePath))
                        {
                            PlayAudio(filePath);
                        }
                        else
                        {
                            Toast.Show("当前网络不稳定，请稍后再试！");
                            ResetAudio();
                        }
                    }  
                }
            }
        }

        /// <summary>
        /// 播放语音
        /// </summary>
        /// <param name="filePath"></param>
        void PlayAudio(string filePath)
        {
            // The first chunk moves the bar from loading to playing and reattaches the tap
            // handler.
            if (lab_audio.Text == "加载中")
            {
                auimg.Source = "pause.png";
                lab_audio.Text = "播放中";
                tap_audio.Tapped += OnPlayAudio;
            }
            // With the app asleep the bar is set back to idle instead of playing; after Exit
            // nothing happens.
            if (!isExit && _IsToPlay)//此时应该用户应该不会使用，因为按钮被禁用了
            {
                Au.Play(filePath);
            }else if(!isExit && !_IsToPlay)
            {
                auimg.Source = "play.png";
                lab_audio.Text = "听新闻";
            }
        }

        /// <summary>
        /// 下载一段文章内容的语音并保存到文件
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="tex"></param>
        /// <returns></returns>
        async Task<string> DownAudio(string filePath,string tex)
        {
            // Returns an empty string on success and a message on failure. Fixed form fields lan,
            // ctp, vol and spd are sent with the chunk text, the device id as cuid, and the token.
            string message = string.Empty;
            HttpClient http = new HttpClient(new NativeMessageHandler());
            // Each chunk request is allowed one minute before it throws and is reported as a
            // failure.
            http.Timeout = new TimeSpan(0, 1, 0);
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("lan", "zh");
            dic.Add("ctp", "1");
            dic.Add("vol", "7");
            dic.Add("spd", "6");
            dic.Add("tex", tex);
            dic.Add("cuid", DeviceUtility.GetDeviceId());
            dic.Add("tok", Tok);
            FormUrlEncodedContent content = new FormUrlEncodedContent(dic);
            try
            {
                HttpResponseMessage result = await http.PostAsync("http://tsn.baidu.com/text2audio", content);
                if (result.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    // FileMode.Create overwrites any earlier file at the same path with the
                    // response body.
                    using (Stream stream = await result.Content.ReadAsStreamAsync())
                    using (var fileStream = new FileStream(filePath, System.IO.FileMode.Create, FileAccess.Write))
                    {
                        stream.CopyTo(fileStream);
                    }
                }
                else
                {
                    // Any status other than 200 leaves no file and returns this message, which
                    // makes PlayContent stop downloading.
                    message = "返回信息失败！";
                }
            }
            catch
            {
                message = "请求发生异常！";
            }          
            return message;
        }

        /// <summary>
        /// 回调，开始播放下一段内容
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Au_Completion(object sender, EventArgs e)
        {
            // Stops the finished chunk, then PlayContent moves on to the next one.
            if (Au != null)
            {
                Au.Stop();
            }
            PlayContent();
        }

        /// <summary>
        /// Au must already exist; callers reach this only after checking Au or after playback has
        /// started.
        /// </summary>
        void Pause()
        {
            Au.Pause();
        }

        void Resume()
        {
            Au.Resume();
        }

        /// <summary>
        /// 更多: 分享
        /// </summary>
        void OnMoreClicked()
        {
            onShareTapped(this, EventArgs.Empty);
        }

        /// <summary>
        /// 分享文章
        /// </summary>
        void onShareTapped(object sender, EventArgs args)
        {
            if (NetworkUtility.InternetConnectionStatus() == NetworkStatus.NotReachable)
            {
                UserDialogs.Instance.Toast("请先打开您的网络");
                return;
            }
            // PageUtility.DelayOperate rejects a second share within 1000 ms under the
            // IsClickShare key. The share count is reported without awaiting the call.
            if (!PageUtility.DelayOperate(IsClickShare, 1000) || article == null) return;//1秒内做了一次操作，则放弃后面的操作
            DSHelper.Share.ShareWeb(article.title, article.scontent, article.share, "http://news.example/static/images/logo1.png");
            ac.UpShareArticleCount(article.id);
        }

        /// <summary>
        /// 判断用户的登陆情况
        /// </summary>
        /// <returns></returns>
        bool CheckUser()
        {
            // True means the caller must stop: with no mobile number it opens Login, and with an
            // empty circleuser it opens PerfectInfo. False only when both are present.
            if (string.IsNullOrEmpty(ChatCache.user.mobile))
            {
                if (PageUtility.OpenPageVerification("ellavio.Pages.RegLogin.Login"))
                {
                    Navigation.PushAsync(new Login());
                }
                return true;
            }
            else if (ChatCache.user.circleuser == null || ChatCache.user.circleuser.Length == 0)
            {
                if (PageUtility.OpenPageVerification("ellavio.Pages.RegLogin.PerfectInfo"))
                {
                    Navigation.PushAsync(new PerfectInfo { BindingContext = "" }); ;
                }
                return true;
            }
            return false;
        }

        //处理进入和退出Push动画
        public void OnAnimationStarted(bool isPopAnimation)
        {

        }
        /// <summary>
        /// The push animation needs no extra work at its start or end here.
        /// </summary>
        public void OnAnimationFinished(bool isPopAnimation)
        {

        }
    }
}

/*
 * Plays a list of audio news items one at a time and handles the like, collect and share actions
 * around them. Setting the BindingContext to a ViocePlayList starts everything: the handler picks
 * the starting index and calls LoadData. LoadData takes the article from the local cache, or else
 * fetches it, then calls AudioInit, DownLoadVoice, ShowLikeCount and PlayCountUpdate. A one-second
 * timer moves the progress bar from the shared Tick, IsPlay and VioceTotalTime fields. Exit must
 * run when the page is left, to stop the audio, end the timer and drop the popup-list
 * subscription.
 */
using Acr.UserDialogs;
using AsNum.XFControls;
using CarouselView.FormsPlugin.Abstractions;
using FormsControls.Base;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.DS;
using DSHelper = ellavio.DS.DSHelper;
using ellavio.Logic.Api;
using ellavio.Logic.Converter;
using ellavio.Logic.news;
using ellavio.Logic.Utility;
using ellavio.Model.Chat;
using ellavio.Model.local;
using ellavio.Model.Massage;
using static ellavio.Model.Massage.GM;
using ellavio.Model.News;
using ellavio.Model.Server;
using ellavio.Model.View;
using ellavio.Pages.Chat;
using ellavio.Pages.RegLogin;

namespace ellavio.Pages.News.NewsPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VoiceDetailPage : ContentPage,IAnimationPage
    {
        /// <summary>
        /// Set only while audio is actually sounding; timerCall advances Tick only when it is true.
        /// </summary>
        private bool IsPlay = false;
        /// <summary>
        /// Index into vlist.list of the item being shown; the prev/next buttons and the popup list
        /// move it.
        /// </summary>
        private int CurrentPlayindex;
        private NewsListItem CurrentNewsListItem;

        /// <summary>
        /// Local path of the downloaded audio file, kept so OnPlayClicked can restart playback
        /// after it has finished.
        /// </summary>
        private string CurrentPlayName;
        private ViocePlayList vlist;
        private ArticleClient ac = new ArticleClient();
        /// <summary>
        /// Elapsed seconds counted by the timer rather than read from the player; changing item and
        /// reaching the end reset it to 0, while pausing keeps it.
        /// </summary>
        private int Tick = 0;
        /// <summary>
        /// Throttle key passed to PageUtility.DelayOperate so repeated share taps within one second
        /// are ignored.
        /// </summary>
        private const string IsClickShare = "IsClickShare";
        public const string pageName = "ellavio.Pages.News.NewsPage.VoiceDetailPage";
        private Article article;
        /// <summary>
        /// Returned by timerCall; once Exit sets it false, the device timer stops repeating.
        /// </summary>
        private bool Closeflag = true;
        /// <summary>
        /// Tells OnPlayClicked whether to replay the file from the start (true) or resume from the
        /// pause point (false).
        /// </summary>
        private bool IsCompletion = false;
        /// <summary>
        /// Screen width in device-independent units, used as the full length of the progress bar.
        /// </summary>
        private double SceenWith=0;
        /// <summary>
        /// Total length in whole seconds; it starts at 1 so the timer's divisor is nonzero before
        /// the first duration is read.
        /// </summary>
        private double VioceTotalTime = 1;
        /// <summary>
        /// True only after a download succeeded and Play ran without throwing; OnPlayClicked
        /// refuses to start playback while it is false.
        /// </summary>
        private bool CacheFlag = false;//true:缓存成功，false 缓存失败
		
		private List<NewsListItem> ListFive = new List<NewsListItem>();

		/// <summary>
		/// Platform audio player resolved through DependencyService; AudioInit and Exit check it
		/// for null before using it.
		/// </summary>
		private INewsAudio NewsAu = DependencyService.Get<INewsAudio>();
		public IPageAnimation PageAnimation { get; }
		/// <summary>
		/// Builds the page with a short push-from-bottom animation, starts the one-second progress
		/// timer and begins loading the hot-article list. No audio loads here: that waits until a
		/// caller sets the BindingContext after construction, as the hot-list handler below does.
		/// </summary>
		public VoiceDetailPage()
        {
			PushPageAnimation animation = new PushPageAnimation();
			animation.Duration = AnimationDuration.Short;
			animation.Subtype = AnimationSubtype.FromBottom;
			PageAnimation = animation;

			InitializeComponent();
			NavigationPage.SetHasNavigationBar(this, false);
            this.BindingContextChanged += VoiceDetailPage_BindingContextChanged;
            // The popup list sends the chosen index under this message name; Exit removes the
            // subscription.
            MessagingCenter.Subscribe<VoicePlayListPoppuPage, int>(this, "ChangeViocePlay", ChangeViocePlayed);
            // Runs timerCall every second on the UI thread until it returns false.
            Device.StartTimer(TimeSpan.FromMilliseconds(1000), timerCall);

            DSHelper.UmengAnalytics.PageStart("语音播报详情页");//使用umeng自带的页面埋点功能（1/2）
            SceenWith = ScreenUtility.GetDPS();

            // Not awaited, so the hot list fills in whenever the request completes.
            GetHotArticle();
        }
        /// <summary>
        /// 点击列表项播放条目
        /// </summary>
        /// <param name="index"></param>
        private void AudioInit(int index)
        {
            // Resets playback state for a switch of item: it clears IsPlay and Tick and stops the
            // current audio before anything else, even when the list turns out to be empty.
            if (IsPlay == true)
            {
                this.IsPlay = false;
                this.Tick = 0;
            }
            if (NewsAu != null)
            {
                NewsAu.Stop();
            }           
            // With no list there is nothing to show, so the labels keep their previous values.
            if (vlist == null || vlist.list == null || vlist.list.Count == 0)
            {
                return;
            }
            // Also sets CurrentNewsListItem, which OnPreClicked and OnNextClicked pass straight to
            // LoadData after calling this.
            CurrentPlayindex = index;           
            this.CurrentNewsListItem = vlist.list[CurrentPlayindex];
            Title.Text = CurrentNewsListItem.title;//init.          
            // The play count is followed by the item's time, formatted by TimeConverter from Unix
            // seconds.
            PlayCountAndTime.Text = this.CurrentNewsListItem.randomread + "次播放    " + TimeConverter(this.CurrentNewsListItem.retime);
            // The first index dims the previous arrow, the last index dims the next arrow, and any
            // index in between enables both.
            if (CurrentPlayindex == 0)
            {
                PreImg.Source = "vicoe_pre_no.png";
                NextImg.Source = "vicoe_next.png";
            }
            else if (CurrentPlayindex == vlist.list.Count - 1)
            {
                NextImg.Source = "vicoe_next_no.png";
                PreImg.Source = "vicoe_pre.png";
            }
            else
            {
                PreImg.Source = "vicoe_pre.png";
                NextImg.Source = "vicoe_next.png";
            }
        }
        /// <summary>
        /// AudioInit stores the chosen index in CurrentPlayindex first, so LoadData receives the
        /// item the user picked in the popup.
        /// </summary>
        private void ChangeViocePlayed(VoicePlayListPoppuPage arg1, int index)
        {
            AudioInit(index);
            LoadData(vlist.list[CurrentPlayindex]);
        }
        private void VoiceDetailPage_BindingContextChanged(object sender, EventArgs e)
        {
            // Any BindingContext that is not a ViocePlayList gives null here, and the page then
            // loads nothing.
            this.vlist = this.BindingContext as ViocePlayList;
            if (vlist == null || vlist.list == null || vlist.list.Count == 0)
            {
                return;
            }
            // The list's position field chooses the starting item, e.g. 2 starts with the third
            // entry.
            CurrentPlayindex = this.vlist.position;
            LoadData(this.vlist.list[CurrentPlayindex]);
        }
        private async Task LoadData(NewsListItem item)
        {
            // A cached article counts only if it has a title; otherwise ArticleLoaded fetches it
            // from the server.
            NewsDataCache cacheobj = new NewsDataCache();
            article = cacheobj.GetNewsDetailCache(item);
            if (article != null && article.title != null)
            {
                // The title is copied back into the shared list, so the popup list and AudioInit's
                // title label show the article's title.
                vlist.list[CurrentPlayindex].title = article.title;
                AudioInit(CurrentPlayindex);
                DownLoadVoice(article);
                this.ShowLikeCount(article);
                PlayCountUpdate(article);
                // The collect icon is changed only when the user has both a mobile number and a
                // circle user; otherwise it is left as it was.
                if (ChatCache.user.mobile != null && ChatCache.user.circleuser != null)
                {
                    if (article.collectid > 0)
                    {
                        this.Collectionimg.Source = "collection_check.png";
                    }
                    else
                    {
                        this.Collectionimg.Source = "collection.png";
                    }
                }
            }
            else
            {
                ArticleLoaded(item);
            }
        }
        private async void ArticleLoaded(NewsListItem item)
        {
            // Server path used when the cache has no usable article; after a successful fetch it
            // runs the same steps as the cached path.
            ArticleLoad da_article = await this.ac.GetArticleByID(item.id);
            if (da_article.status == 1)
            {
                article = da_article.data;
                // A success status with no data ends the load silently, leaving the previous
                // article in place.
                if (article == null)
                {
                    return;
                }
                vlist.list[CurrentPlayindex].title = article.title;
                AudioInit(CurrentPlayindex);
                DownLoadVoice(article);
                this.ShowLikeCount(article);
                PlayCountUpdate(article);
                if (ChatCache.user.mobile != null && ChatCache.user.circleuser != null)
                {
                    if (article.collectid > 0)
                    {
                        this.Collectionimg.Source = "collection_check.png";
                    }
                    else
                    {
                        this.Collectionimg.Source = "collection.png";
                    }
                }
            }
            else
            {
                // On failure the play button stays in the play state, and tapping it shows the
                // load-failure toast because CacheFlag is false.
                CacheFlag = false;
                PlayImg.Source = "vicoe_play.png";
            }
        }
        /// <summary>
        /// 下载voice
        /// </summary>
        /// <param name="article"></param>
        private async Task DownLoadVoice(Article article)
        {
            // The audio URL is article.content, and the file name is the text after its last
            // slash, e.g. ".../voice/a1.mp3" gives "a1.mp3", stored under AudioUtility.path.
            string path = article.content;
            string filename = path.Substring(path.LastIndexOf("/") + 1);
            string tarPath = AudioUtility.path + "/" + filename;            
            // A loading indicator blocks the page while the file downloads and is hidden whether
            // or not the download succeeded.
            UserDialogs.Instance.ShowLoading("正在加载...");
            FileModel filemodel = await FileDownLoadUtility.FileDownLoadAsync(path, tarPath);
            UserDialogs.Instance.HideLoading();
            if (filemodel.state)
            {
                try
                {
                    CurrentPlayName = filemodel.filePath;                   
                    NewsAu.Play(CurrentPlayName);
                    // GetDuration is in milliseconds and the integer division drops the remainder,
                    // e.g. 95500 gives 95 seconds.
                    int duration = NewsAu.GetDuration();
                    Totaltime.Text = TimeUtility.GetAudioTime(duration / 1000);
                    this.VioceTotalTime = duration / 1000;
                    // img is a comma-separated list; the second entry is preferred as the
                    // background, e.g. "a.jpg,b.jpg" shows b.jpg, and a single entry is used as
                    // is.
                    if (article.img != null && article.img.Split(',').Length >= 2)
                    {
                        BgImage.Source = article.img.Split(',')[1];
                    }
                    else if (article.img != null)
                    {
                        BgImage.Source = article.img.Split(',')[0];
                    }
                    this.IsPlay = true;
                    this.IsCompletion = false;
                    PlayImg.Source = "vicoe_pause.png";
                    CacheFlag = true;
                    // Removing the handler before adding it keeps exactly one Completion
                    // subscription across repeated loads.
                    NewsAu.Completion -= DSHelper_NewsAu_Completion;
                    NewsAu.Completion += DSHelper_NewsAu_Completion;
                    NewsAu.Error += NewsAu_Error;
                }
                catch (Exception)
                {
                    // Any exception while starting playback marks the file unusable so the play
                    // button will refuse it.
                    PlayImg.Source = "vicoe_play.png";
                    CacheFlag = false;
                }
            }
            else
            {
                UserDialogs.Instance.Toast(filemodel.mess);
                PlayImg.Source = "vicoe_play.png";
                CacheFlag = false;
                BgImage.Source = "vicoebg.png";
            }
        }
        private void NewsAu_Error(object sender, System.EventArgs e)
        {
        }
        private bool timerCall()
        {
            // Progress comes from Tick, not from the player's position. Example: width 360, total
            // 120 s, tick 30 gives a bar 90 wide and the dot at x = 85. The dot stops moving once
            // it is within 10 units of the right edge, e.g. x = 355.
            if (this.IsPlay)
            {
                this.Tick++;
                Currenttime.Text = TimeUtility.GetAudioTime(this.Tick);
                AbsoluteLayout.SetLayoutBounds(Progress, new Rectangle(0, 375, this.Tick * (this.SceenWith / this.VioceTotalTime), 2));
                double x = this.Tick * (this.SceenWith / this.VioceTotalTime) - 5;
                if (this.SceenWith - x > 10)
                {
                    AbsoluteLayout.SetLayoutBounds(ProgressDian, new Rectangle(x, 366, 20, 20));
                }
            }
            return this.Closeflag;
        }
        private void VoiceDetailPage_Error(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Marks playback finished so the next play tap replays CurrentPlayName from the start, and
        /// shows the total time as the current time.
        /// </summary>
        private void DSHelper_NewsAu_Completion(object sender, EventArgs e)
        {
            this.IsPlay = false;
            this.Tick = 0;
            PlayImg.Source = "vicoe_play.png";
            this.IsCompletion = true;
            Currenttime.Text = Totaltime.Text;
            NewsAu.Stop();
        }
        /// <summary>
        /// 音频滑块
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Slider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
        }
        /// <summary>
        /// Three cases: a tap while playing pauses; a tap after completion replays the saved file
        /// and rereads its duration; otherwise it resumes from the pause point.
        /// </summary>
        private void OnPlayClicked(object sender, EventArgs e)
        {
            if (IsPlay)
            {
                NewsAu.Pause();
                this.IsPlay = false;
                PlayImg.Source = "vicoe_play.png";
            }
            else
            {
                // A failed download or a failed start leaves nothing to play, so the user is told
                // to pick another item.
                if (!CacheFlag)
                {
                    UserDialogs.Instance.Toast("该文件加载失败，请播放其它播报!");
                    return;
                }
                if (this.IsCompletion)
                {
                    try
                    {
                        NewsAu.Play(CurrentPlayName);
                        int duration = NewsAu.GetDuration();
                        Totaltime.Text = TimeUtility.GetAudioTime(duration / 1000);
                        this.VioceTotalTime = duration / 1000;
                        this.IsPlay = true;
                        this.IsCompletion = false;
                        PlayImg.Source = "vicoe_pause.png";
                    }
                    catch (Exception)
                    {
                    }

                }
                else
                {

                    NewsAu.Resume();
                    this.IsPlay = true;
                    PlayImg.Source = "vicoe_pause.png";
                }
            }
        }
        private void OnPreClicked(object sender, EventArgs e)
        {
            // Only moves when a previous item exists; AudioInit updates CurrentNewsListItem, so
            // LoadData receives the new item.
            if (CurrentPlayindex > 0)
            {
                CurrentPlayindex--;
                AudioInit(CurrentPlayindex);
                LoadData(CurrentNewsListItem);
                this.Tick = 0;
            }
        }
        private void OnNextClicked(object sender, EventArgs e)
        {
            // Same as the previous button but bounded by the last index of the list.
            if (CurrentPlayindex < vlist.list.Count-1)
            {
                CurrentPlayindex++;
                AudioInit(CurrentPlayindex);
                LoadData(CurrentNewsListItem);
                this.Tick = 0;
            }
        }
        /// <summary>
        /// 播放列表弹出框
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnShowPlayListTapped(object sender, EventArgs e)
        {
            // The verification guard stops a second copy of the popup from opening.
            if (PageUtility.OpenPageVerification("ellavio.Pages.News.NewsPage.VoicePlayListPoppuPage"))//防止重复打开该页面
            {
                var page = new VoicePlayListPoppuPage();
                // The popup gets the shared list with the current index written into position, so
                // it can mark the playing item.
                vlist.position = this.CurrentPlayindex;
                page.BindingContext = vlist;
                Navigation.PushPopupAsync(page, true);
            }
        }
        private async void onShareTapped(object sender, EventArgs args)
        {
            // Checks the network, then drops taps that come within one second of the last one, and
            // pauses playback before opening the share sheet.
            if (NetworkUtility.InternetConnectionStatus() == Model.Network.NetworkStatus.NotReachable)
            {
                UserDialogs.Instance.Toast("请先打开您的网络");
                return;
            }
            if (!PageUtility.DelayOperate(IsClickShare, 1000)) return;//1秒内做了一次操作，则放弃后面的操作
            NewsAu.Pause();
            this.IsPlay = false;
            PlayImg.Source = "vicoe_play.png";
            if (article == null)
            {
                return;
            }
            string img = article.img;
            DSHelper.Share.ShareWeb(article.title, article.scontent, article.share, "http://news.example/static/images/logo1.png");
            ArticleClient ac = new ArticleClient();
            // Reports the share to the server without waiting for or checking the result.
            ac.UpShareArticleCount(article.id);
        }
        /// <summary>
        /// 收藏
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnPertainTapped(object sender, EventArgs args)
        {
            // CheckUser returns true when login or profile data is missing; it navigates to the
            // right page itself, so the action just stops here.
            if (NetworkUtility.InternetConnectionStatus() == Model.Network.NetworkStatus.NotReachable)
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
            // A collectid of 0 means the article is not collected, so the tap adds it; any other
            // value is the id of the existing collection entry to delete.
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
        /// Sends the article as a collection entry of type "3", with the first image of the
        /// comma-separated list when there is one. On success the returned id goes into collectid
        /// and the cache, so later loads show the collected icon, and RefreshCollent notifies other
        /// listeners.
        /// </summary>
        private async void AddCollect()
        {
            Dictionary<string, string> para = new Dictionary<string, string>();
            para.Add("type", "3");
            para.Add("linkid", article.id + "");
            para.Add("name", article.title);
            if (article.img != null)
            {
                string img = article.img.Split(',')[0];
                para.Add("img", img);
            }
            para.Add("content", article.content);
            CollectClient cc = new CollectClient();
            AddCollect ac = await cc.AddCollect(para);
            if (ac.status == 1)
            {
                UserDialogs.Instance.Toast("收藏成功");
                this.Collectionimg.Source = "collection_check.png";
                NewsDataCache nd = new NewsDataCache();
                article.collectid = ac.data;
                nd.SaveNewsDetailCache(article);
                RefreshCollent.Send("");
            }
            else
            {
                UserDialogs.Instance.Toast(ac.error);
            }
        }
        /// <summary>
        /// 删除收藏
        /// </summary>
        private async void DelCollect()
        {
            // Deletes by the stored collection id; on success collectid returns to 0 in both the
            // article and the cache.
            Dictionary<string, string> para = new Dictionary<string, string>();
            para.Add("id", article.collectid + "");
            CollectClient cc = new CollectClient();
            DelCollect dc = await cc.DelCollect(para);
            if (dc.status == 1)
            {
                UserDialogs.Instance.Toast("取消收藏成功");
                this.Collectionimg.Source = "collection.png";
                NewsDataCache nd = new NewsDataCache();
                article.collectid = 0;
                nd.SaveNewsDetailCache(article);
                RefreshCollent.Send("");
            }
            else
            {
                UserDialogs.Instance.Toast(dc.error);
            }
        }
        /// <summary>
        /// 点赞
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void onPraiseTapped(object sender, EventArgs args)
        {
            // Liked article ids are kept locally as one comma-separated string. Wrapping it and
            // the id in commas matches whole ids only: ",12,345," contains ",345," but not ",34,".
            // An unknown id likes the article; a known id unlikes it.
            if (NetworkUtility.InternetConnectionStatus() == Model.Network.NetworkStatus.NotReachable)
            {
                UserDialogs.Instance.Toast("请先打开您的网络");
                return;
            }
            if (article == null)
            {
                return;
            }
            NewsDataCache nd = new NewsDataCache();
            string up = nd.GetArticleFigureUp();
            if (up == null || (up != null && ("," + up + ",").IndexOf("," + article.id + ",") == -1))
            {
                Praised();
            }
            else
            {
                DelPraised();
            }
        }
        /// <summary>
        /// 删除赞
        /// </summary>
        private async void DelPraised()
        {
            // The server returns the new like count in data. The local liked-id list is updated
            // before parsing, so if parsing fails the icons and label stay as they were while the
            // list has already changed.
            ServerState ss = await this.ac.DelPraise(article.id);
            if (ss.status == 1)
            {
                NewsDataCache nd = new NewsDataCache();
                string aids = nd.GetArticleFigureUp();
                if (aids == null)
                {
                    aids = "";
                }
                nd.SaveDelArticleFigureUp(aids, article.id);
                try
                {
                    int count = Convert.ToInt32(ss.data);
                    LikeimgFull.IsVisible = false;
                    LikeimgEmpty.IsVisible = true;
                    LikeCountLabel.Text = count + "";
                    article.likecount = count;
                    nd.SaveNewsDetailCache(article);
                }
                catch
                {

                }
            }
            else
            {
                UserDialogs.Instance.Toast(ss.error);
            }
        }
        /// <summary>
        /// 点赞
        /// </summary>
        private async void Praised()
        {
            // Mirror of DelPraised: it adds the id to the local liked list, shows the filled icon
            // and stores the server's count in the article and the cache.
            ServerState ss = await this.ac.Praise(article.id);
            if (ss.status == 1)
            {
                NewsDataCache nd = new NewsDataCache();
                string aids = nd.GetArticleFigureUp();
                if (aids == null)
                {
                    aids = "";
                }
                nd.SaveAddArticleFigureUp(aids, article.id);
                try
                {
                    int count = Convert.ToInt32(ss.data);
                    LikeimgFull.IsVisible = true;
                    LikeimgEmpty.IsVisible = false;
                    LikeCountLabel.Text = count + "";
                    article.likecount = count;
                    nd.SaveNewsDetailCache(article);
                }
                catch
                {

                }
            }
            else
            {
                UserDialogs.Instance.Toast(ss.error);
            }
        }
        /// <summary>
        /// 喜欢数
        /// </summary>
        /// <param name="article"></param>
        private void ShowLikeCount(Article article)
        {
            // Chooses the filled or empty like icon with the same comma-wrapped lookup used by
            // onPraiseTapped, then shows the article's stored count.
            if (article == null)
            {
                return;
            }
            NewsDataCache nd = new NewsDataCache();
            string up = nd.GetArticleFigureUp();
            if (up == null || (up != null && ("," + up + ",").IndexOf("," + article.id + ",") == -1))
            {
                LikeimgFull.IsVisible = false;
                LikeimgEmpty.IsVisible = true;
            }
            else
            {
                LikeimgFull.IsVisible = true;
                LikeimgEmpty.IsVisible = false;
            }
            this.LikeCountLabel.Text = article.likecount.ToString();
        }
        /// <summary>
        /// 列表播放计数
        /// </summary>
        /// <param name="article"></param>
        private async Task PlayCountUpdate(Article article)
        {
            // Reports one play to the server; on success the returned count replaces readcount and
            // the label is rebuilt with the current item's time.
            ReadCount rc = await this.ac.UpReadArticleCount(article.id);
            if (rc.status == 1)
            {
                article.readcount = rc.data.randomread;
                PlayCountAndTime.Text = article.readcount + "次播放    " + TimeConverter(this.CurrentNewsListItem.retime);
            }
            // The article is written to the cache whether or not the count update succeeded.
            NewsDataCache cacheobj = new NewsDataCache();
            cacheobj.SaveNewsDetailCache(article);
        }
        /// <summary>
        /// 返回
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnBackTapped(object sender, EventArgs e)
        {
            // Exit must run before the page is popped so audio, timer and subscription do not
            // outlive the page.
            Exit();
            Navigation.PopAsync(true);
        }
        protected override bool OnBackButtonPressed()
        {
            // The hardware back button path runs the same cleanup before the default back
            // handling.
            Exit();
            return base.OnBackButtonPressed();
        }
        private void Exit()
        {
            if (NewsAu != null)
            {
                // Stops the audio and removes the completion handler, so a late Completion event
                // cannot touch this page.
                NewsAu.Stop();
                NewsAu.Completion -= DSHelper_NewsAu_Completion;
            }
            // Clearing this makes the next timerCall return false, which ends the one-second
            // timer.
            this.Closeflag = false;
            MessagingCenter.Unsubscribe<VoicePlayListPoppuPage, int>(this, "ChangeViocePlay");
            DSHelper.UmengAnalytics.PageEnd("语音播报详情页");//使用umeng自带的页面埋点功能（2/2）
        }
        private string TimeConverter(int value)
        {
            // Converts Unix seconds to local time, e.g. 86400 is 1970-01-02 00:00 UTC and then
            // shifts by the device's zone before being formatted as month-day hour:minute.
            DateTime StartTime = new DateTime(1970, 1, 1);
            DateTime targetTime = TimeZone.CurrentTimeZone.ToLocalTime(StartTime.AddSeconds(Convert.ToDouble(value)));
            return targetTime.ToString("MM-dd HH:mm");
        }
        /// <summary>
        /// 加载精选新闻
        /// </summary>
        /// <returns></returns>
        private async Task GetHotArticle()
        {
            // The hot list is shown only when the request succeeds with at least five items;
            // otherwise its whole layout is hidden.
            NewsLoad nl = await new ArticleClient().GetFiveArticle(0);
            if (nl.status == 1 && nl.data != null && nl.data.Count >= 5)
            {
                ListFive = nl.data;
                HotNewslistView.ItemsSource = ListFive;
                HotFiveLayout.IsVisible = true;
                // The tap handler is attached only when the list is shown.
                HotNewslistView.ItemTapped += HotNewslistView_ItemTapped;
            }
            else
            {
                HotFiveLayout.IsVisible = false;
            }
        }
        /// <summary>
        /// 精选列表跳转
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HotNewslistView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Any hot-list tap pauses the current audio before it navigates.
            NewsAu.Pause();
            this.IsPlay = false;
            PlayImg.Source = "vicoe_play.png";
            NewsListItem item = (NewsListItem)HotNewslistView.SelectedItem;
            // Clearing the selection lets the same row be tapped again later.
            HotNewslistView.SelectedItem = null;
            // isimg chooses the target page: 2 opens the image-news page, 3 opens a new voice page
            // with a one-item list at position 0, and any other value opens the default article
            // page with tid 0.
            if (item.isimg == 2)//3图新闻
            {
                NewsImgs page = new NewsImgs();
                NewsBindContentModel model = new NewsBindContentModel();
                model.item = item;
                page.BindingContext = model;
                this.Navigation.PushAsync(page);
            }
            else if (item.isimg == 3)//语音播报
            {
                List<NewsListItem> list = new List<NewsListItem>();
                list.Add(item);
                VoiceDetailPage voicepage = new VoiceDetailPage();
                ViocePlayList vp = new ViocePlayList();
                vp.position = 0;
                vp.list = list;
                voicepage.BindingContext = vp;
                // Setting BindingContext before pushing is what starts loading in the new page,
                // through its BindingContextChanged handler.
                this.FindPage().Navigation.PushAsync(voicepage);
            }
            else
            {
                DefaultPage page = new DefaultPage();
                NewsBindContentModel model = new NewsBindContentModel();
                model.item = item;
                model.tid = 0;//0代表精选新闻
                page.BindingContext = model;
                this.Navigation.PushAsync(page);
            }
        }
        private bool CheckUser()
        {
            // Returns true when the action must stop: no mobile number sends the user to login,
            // and a missing circle user sends them to the profile page. Each page is pushed only
            // if the verification guard allows it, and false means the user may proceed.
            if (string.IsNullOrEmpty(ChatCache.user.mobile))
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
		/// 当页面动画开始时发送
		/// </summary>
		/// <param name="isPopAnimation">Is pop animation.</param>
		public void OnAnimationStarted(bool isPopAnimation)
		{
		}
		/// <summary>
		/// 当页面动画结束时发送
		/// </summary>
		/// <param name="isPopAnimation">Is pop animation.</param>
		public void OnAnimationFinished(bool isPopAnimation)
		{
		}
	}
}

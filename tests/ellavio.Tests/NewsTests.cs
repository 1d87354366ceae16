/*
 * Drives the news section of the app end to end against the fixture's fake server. It covers the
 * channel tabs, the home, ordinary, video, voice and fast-news channels, article and photo-set
 * pages, the voice player, read-aloud, likes, search, channel editing, font size, collecting and
 * sharing. Each test builds views through DeviceLoop, waits with Until for the screen to reach a
 * state, and then checks both the controls and the server store, which it reads or changes under
 * Fx.Server.Store.Sync. Tests that change server data put it back in a finally block so later
 * tests see the same seed data. The constructor resets local files and popups so that each test
 * starts from the same device state.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CarouselView.FormsPlugin.Abstractions;
using ellavio.DS.DSHelper;
using ellavio.Logic.Api;
using ellavio.Logic.news;
using ellavio.Model.View;
using ellavio.Pages;
using ellavio.Pages.News;
using ellavio.Pages.News.NewsPage;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace ellavio.Tests
{
    /// <summary>
    /// Each test gets its own instance, so the constructor below runs before every test.
    /// </summary>
    public class NewsTests : AppTest
    {
        /// <summary>
        /// The cache and audio folders are emptied so that lists, articles and sound files saved by
        /// an earlier test cannot be shown instead of what the server returns now.
        /// </summary>
        public NewsTests(AppFixture fx) : base(fx)
        {
            // Directory.GetFiles lists only the top-level files, so any subfolders and their
            // contents are kept.
            foreach (var dir in new[] { FileHelper.GetCacheDirectory(), FileHelper.GetAudioDirectory() })
                foreach (var f in Directory.GetFiles(dir)) File.Delete(f);
            // Written after the wipe above, because that wipe deletes this file too. Only the
            // first-run test removes it to make the first-run popup appear.
            File.WriteAllText(FirstRun, "first overed.");
            // Closes any popup a previous test left open, since several tests inspect
            // PopupNavigation.PopupStack.Last().
            DeviceLoop.Invoke(() => PopupNavigation.PopAllAsync());
        }

        /// <summary>
        /// Lies inside the cache folder, which is why the constructor must write it again after
        /// each wipe.
        /// </summary>
        static readonly string FirstRun = FileHelper.GetCacheDirectory() + "/first_ywgo_cache.txt";

        // NewsView as MainPage hosts it: the channel list from ArticleClient.GetAllClass, cached as AllClass.
        NewsView OpenNews()
        {
            // The view is created first and given its channel list afterwards, because setting
            // BindingContext is what builds the tabs.
            var news = DeviceLoop.Run(() => new NewsView());
            Open(() => new ContentPage { Content = news });
            // Fetches the channels from the server the same way the app does.
            var classes = DeviceLoop.Invoke(() => new ArticleClient().GetAllClass());
            // Saved under the "AllClass" key because app code that reads the channel list looks
            // for it there.
            new NewsDataCache().SaveAllClass(classes.data, "AllClass");
            DeviceLoop.Run(() => news.BindingContext = classes.data);
            // Waiting for one tab per channel makes sure the tab row is complete before any test
            // taps it.
            Assert.True(Until(() => Tabs(news).Count == classes.data.Count));
            return news;
        }

        /// <summary>
        /// The carousel's Content is the view of whichever channel is currently selected.
        /// </summary>
        static CarouselViewControl Carousel(NewsView news) => Find<CarouselViewControl>(news, "newsListCarousel");

        /// <summary>
        /// Tab titles are returned in on-screen order, so tests can compare the whole sequence, for
        /// example after reordering.
        /// </summary>
        static List<string> Tabs(NewsView news) =>
            Find<StackLayout>(news, "newsTitleLayout").Children.Cast<Label>().Select(l => l.Text).ToList();

        /// <summary>
        /// Returns null when the image has no file source, so callers can compare it without a type
        /// check.
        /// </summary>
        static string Source(Image image) => (image.Source as FileImageSource)?.File;

        // A news page opened the way the app opens it for a pushed item (only the id known).
        T OpenItem<T>(int id) where T : Page, new() =>
            Open(DeviceLoop.Run(() => new T { BindingContext = new NewsBindContentModel { item = new NewsListItem { id = id }, tid = 0 } }));

        /// <summary>
        /// Returns an empty string when the web view has no HTML source yet, so Contains checks
        /// inside Until fail quietly instead of throwing.
        /// </summary>
        static string Html(Page page) => (Find<WebView>(page, "wv").Source as HtmlWebViewSource)?.Html ?? "";

        /// <summary>
        /// Takes the first ListView found anywhere under the element and throws if there is none.
        /// </summary>
        static ListView List(Element view) => view.Descendants().OfType<ListView>().First();

        /// <summary>
        /// Taps the tab label, then waits until the carousel shows a view of type T before casting,
        /// so the cast cannot fail on a half-switched carousel.
        /// </summary>
        static T Channel<T>(NewsView news, string tab) where T : View
        {
            TapText(news, tab);
            Assert.True(Until(() => Carousel(news).Content is T));
            return (T)Carousel(news).Content;
        }

        // A moment for what the screen shows to settle, as a person waits before the next touch.
        static void Settle() => DeviceLoop.Pump(System.TimeSpan.FromMilliseconds(300));

        // The user scrolls to the list's end.
        static void ScrollToEnd(ListView list)
        {
            // Settling first lets the rows from the previous page appear before scrolling, so the
            // scroll reaches the real end of the list.
            Settle();
            DeviceLoop.Run(() => list.ScrollTo(list.Items.Last(), ScrollToPosition.End, false));
        }

        /// <summary>
        /// The footer must be a layout whose first child is a Label; any other shape throws an
        /// invalid-cast exception.
        /// </summary>
        static string Footer(ListView list) => ((Label)((Layout<View>)list.Footer).Children[0]).Text;
        /// <summary>
        /// Checks the same first footer child as Footer, but returns whether it is shown rather
        /// than its text.
        /// </summary>
        static bool FooterShown(ListView list) => ((Layout<View>)list.Footer).Children[0].IsVisible;

        [Fact]
        public void ChannelTabs_TapAndSwipe_ChangeTheChannel_FirstRunPopupOnce()
        {
            // With the marker gone, the app treats this start as the first one.
            File.Delete(FirstRun);
            var news = OpenNews();
            // The seed data has eight channels. Their titles in order are checked next.
            Assert.True(Until(() => Tabs(news).Count == 8));
            Assert.Equal(new[] { "首页", "快讯", "钢市", "不锈钢", "原声", "视频", "政策", "国际" }, Tabs(news));
            // The first-run popup must appear and be dismissed before the carousel content can be
            // checked.
            Assert.True(Until(() => PopupNavigation.PopupStack.LastOrDefault() is MainPopupPage));
            Click(PopupNavigation.PopupStack.Last(), "我知道了");
            Assert.IsType<HomeList>(Carousel(news).Content);

            // "钢市" is the third tab, index 2, so it is that label that must turn bold.
            Channel<StandardList>(news, "钢市");
            var tabs = Find<StackLayout>(news, "newsTitleLayout").Children.Cast<Label>().ToList();
            Assert.Equal(FontAttributes.Bold, tabs[2].FontAttributes);
            // Swiping the carousel by one moves from index 2 to index 3. The bold style follows
            // the swipe, and the fourth channel is also shown as a StandardList.
            Assert.True(DeviceLoop.Run(() => Carousel(news).Swipe(1)));
            Assert.Equal(FontAttributes.Bold, tabs[3].FontAttributes);
            Assert.Equal(FontAttributes.None, tabs[2].FontAttributes);
            Assert.IsType<StandardList>(Carousel(news).Content);

            // The popup was dismissed on the previous start, so opening the view again must not
            // show it.
            OpenNews();   // the next start: no first-run popup
            Settle();
            Assert.Empty(PopupNavigation.PopupStack);
        }

        [Fact]
        public void UpgradePrompt_WhenTheServersVersionIsNewer()
        {
            // The server's latest version is raised above the app's version so that the check
            // finds an upgrade. The finally block restores "2.1.0" so that other tests see no
            // prompt.
            lock (Fx.Server.Store.Sync) Fx.Server.Store.Data.AppInfo.Lastversion = "2.2.0";
            try
            {
                OpenNews();
                Assert.True(Until(() => PopupNavigation.PopupStack.LastOrDefault() is Pages.Upgrade.UpgradePrompt));
                var prompt = PopupNavigation.PopupStack.Last();
                Assert.Equal("1. 资讯频道支持自定义排序\n2. 修复已知问题", Find<Label>(prompt, "lb_content").Text);
                Assert.True(Find<Image>(prompt, "img_close").IsVisible);   // 2.1.0 is above Minallow: may be put off
                Click(prompt, "立即升级");
                // Shown("openuri") gives the recorded URI openings; the upgrade button must open
                // the update package.
                Assert.Contains("http://app.example/ywgo/update.zip", Shown("openuri"));
            }
            finally { lock (Fx.Server.Store.Sync) Fx.Server.Store.Data.AppInfo.Lastversion = "2.1.0"; }
        }

        [Fact]
        public void HomeChannel_VoiceStripToolRowHeadlinesCarouselRows_PagingAndRefresh()
        {
            // The home channel is the first tab, so it is the carousel's content as soon as the
            // view opens.
            var home = (HomeList)Carousel(OpenNews()).Content;
            var list = List(home);
            // Fifteen rows are expected: the voice strip, the tool row, two headlines, the
            // headline carousel, and ten ordinary rows (5 + 10 = 15).
            Assert.True(Until(() => list.Items.Count == 15));
            var voice = (HotCarouseModel)list.Items[0];
            // The voice strip holds the three voice articles 21, 22 and 23 in that order.
            Assert.Equal(new[] { 21, 22, 23 }, voice.list.Select(i => i.id));
            Assert.Contains(list.TemplatedItems[0].Descendants().OfType<Label>(), l => l.Text == "钢市早报：今日钢价早知道");
            Assert.IsType<Pages.News.ListCell.ToolCell>(list.TemplatedItems[1]);
            // Items 2 and 3 are the first two headlines, and item 4 is the carousel of headlines
            // 2, 16 and 5.
            Assert.Equal(new[] { 1, 13 }, list.Items.Skip(2).Take(2).Cast<NewsListItem>().Select(i => i.id));
            Assert.Equal(new[] { 2, 16, 5 }, ((HotCarouseModel)list.Items[4]).list.Select(i => i.id));
            // The ordinary rows start at index 5. Headline articles appear here again as plain
            // rows.
            var rows = list.Items.Skip(5).Cast<NewsListItem>().ToList();
            Assert.Equal(new[] { 1, 13, 2, 16, 3, 4, 31, 5, 6, 7 }, rows.Select(i => i.id));
            // rows[4] is article 3. Its showtype 2 picks the big-picture cell.
            Assert.IsType<Pages.News.ListCell.TuWenCell>(list.CellFor(rows[4]));   // showtype 2: big picture
            Assert.Contains(list.CellFor(rows[0]).Descendants().OfType<Label>(), l => l.Text == "2024-05-20");

            // Scrolling to the end loads one more page of ten rows, so the count goes from 15 to
            // 25.
            ScrollToEnd(list);
            Assert.True(Until(() => list.Items.Count == 25));
            ScrollToEnd(list);
            // A second scroll finds no more rows, and the footer shows the end-of-list text.
            Assert.True(Until(() => Footer(list) == "客官你看的太快了.已经没有更多了."));

            // Pulling to refresh reloads only the first page, so the count falls back to 15 and
            // refreshing must end.
            Assert.True(DeviceLoop.Run(() => list.SendRefreshing()));
            Assert.True(Until(() => list.Items.Count == 15 && !list.IsRefreshing));

            TapItem(list, list.Items[5]);
            Assert.True(Until(() => Top is DefaultPage));
            // Rows opened from the home list carry tid 0 into the article page.
            Assert.Equal(0, ((NewsBindContentModel)Top.BindingContext).tid);
            DeviceLoop.Invoke(() => Nav.PopAsync());
            TapText(list.TemplatedItems[0], "午间播报：期货盘面解读");   // the voice strip
            Assert.True(Until(() => Top is VoiceDetailPage));
            // The second title in the strip was tapped, so the player starts at position 1 of a
            // three-item list.
            Assert.Equal((1, 3), (((ViocePlayList)Top.BindingContext).position, ((ViocePlayList)Top.BindingContext).list.Count));
            DeviceLoop.Invoke(() => Nav.PopAsync());
            TapText(list.TemplatedItems[1], "钢材计算");   // the tool row: 建材计算器, as the tool tab opens it
            Assert.True(Until(() => Top is Pages.tool.calculate.JcMain));
        }

        // The phone loses the servers while action runs (a proxy port nothing listens on).
        void ServerDown(System.Action action)
        {
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var dead = new System.Net.WebProxy("http://127.0.0.1:" + ((System.Net.IPEndPoint)listener.LocalEndpoint).Port);
            listener.Stop();
            System.Net.Http.HttpClient.DefaultProxy = dead;
            try { action(); }
            finally { System.Net.Http.HttpClient.DefaultProxy = new System.Net.WebProxy(Fx.Server.ProxyUri); }
        }

        [Fact]
        public void ServerDown_ListsShowTheirCache_AndRefreshWhenItIsBack()
        {
            // The channels are fetched while the server is still reachable, because the offline
            // part below needs them to build the tabs.
            var classes = DeviceLoop.Invoke(() => new ArticleClient().GetAllClass()).data;
            // Removes the list caches for every channel plus "voice" and "tuji", so the offline
            // lists start with nothing cached whichever test ran before.
            foreach (var key in classes.Select(c => c.id.ToString()).Concat(new[] { "voice", "tuji" }))
                Logic.Utility.CacheUtility.Remove("ARTICLE_ALLCLASS_CACAHE_" + key);   // nothing cached, whichever test ran before
            var news = DeviceLoop.Run(() => new NewsView());
            Open(() => new ContentPage { Content = news });
            ListView home = null, fast = null;
            ServerDown(() =>
            {
                DeviceLoop.Run(() => news.BindingContext = classes);
                Assert.True(Until(() => Tabs(news).Count == 8));
                home = List(Carousel(news).Content);
                // With the server down and no cache, the home list holds only the tool row and
                // shows no footer.
                Assert.True(Until(() => home.Items.Count == 1 && !FooterShown(home)));   // nothing cached yet: the tool row
                foreach (var tab in new[] { "钢市", "原声" })
                {
                    var list = List(Channel<View>(news, tab));
                    // The "钢市" and "原声" channels must stop loading with no footer and no rows.
                    Assert.True(Until(() => !FooterShown(list)));
                    Assert.Empty(list.Items);
                }
                fast = List(Channel<NewsFast>(news, "快讯"));
                // The refresh below can only be sent once pull-to-refresh has been turned back on
                // after the failed load.
                Assert.True(Until(() => fast.IsPullToRefreshEnabled));
            });
            // With the server back, a manual refresh fills the fast-news list and then the home
            // list.
            Assert.True(DeviceLoop.Run(() => fast.SendRefreshing()));
            Assert.True(Until(() => fast.Items.OfType<FastMessage>().Count() == 10));
            Assert.True(DeviceLoop.Run(() => home.SendRefreshing()));
            Assert.True(Until(() => home.Items.Count == 15 && !home.IsRefreshing));
            // A refresh that fails while offline must still end the refreshing state, and it must
            // leave the home list in place.
            ServerDown(() =>
            {
                Assert.True(DeviceLoop.Run(() => home.SendRefreshing()));
                Assert.True(Until(() => !home.IsRefreshing));
            });
            // Marking article 16 as a headline adds one row, so a successful refresh gives 16
            // items instead of 15.
            lock (Fx.Server.Store.Sync) Fx.Server.Store.Data.Articles.Single(a => a.Id == 16).Toutiao = true;
            try
            {
                Assert.True(DeviceLoop.Run(() => home.SendRefreshing()));
                Assert.True(Until(() => home.Items.Count == 16 && !home.IsRefreshing));   // refreshed again
            }
            finally { lock (Fx.Server.Store.Sync) Fx.Server.Store.Data.Articles.Single(a => a.Id == 16).Toutiao = false; }

            // A new view built while offline must show the home list as it was cached by the last
            // successful refresh. That is 16 items, with article 16 among the headlines.
            ServerDown(() =>   // the next start, offline: what the home list cached
            {
                var again = DeviceLoop.Run(() => new NewsView());
                Open(() => new ContentPage { Content = again });
                DeviceLoop.Run(() => again.BindingContext = classes);
                Assert.True(Until(() => Carousel(again).Content is HomeList));
                var cached = List(Carousel(again).Content);
                Assert.True(Until(() => cached.Items.Count == 16));
                Assert.IsType<HotCarouseModel>(cached.Items[1]);
                Assert.Equal(new[] { 1, 13, 16 }, cached.Items.Skip(2).Take(3).Cast<NewsListItem>().Select(i => i.id));
            });
        }

        [Fact]
        public void OrdinaryChannel_PagesToTheEnd_OpensArticlesAndPhotoSets()
        {
            var news = OpenNews();
            var list = List(Channel<StandardList>(news, "钢市"));
            // Ten rows arrive first. When the tenth row appears, the second page is requested,
            // which brings the total to 12.
            Assert.True(Until(() => list.Items.Count == 12));   // the tenth row is on screen: the next page comes
            ScrollToEnd(list);
            Assert.True(Until(() => Footer(list) == "客官你看的太快了.已经没有更多了."));
            // Rows stay in server order with ids 1 to 12 and no duplicates across the two pages.
            Assert.Equal(Enumerable.Range(1, 12), list.Items.Cast<NewsListItem>().Select(i => i.id));
            TapItem(list, list.Items[4]);   // 图集
            Assert.True(Until(() => Top is NewsImgs));
            DeviceLoop.Invoke(() => Nav.PopAsync());
            TapItem(list, list.Items[1]);
            Assert.True(Until(() => Top is DefaultPage));
            // Rows from this channel carry tid 101 into the article page, unlike home rows, which
            // carry 0.
            Assert.Equal(101, ((NewsBindContentModel)Top.BindingContext).tid);
        }

        [Fact]
        public void VideoChannel_VideoRows_OpenThePlayerPage()
        {
            var list = List(Channel<VideoList>(OpenNews(), "视频"));
            // The video list uses its own end-of-list footer text, and it reaches it with only one
            // page.
            Assert.True(Until(() => Footer(list) == "____________没有更多数据____________"));
            Assert.Equal(new[] { 31, 32 }, list.Items.Cast<NewsListItem>().Select(i => i.id));
            Assert.IsType<Pages.News.ListCell.VideoCell>(list.TemplatedItems[0]);
            TapItem(list, list.Items[0]);
            Assert.True(Until(() => Top is DefaultPage));
            var wv = Find<WebView>(Top, "wv");
            // Video rows do not render HTML. The article page points its web view at the article
            // URL, which arrives after the page is shown.
            Assert.True(Until(() => wv.Source is UrlWebViewSource));
            Assert.Equal("http://news.example/article?id=31", ((UrlWebViewSource)wv.Source).Url);
        }

        [Fact]
        public void VoiceChannel_PlayCounts_OpenThePlayerWithTheList()
        {
            var list = List(Channel<VoiceList>(OpenNews(), "原声"));
            Assert.True(Until(() => list.Items.Count == 3));
            // The first row's play count is shown as formatted text instead of the raw number.
            Assert.Contains(list.TemplatedItems[0].Descendants().OfType<Label>(), l => l.Text == "3万+ 次播放");
            TapItem(list, list.Items[1]);
            Assert.True(Until(() => Top is VoiceDetailPage));
            var play = (ViocePlayList)Top.BindingContext;
            // The second row was tapped, so the player gets position 1 and the whole three-item
            // list.
            Assert.Equal((1, 3), (play.position, play.list.Count));
        }

        [Fact]
        public void FastNews_DaysPagesDetail_ShareAndCopy()
        {
            var list = List(Channel<NewsFast>(OpenNews(), "快讯"));
            // The first page has ten messages, and the list opens with a day separator row.
            Assert.True(Until(() => list.Items.OfType<FastMessage>().Count() == 10));
            Assert.IsType<FastNewsdtSplit>(list.Items[0]);
            ScrollToEnd(list);
            // Scrolling to the end adds a page of five more messages, for 15 in total.
            Assert.True(Until(() => list.Items.OfType<FastMessage>().Count() == 15));
            var first = list.Items.OfType<FastMessage>().First();
            Assert.Equal("郑州中厚板价格持稳。", first.context);

            // Tapping a message's text opens its detail page, whose label must show the same text.
            TapText(list.CellFor(first), first.context);
            Assert.True(Until(() => Top is FastMessegeDetailPage));
            var detail = Top;
            var text = Find<MR.Gestures.Label>(detail, "clabel");
            Assert.Equal(first.context, text.Text);
            // A long press opens the share/copy menu as a popup. Each choice closes it, so it is
            // opened once for each choice.
            DeviceLoop.Run(() => text.SendLongPressing());
            TapText(PopupNavigation.PopupStack.Last(), "分享");
            // The share request carries the message text and an app link among its options.
            Assert.Contains(DeviceHook.History, r => r.Kind == "share" && r.Message == first.context && r.Options.Contains("http://app.example/"));
            DeviceLoop.Run(() => text.SendLongPressing());
            TapText(PopupNavigation.PopupStack.Last(), "复制");
            Toasted("内容已复制到粘贴版");
            Assert.Contains(DeviceHook.History, r => r.Kind == "clipboard" && r.Title == first.context);
            Assert.Empty(PopupNavigation.PopupStack);
            // Tapping the layout two levels above the text closes the detail page.
            DeviceLoop.Run(() => ((MR.Gestures.StackLayout)text.Parent.Parent).SendTapped());
            Assert.True(Until(() => Top != detail));
        }

        [Fact]
        public void Article_HtmlRelatedNewsImageViewerLinksAndCache_ErrorsWhenItFails()
        {
            var article = Fx.Server.Store.Data.Articles.Single(a => a.Id == 1);
            // The read count is taken before the article is opened, so the increment can be
            // checked against it.
            int read = article.Readcount;
            var list = List(Carousel(OpenNews()).Content);
            Assert.True(Until(() => list.Items.Count == 15));
            TapItem(list, list.Items[5]);
            // The HTML is ready once the related-news section is present. Everything below reads
            // it.
            Assert.True(Until(() => Top is DefaultPage && Html(Top).Contains("相关新闻")));
            var page = Top;
            Assert.Contains("螺纹钢期货午后拉涨，现货成交明显放量", Html(page));
            Assert.Contains("xaml:viewimage1", Html(page));
            // The related-news link to article 5 must be in the page, since related news is
            // ordered by read count.
            Assert.Contains("xaml:{aid:5,tid:0}", Html(page));   // related: most read first
            Assert.Equal("8", Find<Label>(page, "LikeCountLabel").Text);
            // Opening the article must raise its server read count by exactly one.
            Assert.Equal(read + 1, article.Readcount);

            var wv = Find<WebView>(page, "wv");
            // The page handles its xaml: links itself: the call returns false and a modal image
            // viewer opens.
            Assert.False(DeviceLoop.Run(() => wv.SendNavigating("xaml:viewimage1")));
            Assert.True(Until(() => Nav.ModalStack.Count == 1));
            var viewer = (Model.Dynamic.ViewBigImage)((NavigationPage)Nav.ModalStack[0]).CurrentPage.BindingContext;
            // "viewimage1" opens the viewer at index 1 of the article's two images. The second
            // image is news_102.png.
            Assert.Equal((1, 2), (viewer.position, viewer.urls.Count));
            Assert.EndsWith("news_102.png", viewer.urls[1]);
            DeviceLoop.Invoke(() => Nav.PopModalAsync());

            // The URL-encoded link {aid:2,tid:0} loads article 2 into the same page.
            Assert.False(DeviceLoop.Run(() => wv.SendNavigating("xaml:%7Baid:2,tid:0%7D")));
            Assert.True(Until(() => Html(page).Contains("五月下旬钢厂检修增多")));

            var title = article.Title;
            // The server title is changed to show that the next open reads the cache; the finally
            // block restores it.
            lock (Fx.Server.Store.Sync) article.Title = "改过的标题";
            try
            {
                DeviceLoop.Invoke(() => Nav.PopAsync());
                TapItem(list, list.Items[5]);   // same uptime and likes: the cached copy
                Assert.True(Until(() => Top != page && Html(Top).Contains(title)));
            }
            finally { lock (Fx.Server.Store.Sync) article.Title = title; }

            // Id 999 is not on the server, so loading fails with the error toast.
            OpenItem<DefaultPage>(999);
            Toasted("加载内容时出错,请重试.");
            Offline(() =>
            {
                // While offline, opening a page is refused with the network toast.
                OpenItem<DefaultPage>(998);
                Toasted("请打开网络");
            });
        }

        [Fact]
        public void PhotoSet_FromTheCarousel_SwipeDescriptions_LongPressMenu()
        {
            var list = List(Carousel(OpenNews()).Content);
            Assert.True(Until(() => list.Items.Count == 15));
            // Templated item 4 is the headline carousel. Its Flip control holds one card per
            // headline.
            var flip = list.TemplatedItems[4].Descendants().OfType<AsNum.XFControls.Flip>().Single();
            // Flipping to card 2 selects article 5, the photo set, whose viewer opens on image
            // 1/3.
            DeviceLoop.Run(() => flip.Current = 2);
            TapOn(flip.Content.Descendants().OfType<Image>().First());
            Assert.True(Until(() => Top is NewsImgs && Find<Label>(Top, "indexLabel").Text == "1/3"));
            var page = Top;
            Assert.Equal("图集：走进现代化钢厂的智能车间", Find<Label>(page, "titleLabel").Text);
            Assert.Equal("轧钢车间的自动化生产线。", Find<Label>(page, "descLabel").Text);
            var images = Find<CarouselViewControl>(page, "imagesListCarousel");
            // Swiping the image carousel by one moves the index label to 2/3 and shows that
            // image's description.
            Assert.True(DeviceLoop.Run(() => images.Swipe(1)));
            Assert.True(Until(() => Find<Label>(page, "indexLabel").Text == "2/3"));
            Assert.Equal("智能天车正在吊装钢卷。", Find<Label>(page, "descLabel").Text);

            // A long press on the image shows the menu layout named "div".
            DeviceLoop.Run(() => Find<MR.Gestures.Image>(images.Content, "img").SendLongPressing());
            Assert.True(Find<AbsoluteLayout>(page, "div").IsVisible);
            TapText(page, "保存图片");
            Toasted("保存成功");
            // The album folder sits beside the cache folder, under the cache folder's parent.
            Assert.True(System.IO.File.Exists(Path.Combine(Path.GetDirectoryName(FileHelper.GetCacheDirectory()), "album", "news_502.png")));
            DeviceLoop.Run(() => Find<MR.Gestures.Image>(images.Content, "img").SendLongPressing());
            TapText(page, "发送给联系人");   // not logged in: Login first
            Assert.True(Until(() => Top is Pages.RegLogin.Login));
            Offline(() =>
            {
                OpenItem<NewsImgs>(5);
                Toasted("请打开网络");
            });
        }

        [Fact]
        public void VoicePlayer_DownloadsAndPlays_NextAndThePlayList()
        {
            // Play requests titled "news" are answered with 65000, which the page shows as a total
            // time of 01:05 (65000 ms = 65 s).
            DeviceHook.Answer = r => r.Kind == "play" && r.Title == "news" ? "65000" : null;
            // Read before the play, because other tests may already have played article 21.
            int plays = Fx.Server.Store.Data.Articles.Single(a => a.Id == 21).Readcount;   // other tests may have played it
            var list = List(Channel<VoiceList>(OpenNews(), "原声"));
            Assert.True(Until(() => list.Items.Count == 3));
            TapItem(list, list.Items[0]);
            Assert.True(Until(() => Top is VoiceDetailPage && Find<Label>(Top, "Totaltime").Text == "01:05"));
            var page = Top;
            Assert.Equal("钢市早报：今日钢价早知道", Find<Label>(page, "Title").Text);
            var played = Shown("play").Count;
            // The sound is downloaded first. The file handed to the player ends in /21.mp3 and
            // exists on disk.
            Assert.Contains(DeviceHook.History, r => r.Kind == "play" && r.Message != null && r.Message.EndsWith("/21.mp3") && System.IO.File.Exists(r.Message));
            Assert.True(Until(() => Find<Label>(page, "PlayCountAndTime").Text.StartsWith(plays + 1 + "次播放")));
            // The play image returns to vicoe_play.png once the sound has played to its end.
            Assert.True(Until(() => Source(Find<Image>(page, "PlayImg")) == "vicoe_play.png"));   // played to the end
            TapOn(Find<Image>(page, "PlayImg"));
            // Tapping play again plays the same downloaded file a second time.
            Assert.True(Until(() => DeviceHook.History.Count(r => r.Kind == "play" && r.Message != null && r.Message.EndsWith("/21.mp3")) == 2));

            TapOn(Find<Image>(page, "NextImg"));
            Assert.True(Until(() => Find<Label>(page, "Title").Text == "午间播报：期货盘面解读"));
            Assert.True(Until(() => DeviceHook.History.Any(r => r.Kind == "play" && r.Message != null && r.Message.EndsWith("/22.mp3"))));

            TapText(page, "播放列表");
            var popup = (VoicePlayListPoppuPage)PopupNavigation.PopupStack.Last();
            var rows = Find<ListView>(popup, "Listview");
            // In the play list, only the row of the current item, index 1 (article 22), is marked
            // visible.
            Assert.Equal(new[] { false, true, false }, rows.Items.Cast<PlayListModel>().Select(m => m.visible));
            TapItem(rows, rows.Items[2]);
            // Picking the third row plays it and closes the popup.
            Assert.True(Until(() => Find<Label>(page, "Title").Text == "晚间播报：明日钢价预测"));
            Assert.Empty(PopupNavigation.PopupStack);
            Offline(() =>
            {
                // Liking while offline is refused with a toast.
                TapOn(Find<Label>(page, "LikeCountLabel"));
                Toasted("请先打开您的网络");
            });
        }

        [Fact]
        public void ReadAloud_TokenChunksPlayedInOrder()
        {
            var page = OpenItem<DefaultPage>(12);
            // The read-aloud bar appears once the article is loaded, and it must be visible before
            // it is tapped.
            Assert.True(Until(() => Find<AbsoluteLayout>(page, "audioLay").IsVisible));
            Tap(page, "tap_audio");
            // Reading aloud is done when two chunks have been started and the label is back to its
            // idle text.
            Assert.True(Until(() => Shown("play").Count(m => m == "start") == 2 && Find<Label>(page, "lab_audio").Text == "听新闻"));
            var files = DeviceHook.History.Where(r => r.Kind == "play" && r.Title == "start").Select(r => r.Message).ToList();
            // The chunks are played in order, 0 and then 1, and each file name carries the article
            // id 12.
            Assert.Equal(new[] { "bdad_12_0.mp3", "bdad_12_1.mp3" }, files.Select(f => f.Substring(f.IndexOf("bdad_"))));
            Assert.All(files, f => Assert.True(new FileInfo(f).Length > 0));
            Assert.All(files, f => Assert.Contains(Path.GetFileName(f), Directory.GetFiles(FileHelper.GetAudioDirectory()).Select(Path.GetFileName)));   // 清除缓存 empties this folder
        }

        [Fact]
        public void LikeAndUnlike_CountFromTheServer_OtherArticlesKeepTheirState_OfflineRefused()
        {
            // Article 12 is liked first, so the check on article 1 below shows that like state is
            // kept per article.
            var liked = Fx.Server.Store.Data.Articles.Single(a => a.Id == 12);
            int likes = liked.Likecount;
            var first = OpenItem<DefaultPage>(12);
            Assert.True(Until(() => Html(first).Contains("钢市周评")));
            TapOn(Find<Label>(first, "LikeCountLabel"));
            // A like must raise the server count by one and switch to the full icon.
            Assert.True(Until(() => liked.Likecount == likes + 1 && Find<Image>(first, "LikeimgFull").IsVisible));

            var article = Fx.Server.Store.Data.Articles.Single(a => a.Id == 1);
            likes = article.Likecount;
            var page = OpenItem<DefaultPage>(1);
            var count = Find<Label>(page, "LikeCountLabel");
            Assert.True(Until(() => Html(page).Contains("螺纹钢期货午后拉涨") && count.Text == likes.ToString()));
            // Article 1 starts unliked even though article 12 is liked.
            Assert.True(Find<Image>(page, "LikeimgEmpty").IsVisible);   // 12 is liked, not 1
            TapOn(count);
            Assert.True(Until(() => count.Text == (likes + 1).ToString() && Find<Image>(page, "LikeimgFull").IsVisible));
            Assert.Equal(likes + 1, article.Likecount);
            TapOn(count);
            Assert.True(Until(() => count.Text == likes.ToString() && Find<Image>(page, "LikeimgEmpty").IsVisible));
            Assert.Equal(likes, article.Likecount);
            // The stored list of liked ids is comma-prefixed. After article 1 is unliked, only 12
            // remains.
            Assert.Equal(",12", new NewsDataCache().GetArticleFigureUp());
            Offline(() =>
            {
                TapOn(count);
                Toasted("请先打开您的网络");
            });
            // The refused offline tap leaves the server count unchanged.
            Assert.Equal(likes, article.Likecount);
        }

        [Fact]
        public void Search_HotKeysHistoryResultsPaging_DeleteKeys()
        {
            Click(OpenNews(), "输入关键词查询文章");
            Assert.True(Until(() => Top is NewsSearch));
            var page = Top;
            var list = Find<ListView>(page, "listView");
            // Rows with id -1 are keys: search history first, then the hot keys.
            List<string> Keys() => list.Items.Cast<NewsListItem>().Where(i => i.id == -1).Select(i => i.title).ToList();
            // The four hot keys are shown before any search.
            Assert.True(Until(() => Keys().Count == 4));
            TapText(page, "搜索");
            Toasted("请输入关键词");

            Type(page, "SearchKey", "钢坯");
            TapText(page, "搜索");
            // "钢坯" matches only article 4.
            Assert.True(Until(() => list.Items.Count == 1 && ((NewsListItem)list.Items[0]).id == 4));
            Type(page, "SearchKey", "");
            // After a search, the searched key comes first, followed by the four hot keys.
            Assert.True(Until(() => Keys().SequenceEqual(new[] { "钢坯", "螺纹钢", "不锈钢", "铁矿石", "钢坯" })));
            // Last() picks the hot-key entry, not a history entry with the same title.
            TapItem(list, list.Items.Cast<NewsListItem>().Last(i => i.title == "不锈钢"));   // a hot key
            // A hot key searches at once. The results for "不锈钢" are 15, 14 and 13 in that order.
            Assert.True(Until(() => list.Items.Cast<NewsListItem>().Select(i => i.id).SequenceEqual(new[] { 15, 14, 13 })));
            Settle();   // its last row appeared: the next page (none) is asked for
            Type(page, "SearchKey", "钢");
            TapText(page, "搜索");
            // "钢" matches 18 articles. The tenth row appearing fetches the second page, giving 10
            // + 8.
            Assert.True(Until(() => list.Items.Count == 18));   // the tenth row is on screen: the next page comes
            Type(page, "SearchKey", "没有这篇");
            TapText(page, "搜索");
            Toasted("未搜索到“没有这篇”的相关文章");

            Type(page, "SearchKey", "");
            var hot = new[] { "螺纹钢", "不锈钢", "铁矿石", "钢坯" };
            // The keys searched are kept newest first. A hot key that was tapped is not added to
            // history.
            Assert.True(Until(() => Keys().SequenceEqual(new[] { "没有这篇", "钢", "钢坯" }.Concat(hot))));   // searched keys, newest first
            var row = list.TemplatedItems.First(c => ((NewsListItem)c.BindingContext).title == "钢");
            // The delete area inside a key's row removes only that key.
            TapOn(Find<StackLayout>(row, "Stacklayout"));
            Assert.True(Until(() => Keys().SequenceEqual(new[] { "没有这篇", "钢坯" }.Concat(hot))));
            // The confirmation alert is answered with the delete button so the whole history is
            // cleared.
            DeviceHook.Answer = r => r.Kind == "alert" ? "删除" : null;
            // The row with id -2 is the clear-history row.
            TapItem(list, list.Items.Cast<NewsListItem>().Single(i => i.id == -2));
            Assert.True(Until(() => Keys().SequenceEqual(hot)));
            Assert.Contains(DeviceHook.History, r => r.Kind == "alert" && r.Message == "是否删除历史记录");
        }

        [Fact]
        public void EditChannels_RemoveReorderAdd_SavedAndTabsRebuilt()
        {
            var news = OpenNews();
            // The editor publishes the new channel list by message. Subscribing here rebinds the
            // view the same way the main page does.
            MessagingCenter.Subscribe<EditLabelPopup, List<ClassItem>>(this, "UpdateNewsClass", (s, list) => news.BindingContext = list);   // as MainPage.UpdateNewsClassed
            EditLabelPopup OpenEditor()
            {
                TapOn(Find<Image>(news, "Addimage"));
                Assert.True(Until(() => PopupNavigation.PopupStack.LastOrDefault() is EditLabelPopup));
                return (EditLabelPopup)PopupNavigation.PopupStack.Last();
            }
            // Finds a channel cell in one of the editor's grids by the name bound to it.
            MR.Gestures.AbsoluteLayout Channel(AbsoluteLayout grid, string name) =>
                grid.Children.Cast<MR.Gestures.AbsoluteLayout>().First(c => ((LabelModel)c.BindingContext).name == name);

            var popup = OpenEditor();
            var mine = Find<AbsoluteLayout>(popup, "MyLayout");
            var recommended = Find<AbsoluteLayout>(popup, "RecommandLayout");
            // The first click enters edit mode, and the second click at 512 saves.
            Click(popup, "EditBut");   // 编辑
            // Tapping a channel in edit mode moves it from my channels to the recommended grid.
            DeviceLoop.Run(() => Channel(mine, "国际").SendTapped());
            Assert.Single(recommended.Children);
            // Cells are laid four to a row across the screen width minus 20. For example, a
            // 380-wide screen gives 90 per cell.
            double cell = (Logic.Utility.ScreenUtility.GetDPS() - 20) / 4;
            // Dragging left by two cells moves "不锈钢" from the fourth slot (index 3) to the second
            // (index 1), ahead of "快讯".
            DeviceLoop.Run(() => Channel(mine, "不锈钢").SendPanned(-2 * cell, 0));   // dragged onto 快讯
            Click(popup, "EditBut");   // 完成
            Assert.True(Until(() => Tabs(news).SequenceEqual(new[] { "首页", "不锈钢", "快讯", "钢市", "原声", "视频", "政策" })));
            // The removed channel is saved as the only recommended one.
            Assert.Equal("国际", new NewsDataCache().GetAllClass("RecommandClass").Single().name);
            TapOn(Find<Image>(popup, "Closeimg"));
            Assert.Empty(PopupNavigation.PopupStack);

            popup = OpenEditor();
            recommended = Find<AbsoluteLayout>(popup, "RecommandLayout");
            Assert.True(Until(() => recommended.Children.Count == 1));
            // Tapping a recommended channel adds it back at the end, so there are eight tabs
            // again.
            DeviceLoop.Run(() => Channel(recommended, "国际").SendTapped());
            TapOn(Find<Image>(popup, "Closeimg"));
            Assert.True(Until(() => Tabs(news).Count == 8 && Tabs(news).Last() == "国际"));
            Assert.Equal(8, new NewsDataCache().GetAllClass("SelfClass").Count);

            var channels = Fx.Server.Store.Data.Channels;
            var dropped = channels.Single(c => c.Name == "政策");
            lock (Fx.Server.Store.Sync) channels.Remove(dropped);
            try
            {
                // Opening the editor reloads the channels from the server. The dropped one leaves
                // the tabs and the others keep my order. The finally block restores the channel.
                OpenEditor();   // the server dropped a channel: it leaves my channels, in my order
                Assert.True(Until(() => Tabs(news).SequenceEqual(new[] { "首页", "不锈钢", "快讯", "钢市", "原声", "视频", "国际" })));
            }
            finally { lock (Fx.Server.Store.Sync) channels.Add(dropped); }
        }

        [Fact]
        public void FontSize_AppliedToTheArticleAndKept()
        {
            var page = OpenItem<DefaultPage>(1);
            // The article opens with zoom 16, the standard size.
            Assert.True(Until(() => Html(page).Contains("doZoom(16)")));
            TapText(page, "Aa");
            var popup = (FontsizePopupPage)PopupNavigation.PopupStack.Last();
            var slider = Find<Slider>(popup, "slider");
            // Slider value 2 matches size 16.
            Assert.Equal(2, slider.Value);   // 标准 16
            DeviceLoop.Run(() => slider.Value = 3.8);
            // The slider snaps to whole steps, so 3.8 becomes 4, which gives zoom 24 in the open
            // article and in the stored setting.
            Assert.Equal(4, slider.Value);
            Assert.Contains("doZoom(24)", Find<WebView>(page, "wv").EvaluatedScripts);
            Assert.Equal(24, new NewsDataCache().GetFontSize());
            TapText(popup, "关闭");
            Assert.Empty(PopupNavigation.PopupStack);

            var imgs = OpenItem<NewsImgs>(5);
            // The stored size also applies to photo-set descriptions.
            Assert.True(Until(() => Find<Label>(imgs, "descLabel").FontSize == 24));
        }

        [Fact]
        public void Collect_NeedsLogIn_ThenAddsAndRemovesOnTheServer()
        {
            var page = OpenItem<DefaultPage>(1);
            var icon = Find<Image>(page, "Collectionimg");
            Assert.True(Until(() => Html(page).Contains("相关新闻")));
            TapOn(icon);
            // Collecting without logging in is refused with a toast and opens the login page.
            Toasted("请登录才能使用收藏功能");
            Register("13800000021", "secret1", 1);
            Assert.True(Until(() => Top is Pages.RegLogin.Login));
            LogIn("13800000021", "secret1", Top);
            Assert.True(Until(() => !(Top is Pages.RegLogin.Login)));
            // After logging in, the user returns to the same article page.
            Assert.Same(page, Top);
            var user = Fx.Server.Store.UserByMobile("13800000021");
            TapOn(icon);
            Toasted("收藏成功");
            Assert.Equal("collection_check.png", Source(icon));
            var saved = Fx.Server.Store.Data.Collects.Single(c => c.Uid == user.Id);
            // The server record is of type 1 and links to article 1 by its title.
            Assert.Equal((1, 1, "螺纹钢期货午后拉涨，现货成交明显放量"), (saved.Type, saved.Linkid, saved.Name));
            TapOn(icon);
            Toasted("取消收藏成功");
            Assert.Equal("collection.png", Source(icon));
            // Removing the collection deletes the user's only collect record on the server.
            Assert.DoesNotContain(Fx.Server.Store.Data.Collects, c => c.Uid == user.Id);
        }

        [Fact]
        public void Share_ArticlePhotoSetAndVoice()
        {
            var pages = new Page[] { OpenItem<DefaultPage>(2), OpenItem<NewsImgs>(5), null };
            // Play requests get a duration of 1000 so the voice page can finish loading.
            DeviceHook.Answer = r => r.Kind == "play" ? "1000" : null;
            pages[2] = Open(DeviceLoop.Run(() => new VoiceDetailPage { BindingContext = new ViocePlayList { list = new List<NewsListItem> { new NewsListItem { id = 23 } } } }));
            var ids = new[] { 2, 5, 23 };
            for (int i = 0; i < 3; i++)
            {
                var a = Fx.Server.Store.Data.Articles.Single(x => x.Id == ids[i]);
                int shares = a.Sharecount;
                // Each page counts as loaded when its title appears in a label or in its HTML.
                Assert.True(Until(() => pages[i].Descendants().OfType<Label>().Any(l => l.Text == a.Title) || Html(pages[i]).Contains(a.Title)));
                // Waits past the one-share-a-second limit so that each share is counted.
                DeviceLoop.Pump(System.TimeSpan.FromMilliseconds(1100));   // one share a second
                // The share button is the first image whose file name starts with "share".
                TapOn(pages[i].Descendants().OfType<Image>().First(img => Source(img)?.StartsWith("share") == true));
                Assert.Contains(DeviceHook.History, r => r.Kind == "share" && r.Title == a.Title && r.Options.Contains("http://news.example/article?id=" + a.Id));
                // Each share must raise that article's server share count by one.
                Assert.True(Until(() => a.Sharecount == shares + 1));
            }
        }
    }
}

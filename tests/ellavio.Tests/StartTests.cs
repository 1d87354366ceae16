using System.IO;
using System.Linq;
using ellavio.DS;
using ellavio.DS.DSHelper;
using ellavio.Logic.Utility;
using ellavio.Logic.Chat;
using ellavio.Model.DB;
using ellavio.Pages;
using ellavio.Pages.Chat;
using ellavio.Pages.News;
using ellavio.Pages.News.NewsPage;
using ellavio.Pages.RegLogin;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace ellavio.Tests
{
    // The app as the phone starts it: new App(), OnStart, its first page (AdPage or the main screen with the four tabs).
    public class StartTests : AppTest
    {
        public StartTests(AppFixture fx) : base(fx)
        {
            NewChatClient.Stop().Wait();
            NewChatClient.SyncClearLocalDB();
            foreach (var f in Directory.GetFiles(FileHelper.GetCacheDirectory())) File.Delete(f);
            File.WriteAllText(FirstRun, "first overed.");
            DeviceLoop.Invoke(() => PopupNavigation.PopAllAsync());
        }

        static readonly string FirstRun = FileHelper.GetCacheDirectory() + "/first_ywgo_cache.txt";
        static readonly string AdCache = FileHelper.GetCacheDirectory() + "/ywgo_cache_adfilename.txt";

        // The phone starts the app (as the Device program does).
        static App Start() => DeviceLoop.Run(() => { var app = new App(); app.SendStart(); return app; });

        // The main screen once its news tab shows the channels.
        static MainPage Main(App app)
        {
            Assert.True(Until(() => app.MainPage is NavigationPage nav && nav.RootPage is MainPage main && Channels(main).Count == 8),
                app.MainPage.GetType().Name + "\n" + string.Join("\n", DeviceHook.History));
            return (MainPage)((NavigationPage)app.MainPage).RootPage;
        }

        // The app is closed and started again, without the ad the last start cached (Start_TheMainScreenOnNews... shows it).
        static MainPage Restart()
        {
            Assert.True(Until(() => File.Exists(AdCache)));
            File.Delete(AdCache);
            return Main(Start());
        }

        static System.Collections.Generic.List<string> Channels(MainPage main) =>
            Find<StackLayout>(main.Descendants().OfType<NewsView>().Single(), "newsTitleLayout").Children.Cast<Label>().Select(l => l.Text).ToList();

        static Page Screen => Application.Current.MainPage.Navigation.NavigationStack.Last();

        // The tab's view on show (NewsView, ChatView, ToolMain, MyView).
        static View Showing(MainPage main) => Find<StackLayout>(main, "viewLayout").Children.Single(v => v.IsVisible);

        // Taps a bottom tab by its layout's x:Name (newsLayout, chatLayout, toolLayout, myLayout).
        static void TapTab(MainPage main, string layout) => TapView(Find<View>(main, layout));

        // Logs in on the Login page that 圈子 opened; back on the main screen with the chat engine connected.
        void LogIn(MainPage main, string mobile)
        {
            TapTab(main, "chatLayout");
            Assert.True(Until(() => Screen is Login));
            LogIn(mobile, "secret1", Screen);
            Assert.True(Until(() => Screen == main && NewChatClient.Client?.State == ClientState.Connected), string.Join("\n", DeviceHook.History));
        }

        static ListView ChatList(MainPage main) => Find<ListView>(main.Descendants().OfType<ChatMain>().Single(), "chatview");

        [Fact]
        public void Start_TheMainScreenOnNews_ThenTheCachedAdCountsDownSkipsAndOpensItsLink()
        {
            var ad = Fx.Server.Store.Data.Adverts[0];
            lock (Fx.Server.Store.Sync) (ad.Ptime, ad.Ctime) = (1, 1);
            try
            {
                var app = Start();
                var main = Main(app);
                Assert.IsType<FormsControls.Base.AnimationNavigationPage>(app.MainPage);
                Assert.Equal(Color.FromHex("#4bc1d2"), ((NavigationPage)app.MainPage).BarBackgroundColor);
                Assert.Equal(new[] { "首页", "快讯", "钢市", "不锈钢", "原声", "视频", "政策", "国际" }, Channels(main));
                Assert.IsType<NewsView>(Showing(main));
                Assert.Equal(new[] { "Location", "Storage", "Camera", "Microphone" }, Shown("permission"));   // asked at the start
                Assert.True(Until(() => File.Exists(AdCache)));   // GetAdverts, kept for the next start

                app = Start();
                var adPage = Assert.IsType<AdPage>(app.MainPage);
                Assert.True(Until(() => Find<Label>(adPage, "labMsg").Text == "1s"));
                Assert.True(Until(() => Find<Label>(adPage, "labMsg").Text == "跳过"));
                TapView(adPage.Content);
                Assert.Contains("http://app.example/", Shown("openuri"));
                lock (Fx.Server.Store.Sync) ad.Ptime = 60;
                Main(app);   // the ad's time is up
                Assert.True(Until(() => File.ReadAllText(AdCache).Contains("60")));

                app = Start();
                adPage = Assert.IsType<AdPage>(app.MainPage);
                Assert.True(Until(() => Find<Label>(adPage, "labMsg").Text == "跳过"));
                TapView(Find<View>(adPage, "cb_msg"));
                Assert.True(Until(() => app.MainPage is NavigationPage, 2));
            }
            finally { lock (Fx.Server.Store.Sync) (ad.Ptime, ad.Ctime) = (5, 3); }
        }

        [Fact]
        public void Tabs_ToolAndMyShowTheirViews_CoterieAsksForLogInThenTheProfile_NewsAgainRefreshesHome()
        {
            Register("13800001202", "secret1");   // no circles yet
            var main = Main(Start());
            var home = main.Descendants().OfType<HomeList>().Single().Descendants().OfType<ListView>().First();
            Assert.True(Until(() => home.Items.Count == 15));
            DeviceLoop.Pump(System.TimeSpan.FromMilliseconds(300));
            DeviceLoop.Run(() => home.ScrollTo(home.Items.Last(), ScrollToPosition.End, false));
            Assert.True(Until(() => home.Items.Count == 25));

            TapTab(main, "toolLayout");
            Assert.IsType<Pages.tool.ToolMain>(Showing(main));
            Assert.Equal(Color.FromHex("#4BC1D2"), Find<Label>(main, "toolLabel").TextColor);
            Assert.Equal(Color.FromHex("#5C5C5C"), Find<Label>(main, "newsLabel").TextColor);
            TapTab(main, "myLayout");
            Assert.IsType<Pages.My.MyView>(Showing(main));

            TapTab(main, "newsLayout");
            Assert.IsType<NewsView>(Showing(main));
            Assert.True(Until(() => home.Items.Count == 15));   // the home list from its first page

            TapTab(main, "chatLayout");
            Assert.True(Until(() => Screen is Login));
            LogIn("13800001202", "secret1", Screen);
            Assert.True(Until(() => Screen is PerfectInfo));   // Login asks for the profile; the user leaves the app there
            main = Restart();
            TapTab(main, "chatLayout");   // logged in, still no circles: the profile first
            Assert.True(Until(() => Screen is PerfectInfo && (string)Screen.BindingContext == ""));
            Assert.IsType<NewsView>(Showing(main));
        }

        [Fact]
        public void LogInThroughTheCoterieGate_ThenCoterieShowsTheChats()
        {
            Register("13800001212", "secret1", 6);
            var main = Main(Start());
            LogIn(main, "13800001212");
            TapTab(main, "chatLayout");
            Assert.IsType<ChatView>(Showing(main));
            Assert.Equal(Color.FromHex("#4BC1D2"), Find<Label>(main, "chatLabel").TextColor);
            Assert.True(Until(() => ChatList(main).Items.Cast<ChatIndex>().Any(c => c.Name == "天津钢材")));
        }

        [Fact]
        public void TheUnreadBadge_CountsChatMessages_TwoDotsAbove99_HiddenAt0_TapOpensCoterie()
        {
            Register("13800001203", "secret1", 6);
            Register("13800001303", "123456", 6);
            var other = Other("13800001303");
            var me = Fx.Server.Store.UserByMobile("13800001203").Id;
            ChatTests.Send(other, ChatMessageType.UserMessage, me, "在吗");   // while away
            var main = Main(Start());
            var reddot = Find<StackLayout>(main, "reddot");
            var number = Find<Label>(main, "lablenumber");
            Assert.False(reddot.IsVisible);
            LogIn(main, "13800001203");
            Assert.True(Until(() => reddot.IsVisible && number.Text == "1"), number.Text);
            for (int i = 2; i <= 100; i++)   // one at a time: each count reaches the badge before the next message
            {
                ChatTests.Send(other, ChatMessageType.UserMessage, me, "报价" + i);
                Assert.True(Until(() => number.Text == (i > 99 ? ".." : i.ToString())), i + ": " + number.Text);
            }
            Assert.True(Until(() => number.Text == ".."), number.Text);

            TapView(reddot.Children[0]);   // the red dot
            Assert.IsType<ChatView>(Showing(main));
            var list = ChatList(main);
            Assert.True(Until(() => list.Items.Cast<ChatIndex>().Any(c => c.Type == ChatIndexType.User)));
            TapItem(list, list.Items.Cast<ChatIndex>().Single(c => c.Type == ChatIndexType.User));
            Assert.True(Until(() => Screen is Chat));
            DeviceLoop.Invoke(() => Screen.Navigation.PopAsync());
            Assert.True(Until(() => Screen == main && !reddot.IsVisible));
        }

        [Fact]
        public void UpgradePrompt_Forced_NoCloseNorBack_UpgradeOpensTheInstaller()
        {
            var info = Fx.Server.Store.Data.AppInfo;
            lock (Fx.Server.Store.Sync) (info.Lastversion, info.Minver, info.Minallow) = ("2.2.0", "2.2.0", "2.1.0");
            try
            {
                Start();
                Assert.True(Until(() => PopupNavigation.PopupStack.LastOrDefault() is Pages.Upgrade.UpgradePrompt));
                var prompt = PopupNavigation.PopupStack.Last();
                Assert.Equal("版本升级", Find<Label>(prompt, "lb_version").Text);
                Assert.False(Find<Image>(prompt, "img_close").IsVisible);
                Assert.True(DeviceLoop.Run(() => PopupNavigation.SendBackPressed()));
                Assert.Same(prompt, PopupNavigation.PopupStack.Single());
                Click(prompt, "立即升级");
                Assert.Contains("http://app.example/ywgo/ywgo.apk", Shown("openuri"));
                Assert.Same(prompt, PopupNavigation.PopupStack.Single());
            }
            finally { lock (Fx.Server.Store.Sync) (info.Lastversion, info.Minver, info.Minallow) = ("2.1.0", "2.0.0", "2.0.0"); }
        }

        [Fact]
        public void TheFirstRunPopup_OnTheFirstStartOnly()
        {
            File.Delete(FirstRun);
            Main(Start());
            Assert.True(Until(() => PopupNavigation.PopupStack.LastOrDefault() is MainPopupPage));
            Click(PopupNavigation.PopupStack.Last(), "我知道了");
            Assert.True(Until(() => PopupNavigation.PopupStack.Count == 0));

            Restart();
            DeviceLoop.Pump(System.TimeSpan.FromMilliseconds(500));
            Assert.Empty(PopupNavigation.PopupStack);
        }

        [Fact]
        public void PushedNewsArticlePhotoSetVoice_AndAPushedChatMessage_OpenTheirPages()
        {
            Register("13800001206", "secret1", 6);
            Register("13800001306", "123456", 6);
            var main = Main(Start());
            void Push(string extras, System.Func<Page, bool> opened)
            {
                DeviceLoop.Run(() => PushService.OpenNotification(extras));
                Assert.True(Until(() => opened(Screen)), Screen.GetType().Name);
                DeviceLoop.Invoke(() => Screen.Navigation.PopAsync());
            }
            Push("{\"type\":\"news\",\"isimg\":0,\"aid\":1}", p => p is DefaultPage &&
                ((Find<WebView>(p, "wv").Source as HtmlWebViewSource)?.Html ?? "").Contains("螺纹钢期货午后拉涨，现货成交明显放量"));
            Push("{\"type\":\"news\",\"isimg\":2,\"aid\":5}", p => p is NewsImgs && Find<Label>(p, "indexLabel").Text == "1/3");
            Push("{\"type\":\"news\",\"isimg\":3,\"aid\":21}", p => p is VoiceDetailPage && Find<Label>(p, "Title").Text == "钢市早报：今日钢价早知道");

            LogIn(main, "13800001206");
            var other = Fx.Server.Store.UserByMobile("13800001306").Id;
            Push("{\"type\":\"msg\",\"MassageType\":1,\"Source\":" + other + ",\"Target\":" + ChatCache.user.id + "}", p => p is Chat && p.Title == "张三");
        }
    }
}

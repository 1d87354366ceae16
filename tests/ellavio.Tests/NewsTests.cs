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
    public class NewsTests : AppTest
    {
        public NewsTests(AppFixture fx) : base(fx)
        {
            foreach (var dir in new[] { FileHelper.GetCacheDirectory(), FileHelper.GetAudioDirectory() })
                foreach (var f in Directory.GetFiles(dir)) File.Delete(f);
            File.WriteAllText(FirstRun, "first overed.");
            DeviceLoop.Invoke(() => PopupNavigation.PopAllAsync());
        }

        static readonly string FirstRun = FileHelper.GetCacheDirectory() + "/first_ywgo_cache.txt";

        // NewsView as MainPage hosts it: the channel list from ArticleClient.GetAllClass, cached as AllClass.
        NewsView OpenNews()
        {
            var news = new NewsView();
            Open(new ContentPage { Content = news });
            var classes = DeviceLoop.Invoke(() => new ArticleClient().GetAllClass());
            new NewsDataCache().SaveAllClass(classes.data, "AllClass");
            DeviceLoop.Run(() => news.BindingContext = classes.data);
            Assert.True(Until(() => Tabs(news).Count == classes.data.Count));
            return news;
        }

        static CarouselViewControl Carousel(NewsView news) => Find<CarouselViewControl>(news, "newsListCarousel");

        static List<string> Tabs(NewsView news) =>
            Find<StackLayout>(news, "newsTitleLayout").Children.Cast<Label>().Select(l => l.Text).ToList();

        // Taps the visible text: the nearest view around it that handles a tap.
        static void TapText(Element root, string text)
        {
            var label = root.Descendants().OfType<Label>().First(l => l.Text == text);
            for (Element e = label; e != null; e = e.Parent)
            {
                if (e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer tap)
                {
                    DeviceLoop.Run(() => tap.SendTapped(v));
                    return;
                }
                if (e is MR.Gestures.IGestureAwareControl g && DeviceLoop.Run(() => g.SendTapped())) return;
            }
            Assert.Fail("nothing handles a tap on " + text);
        }

        static ListView List(Element view) => view.Descendants().OfType<ListView>().First();

        static T Channel<T>(NewsView news, string tab) where T : View
        {
            TapText(news, tab);
            Assert.True(Until(() => Carousel(news).Content is T));
            return (T)Carousel(news).Content;
        }

        // The user scrolls to the list's end (after the list has settled, as a person would).
        static void ScrollToEnd(ListView list)
        {
            DeviceLoop.Pump(System.TimeSpan.FromMilliseconds(300));
            DeviceLoop.Run(() => list.ScrollTo(list.Items.Last(), ScrollToPosition.End, false));
        }

        static string Footer(ListView list) => ((Label)((Layout<View>)list.Footer).Children[0]).Text;

        [Fact]
        public void N1_ChannelTabs_TapAndSwipe_ChangeTheChannel_FirstRunPopupOnce()
        {
            File.Delete(FirstRun);
            var news = OpenNews();
            Assert.True(Until(() => Tabs(news).Count == 8));
            Assert.Equal(new[] { "首页", "快讯", "钢市", "不锈钢", "原声", "视频", "政策", "国际" }, Tabs(news));
            Assert.True(Until(() => PopupNavigation.PopupStack.LastOrDefault() is MainPopupPage));
            Click(PopupNavigation.PopupStack.Last(), "我知道了");
            Assert.IsType<HomeList>(Carousel(news).Content);

            Channel<StandardList>(news, "钢市");
            var tabs = Find<StackLayout>(news, "newsTitleLayout").Children.Cast<Label>().ToList();
            Assert.Equal(FontAttributes.Bold, tabs[2].FontAttributes);
            Assert.True(DeviceLoop.Run(() => Carousel(news).Swipe(1)));
            Assert.Equal(FontAttributes.Bold, tabs[3].FontAttributes);
            Assert.Equal(FontAttributes.None, tabs[2].FontAttributes);
            Assert.IsType<StandardList>(Carousel(news).Content);

            OpenNews();   // the next start: no first-run popup
            Assert.True(Until(() => DeviceHook.History.Count(r => r.Kind == "analytics") > 0));
            Assert.Empty(PopupNavigation.PopupStack);
        }

        [Fact]
        public void N1_UpgradePrompt_WhenTheServersVersionIsNewer()
        {
            lock (Fx.Server.Store.Sync) Fx.Server.Store.Data.AppInfo.Lastversion = "2.2.0";
            try
            {
                OpenNews();
                Assert.True(Until(() => PopupNavigation.PopupStack.LastOrDefault() is Pages.Upgrade.UpgradePrompt));
                var prompt = PopupNavigation.PopupStack.Last();
                Assert.Equal("1. 资讯频道支持自定义排序\n2. 修复已知问题", Find<Label>(prompt, "lb_content").Text);
                Assert.True(Find<Image>(prompt, "img_close").IsVisible);   // 2.1.0 is above Minallow: may be put off
                Click(prompt, "立即升级");
                Assert.Contains("http://app.example/ywgo/update.zip", Shown("openuri"));
            }
            finally { lock (Fx.Server.Store.Sync) Fx.Server.Store.Data.AppInfo.Lastversion = "2.1.0"; }
        }

        [Fact]
        public void N2_HomeChannel_VoiceStripToolRowHeadlinesCarouselRows_PagingAndRefresh()
        {
            var home = (HomeList)Carousel(OpenNews()).Content;
            var list = List(home);
            Assert.True(Until(() => list.Items.Count == 15));
            var voice = (HotCarouseModel)list.Items[0];
            Assert.Equal(new[] { 21, 22, 23 }, voice.list.Select(i => i.id));
            Assert.Contains(list.TemplatedItems[0].Descendants().OfType<Label>(), l => l.Text == "钢市早报：今日钢价早知道");
            Assert.IsType<Pages.News.ListCell.ToolCell>(list.TemplatedItems[1]);
            Assert.Equal(new[] { 1, 13 }, list.Items.Skip(2).Take(2).Cast<NewsListItem>().Select(i => i.id));
            Assert.Equal(new[] { 2, 16, 5 }, ((HotCarouseModel)list.Items[4]).list.Select(i => i.id));
            var rows = list.Items.Skip(5).Cast<NewsListItem>().ToList();
            Assert.Equal(new[] { 1, 13, 2, 16, 3, 4, 31, 5, 6, 7 }, rows.Select(i => i.id));
            Assert.IsType<Pages.News.ListCell.TuWenCell>(list.CellFor(rows[4]));   // showtype 2: big picture
            Assert.Contains(list.CellFor(rows[0]).Descendants().OfType<Label>(), l => l.Text == "2024-05-20");

            ScrollToEnd(list);
            Assert.True(Until(() => list.Items.Count == 25));
            ScrollToEnd(list);
            Assert.True(Until(() => Footer(list) == "客官你看的太快了.已经没有更多了."));

            Assert.True(DeviceLoop.Run(() => list.SendRefreshing()));
            Assert.True(Until(() => list.Items.Count == 15 && !list.IsRefreshing));

            TapItem(list, list.Items[5]);
            Assert.True(Until(() => Top is DefaultPage));
            Assert.Equal(0, ((NewsBindContentModel)Top.BindingContext).tid);
        }

        [Fact]
        public void N3_OrdinaryChannel_PagesToTheEnd_OpensArticlesAndPhotoSets()
        {
            var news = OpenNews();
            var list = List(Channel<StandardList>(news, "钢市"));
            Assert.True(Until(() => list.Items.Count == 12));   // the tenth row is on screen: the next page comes
            ScrollToEnd(list);
            Assert.True(Until(() => Footer(list) == "客官你看的太快了.已经没有更多了."));
            Assert.Equal(Enumerable.Range(1, 12), list.Items.Cast<NewsListItem>().Select(i => i.id));
            TapItem(list, list.Items[4]);   // 图集
            Assert.True(Until(() => Top is NewsImgs));
            DeviceLoop.Invoke(() => Nav.PopAsync());
            TapItem(list, list.Items[1]);
            Assert.True(Until(() => Top is DefaultPage));
            Assert.Equal(101, ((NewsBindContentModel)Top.BindingContext).tid);
        }

        [Fact]
        public void N4_VideoChannel_VideoRows_OpenThePlayerPage()
        {
            var list = List(Channel<VideoList>(OpenNews(), "视频"));
            Assert.True(Until(() => Footer(list) == "____________没有更多数据____________"));
            Assert.Equal(new[] { 31, 32 }, list.Items.Cast<NewsListItem>().Select(i => i.id));
            Assert.IsType<Pages.News.ListCell.VideoCell>(list.TemplatedItems[0]);
            TapItem(list, list.Items[0]);
            Assert.True(Until(() => Top is DefaultPage));
            var wv = Find<WebView>(Top, "wv");
            Assert.True(Until(() => wv.Source is UrlWebViewSource));
            Assert.Equal("http://news.example/article?id=31", ((UrlWebViewSource)wv.Source).Url);
        }

        [Fact]
        public void N5_VoiceChannel_PlayCounts_OpenThePlayerWithTheList()
        {
            var list = List(Channel<VoiceList>(OpenNews(), "原声"));
            Assert.True(Until(() => list.Items.Count == 3));
            Assert.Contains(list.TemplatedItems[0].Descendants().OfType<Label>(), l => l.Text == "3万+ 次播放");
            TapItem(list, list.Items[1]);
            Assert.True(Until(() => Top is VoiceDetailPage));
            var play = (ViocePlayList)Top.BindingContext;
            Assert.Equal((1, 3), (play.position, play.list.Count));
        }

        [Fact]
        public void N6_FastNews_DaysPagesDetail_ShareAndCopy()
        {
            var list = List(Channel<NewsFast>(OpenNews(), "快讯"));
            Assert.True(Until(() => list.Items.OfType<FastMessage>().Count() == 10));
            Assert.IsType<FastNewsdtSplit>(list.Items[0]);
            ScrollToEnd(list);
            Assert.True(Until(() => list.Items.OfType<FastMessage>().Count() == 15));
            var first = list.Items.OfType<FastMessage>().First();
            Assert.Equal("郑州中厚板价格持稳。", first.context);

            TapText(list.CellFor(first), first.context);
            Assert.True(Until(() => Top is FastMessegeDetailPage));
            var detail = Top;
            var text = Find<MR.Gestures.Label>(detail, "clabel");
            Assert.Equal(first.context, text.Text);
            DeviceLoop.Run(() => text.SendLongPressing());
            TapText(PopupNavigation.PopupStack.Last(), "分享");
            Assert.Contains(DeviceHook.History, r => r.Kind == "share" && r.Message == first.context && r.Options.Contains("http://app.example/"));
            DeviceLoop.Run(() => text.SendLongPressing());
            TapText(PopupNavigation.PopupStack.Last(), "复制");
            Toasted("内容已复制到粘贴版");
            Assert.Contains(DeviceHook.History, r => r.Kind == "clipboard" && r.Title == first.context);
            Assert.Empty(PopupNavigation.PopupStack);
            DeviceLoop.Run(() => ((MR.Gestures.StackLayout)text.Parent.Parent).SendTapped());
            Assert.True(Until(() => Top != detail));
        }
    }
}

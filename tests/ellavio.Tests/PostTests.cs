/*
 * Drives the circle feed (Dynamic), the publish page, a user's own post list, like notices and the
 * long-press menu end to end through the UI on the device loop, checking both what the screens
 * show and what the test server's store holds afterwards. Each test starts from SignIn, which
 * hosts a ChatView as the main page, logs in and waits for the feed's first load. Small static
 * helpers then locate the feed's ListView, its items and a row's named views by post id. The
 * constructor and Dispose reset the chat client, popups and navigation so one test's state never
 * reaches the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using ellavio.Logic.Chat;
using ellavio.Logic.Dynamic;
using ellavio.Logic.Utility;
using ellavio.Model.DB;
using ellavio.Model.Dynamic;
using ellavio.Model.Massage;
using ellavio.Model.View;
using ellavio.Pages.Chat;
using ellavio.Pages.Dynamic;
using ellavio.Pages.Dynamic.myDynamic;
using ellavio.Pages.News.NewsPage;
using ellavio.Pages.RegLogin;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace ellavio.Tests
{
    /// <summary>
    /// Takes its fixture, the Until/TapOn/Find/Toasted helpers and the navigation from AppTest;
    /// because it implements IDisposable, xUnit calls Dispose after each test.
    /// </summary>
    public class PostTests : AppTest, IDisposable
    {
        public PostTests(AppFixture fx) : base(fx)
        {
            // Wait blocks until the stop completes, so the local database is cleared only once the
            // client is no longer running.
            NewChatClient.Stop().Wait();
            NewChatClient.SyncClearLocalDB();
        }

        /// <summary>
        /// This is an explicit interface implementation. The unqualified Dispose() inside it cannot
        /// reach itself, so it resolves to an inherited Dispose instead of recursing.
        /// </summary>
        void IDisposable.Dispose()
        {
            // Popups are closed first, then the navigation stack is popped to root, each on the
            // device loop.
            DeviceLoop.Invoke(() => PopupNavigation.PopAllAsync());
            DeviceLoop.Invoke(() => Nav.PopToRootAsync());
            Dispose();
        }

        /// <summary>
        /// Set by SignIn and used by the tests to reach the 发表 button in the 圈子 tab.
        /// </summary>
        ChatView view;

        // Registers the user in the circles, logs in through Login with the 圈子 tab (ChatView) below, and opens its 动态 tab.
        Dynamic SignIn(string mobile, params int[] circles)
        {
            // The same password is passed to LogIn below, so both calls must change together.
            Register(mobile, "secret1", circles);
            view = DeviceLoop.Run(() => new ChatView());
            DeviceLoop.Run(() => App.MainPage = new NavigationPage(new ContentPage { Content = view }));   // as MainPage hosts the 圈子 tab
            LogIn(mobile, "secret1");
            // Waits until a Dynamic sits somewhere under the view and the Login page has left the
            // top. If that never happens, the failure message lists every DeviceHook request made
            // so far.
            Assert.True(Until(() => view.Descendants().OfType<Dynamic>().Any() && !(Top is Login)), string.Join("\n", DeviceHook.History));
            // Single also asserts that exactly one feed exists inside the tab.
            var feed = view.Descendants().OfType<Dynamic>().Single();
            Assert.True(Until(() => !Find<Label>(feed, "footerLable").IsVisible));   // the first load is done
            TapOn(Find<View>(view, "DynamicLayout"));   // and the tab reloads
            // Gives the device loop 300 ms to process the reload started by the tap before the
            // caller inspects the feed.
            DeviceLoop.Pump(TimeSpan.FromMilliseconds(300));
            return feed;
        }

        static ListView List(Element page) => Find<ListView>(page, "listView");

        static List<DynamicMessage> Posts(Element page) => List(page).Items.Cast<DynamicMessage>().ToList();

        /// <summary>
        /// Single throws if the post is not loaded yet or appears twice, so callers first wait with
        /// Until until the id is present.
        /// </summary>
        static Cell Row(Element page, int id) => List(page).CellFor(Posts(page).Single(p => p.id == id));

        static string Text(Element cell, string name) => Find<Label>(cell, name).Text;

        static bool Shows(Element cell, string name) => Find<View>(cell, name).IsVisible;

        /// <summary>
        /// The view must implement MR.Gestures.IGestureAwareControl; otherwise the cast throws
        /// InvalidCastException.
        /// </summary>
        static void LongPress(Element view) => DeviceLoop.Run(() => ((MR.Gestures.IGestureAwareControl)view).SendLongPressing());

        // A post of the logged-in user, made through the app's DynamicClient (the feed reloads on it).
        int Publish(string content) =>
            DeviceLoop.Invoke(() => new DynamicClient().AddDynamic(ChatCache.user.id, content, "", "")).did;

        [Fact]
        public void Feed_ShowsTheCirclesPosts_PagesByTheLastId_Refreshes()
        {
            // The reading user is registered in circle 13 before any posts exist, and the author
            // posts through the API as another user.
            Register("13800000801", "secret1", 13);
            var author = Other("13800000801", "secret1");
            // ids keeps posting order, so ids[11] is the newest post and ids[0] the oldest.
            var ids = Enumerable.Range(1, 12).Select(i => Api("circledynamic/AddDynamic", author, "content", "唐山钢坯报价" + i, "imgs", "", "link", "").Value<int>("did")).ToList();
            var feed = SignIn("13800000802", 13);
            Assert.True(Until(() => Posts(feed).Count == 10));
            // The first page holds 10 posts, newest first. Range(3, 10) is 3..12, and reversed it
            // gives contents 12 down to 3, leaving posts 1 and 2 for the next page.
            Assert.Equal(Enumerable.Range(3, 10).Reverse().Select(i => "唐山钢坯报价" + i), Posts(feed).Select(p => Text(List(feed).CellFor(p), "contentLabel")));
            Assert.Equal("张三", Text(Row(feed, ids[11]), "nameLabel"));
            Assert.Equal("刚刚", Text(Row(feed, ids[11]), "createtimeLabel"));

            // Scrolling to the last item asks for the next page, which brings the two oldest posts
            // and makes 12.
            DeviceLoop.Run(() => List(feed).ScrollTo(Posts(feed).Last(), ScrollToPosition.End, false));
            Assert.True(Until(() => Posts(feed).Count == 12));
            Assert.Equal(ids.AsEnumerable().Reverse(), Posts(feed).Select(p => p.id));
            // A second scroll requests another page that comes back empty. The footer shows and
            // then hides, and the count stays at 12.
            DeviceLoop.Run(() => List(feed).ScrollTo(Posts(feed).Last(), ScrollToPosition.End, false));
            Assert.True(Until(() => Find<Label>(feed, "footerLable").IsVisible));
            Assert.True(Until(() => !Find<Label>(feed, "footerLable").IsVisible));   // the empty last page: 加载中... goes
            Assert.Equal(12, Posts(feed).Count);

            var newest = Api("circledynamic/AddDynamic", author, "content", "唐山钢坯最新报价", "imgs", "", "link", "").Value<int>("did");
            // SendRefreshing returns whether the refresh was raised. The refresh replaces the list
            // with the first page of 10, whose top item must be the post added just before.
            Assert.True(DeviceLoop.Run(() => List(feed).SendRefreshing()));
            Assert.True(Until(() => Posts(feed).Count == 10 && Posts(feed)[0].id == newest && !List(feed).IsRefreshing));
        }

        [Fact]
        public void WhenTheServerFails_TheFeedShowsTheCachedList_Once()
        {
            var feed = SignIn("13800000803", 3);
            // Circle 3 holds a single post, id 3, so the loaded list has one item.
            Assert.True(Until(() => Posts(feed).Count == 1));
            lock (Fx.Server.Store.Sync) Fx.Server.Store.UserById(ChatCache.user.id).Tokenid = "elsewhere";   // logged in on another phone
            Assert.True(DeviceLoop.Run(() => List(feed).SendRefreshing()));
            // The refresh is started while the server rejects the app's session, and the test
            // waits for it to end.
            Assert.True(Until(() => !List(feed).IsRefreshing));
            // After the failed refresh the list still holds post 3 rather than being emptied.
            Assert.Equal(new[] { 3 }, Posts(feed).Select(p => p.id));

            // A second, fresh Dynamic page also fills in; its only item must carry the same
            // content as post 3.
            var again = DeviceLoop.Run(() => new Dynamic());
            Open(() => new ContentPage { Content = again });
            Assert.True(Until(() => List(again).ItemsSource != null));
            Assert.Equal("宝鸡无缝钢管现货供应，可定尺切割。", Text(List(again).CellFor(Posts(again).Single()), "contentLabel"));
        }

        [Fact]
        public void Publish_TextImagesAndLink_KeepsTheDraft_AndTheFeedShowsThePost()
        {
            var feed = SignIn("13800000804", 14);
            // Typing and then leaving through back.png keeps the text as a draft. The reopened
            // publish page, a different instance, shows it again.
            TapText(view, "发表");
            Assert.True(Until(() => Top is DynamicPublish));
            var page = Top;
            Type(page, "ContentEditor", "天津螺纹钢现货到港");
            TapOn(page.Descendants().OfType<Image>().First(i => i.Source is FileImageSource f && f.File == "back.png"));
            Assert.True(Until(() => !(Top is DynamicPublish)));
            TapText(view, "发表");
            Assert.True(Until(() => Top is DynamicPublish && Top != page));
            page = Top;
            Assert.Equal("天津螺纹钢现货到港", Find<InputView>(page, "ContentEditor").Text);

            var picked = new[] { Png(), Png() };
            // The hook answers photo-picker requests with two file paths joined by '|' and gives
            // null to any other request. The lambda closes over the local picked, so reassigning
            // picked further down changes what later picks return.
            DeviceHook.Answer = r => r.Kind == "pickphoto" ? string.Join("|", picked) : null;
            TapOn(Find<Image>(page, "Grid00img"));
            // The toast reports both uploads. The first two slots then show the uploaded URLs, and
            // the third slot's parent becomes visible for the next pick.
            Toasted("上传成功2张");
            var shown = new[] { "Grid00img", "Grid01img" }.Select(n => ((UriImageSource)Find<Image>(page, n).Source).Uri.ToString()).ToList();
            Assert.True(Find<Image>(page, "Grid02img").Parent is View next && next.IsVisible);
            Type(page, "LinkEntry", "www.example.com/tj");
            Click(page, "AddDynamciBut");
            Toasted("发布动态成功");
            Assert.True(Until(() => !(Top is DynamicPublish)));

            var post = Fx.Server.Store.Data.Posts.Single(p => p.Uid == ChatCache.user.id);
            Assert.Equal(("天津螺纹钢现货到港", "www.example.com/tj", 14), (post.Content, post.Link, post.Cid));
            // Imgs stores one "small,big" pair per picture, with pairs joined by '|'. The first
            // part of each pair matches the URL shown in the publish grid, in the same order.
            Assert.Equal(shown, post.Imgs.Split('|').Select(i => i.Split(',')[0]));
            // 0xFF 0xD8 is the JPEG start-of-image marker. It is checked on the big copy of the
            // second picture.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, new HttpClient().GetByteArrayAsync(post.Imgs.Split('|')[1].Split(',')[1]).Result.Take(2));   // made smaller as a JPEG
            // The feed row for the new post shows the link layout, and its grid holds the same
            // picture URLs as the publish page.
            Assert.True(Until(() => Posts(feed).Any(p => p.id == post.Id)));
            var cell = Row(feed, post.Id);
            Assert.True(Shows(cell, "linkLayout"));
            Assert.Equal(shown, Find<Grid>(cell, "grid").Children.Cast<FFImageLoading.Forms.CachedImage>().Select(i => ((UriImageSource)i.Source).Uri.ToString()));
            // A successful publish leaves no draft in DynamicDataCache.
            Assert.Empty(new DynamicDataCache().GetPubilsh());

            TapText(view, "发表");   // the next post: a picture deleted in the viewer stays out of it
            Assert.True(Until(() => Top is DynamicPublish && Top != page));
            page = Top;
            Type(page, "ContentEditor", "天津线材现货到港");
            picked = new[] { Png(), Png() };
            TapOn(Find<Image>(page, "Grid00img"));
            // Waits until the second slot holds an uploaded picture and records its URL as the one
            // to keep.
            Assert.True(Until(() => Find<Image>(page, "Grid01img").Source is UriImageSource));
            var kept = ((UriImageSource)Find<Image>(page, "Grid01img").Source).Uri.ToString();
            // With a picture already in the first slot, tapping it opens the viewer instead of the
            // picker. Deleting there and going back returns to the same publish page.
            TapOn(Find<Image>(page, "Grid00img"));
            Assert.True(Until(() => Top is PreViewImage));
            TapText(Top, "删除");
            TapText(Top, "back.png");
            Assert.True(Until(() => Top == page));
            Click(page, "AddDynamciBut");
            Assert.True(Until(() => !(Top is DynamicPublish)));
            // Only the kept picture reaches the server, as a single pair.
            Assert.Equal(new[] { kept }, Fx.Server.Store.Data.Posts.Single(p => p.Content == "天津线材现货到港").Imgs.Split('|').Select(i => i.Split(',')[0]));
        }

        [Fact]
        public void Publish_AsksForText_AndACorrectLink_AndCutsAt140()
        {
            SignIn("13800000805", 14);
            // Clears any draft so the editor starts empty and the empty-content check can fire.
            new DynamicDataCache().ClearPublish();
            TapText(view, "发表");
            Assert.True(Until(() => Top is DynamicPublish));
            var page = Top;
            Click(page, "AddDynamciBut");
            Toasted("请输入内容");
            // Typing 150 characters raises the limit toast, and the editor keeps only the first
            // 140.
            Type(page, "ContentEditor", new string('钢', 150));
            Toasted("发布动态文字不能超140字");
            Assert.Equal(140, Find<InputView>(page, "ContentEditor").Text.Length);
            Type(page, "LinkEntry", "不是链接");
            // With valid text but a malformed link, publishing is refused: the page stays on top
            // and the server stores no post for the user.
            Click(page, "AddDynamciBut");
            Toasted("请输入正确的链接");
            Assert.Same(page, Top);
            Assert.DoesNotContain(Fx.Server.Store.Data.Posts, p => p.Uid == ChatCache.user.id);
        }

        [Fact]
        public void PublishAPictureOfAPhotoSet()
        {
            SignIn("13800000806", 15);
            new DynamicDataCache().ClearPublish();
            // Opens the photo set for news item 5 and waits until its indicator reads 1/3, meaning
            // the carousel has loaded.
            var imgs = Open(DeviceLoop.Run(() => new NewsImgs { BindingContext = new NewsBindContentModel { item = new NewsListItem { id = 5 }, tid = 0 } }));
            var images = Find<CarouselView.FormsPlugin.Abstractions.CarouselViewControl>(imgs, "imagesListCarousel");
            Assert.True(Until(() => Find<Label>(imgs, "indexLabel").Text == "1/3"));
            // A long press on the carousel image offers 发表动态, which opens the publish page already
            // holding that picture.
            LongPress(Find<MR.Gestures.Image>(images.Content, "img"));
            TapText(imgs, "发表动态");
            Assert.True(Until(() => Top is DynamicPublish));
            var page = Top;
            var url = ((UriImageSource)Find<Image>(page, "Grid00img").Source).Uri.ToString();
            Type(page, "ContentEditor", "智能车间");
            Click(page, "AddDynamciBut");
            Toasted("发布动态成功");
            // A picture taken from a photo set is stored as one pair whose small and big parts are
            // the same URL, with no '|' separator.
            Assert.Equal(url + "," + url, Fx.Server.Store.Data.Posts.Single(p => p.Uid == ChatCache.user.id).Imgs);
        }

        [Fact]
        public void PublishTheQuoteSheetPicture_UploadsItsFile()
        {
            SignIn("13800000814", 16);
            new DynamicDataCache().ClearPublish();
            var file = Png();
            // A string file path as BindingContext makes the page upload that file into the first
            // slot.
            var page = Open(() => new DynamicPublish { BindingContext = file });   // as the quote preview passes its picture
            Assert.True(Until(() => Find<Image>(page, "Grid00img").Source is UriImageSource));
            Type(page, "ContentEditor", "今日报价单");
            Click(page, "AddDynamciBut");
            Toasted("发布动态成功");
            // With one picture, the second comma-separated part of Imgs is the big URL.
            var big = Fx.Server.Store.Data.Posts.Single(p => p.Uid == ChatCache.user.id).Imgs.Split(',')[1];
            // Its bytes equal the source file's bytes, so this picture is uploaded unchanged,
            // unlike the re-encoded picks checked above.
            Assert.Equal(System.IO.File.ReadAllBytes(file), new HttpClient().GetByteArrayAsync(big).Result);
        }

        [Fact]
        public void LikeAndUnlike_InTheFeed()
        {
            var feed = SignIn("13800000807", 1);
            Assert.True(Until(() => Posts(feed).Any(p => p.id == 1)));
            var cell = Row(feed, 1);
            // Post 1 starts with two likes. The user's like adds their name at the end of the
            // list, and unliking restores both the count and the names.
            Assert.Equal(("2", "李秀梅,赵海"), (Text(cell, "zanCountLabel"), Text(cell, "zanlistNameLabel")));
            Assert.False(Shows(cell, "LikeimgFull"));
            TapOn(Find<View>(cell, "zanLayout"));
            Assert.True(Until(() => Shows(cell, "LikeimgFull")));
            Assert.Equal(("3", "李秀梅,赵海,张三"), (Text(cell, "zanCountLabel"), Text(cell, "zanlistNameLabel")));
            // The server store gets a praise row for post 1 and this user on like, and loses it on
            // unlike.
            Assert.Contains(Fx.Server.Store.Data.Praises, z => z.Did == 1 && z.Uid == ChatCache.user.id);
            TapOn(Find<View>(cell, "zanLayout"));
            Assert.True(Until(() => !Shows(cell, "LikeimgFull")));
            Assert.Equal(("2", "李秀梅,赵海"), (Text(cell, "zanCountLabel"), Text(cell, "zanlistNameLabel")));
            Assert.DoesNotContain(Fx.Server.Store.Data.Praises, z => z.Did == 1 && z.Uid == ChatCache.user.id);
        }

        [Fact]
        public void DeleteOnesOwnPost_TheOthersHaveNoDelete()
        {
            var feed = SignIn("13800000808", 1);
            var mine = Publish("兰州线材到货");
            Assert.True(Until(() => Posts(feed).Any(p => p.id == mine)));
            // Posts 1 and 2 belong to other users, so their delete buttons stay hidden. Only the
            // user's own post shows one.
            Assert.False(Shows(Row(feed, 1), "DelteLayout"));
            Assert.False(Shows(Row(feed, 2), "DelteLayout"));
            // Every alert is answered with the 删除 button, which confirms the deletion.
            DeviceHook.Answer = r => r.Kind == "alert" ? "删除" : null;
            TapOn(Find<View>(Row(feed, mine), "DelteLayout"));
            Assert.True(Until(() => !Posts(feed).Any(p => p.id == mine)));
            Assert.Equal("是否删除动态", DeviceHook.History.Last(r => r.Kind == "alert").Message);
            // The server marks the post deleted with Isdel = 1 rather than removing the row.
            Assert.Equal(1, Fx.Server.Store.Data.Posts.Single(p => p.Id == mine).Isdel);
        }

        [Fact]
        public void AUsersPosts_FromTheirProfile_WithTheEmptyListMessages()
        {
            var feed = SignIn("13800000809", 1);
            Assert.True(Until(() => Posts(feed).Any(p => p.id == 1)));
            // Tapping the author's avatar opens their info page, and its 动态 entry opens their
            // personal list with one post.
            TapOn(Find<View>(Row(feed, 1), "touXimg"));
            Assert.True(Until(() => Top is ChatOtherInfo));
            TapText(Top, "动态");
            Assert.True(Until(() => Top is DynamicPersonal && Posts(Top).Count == 1));
            var page = Top;
            Assert.Equal(("王建国", "13900000101"), (Find<Label>(page, "NameLabel").Text, Find<Label>(page, "MobileLabel").Text));
            // The list holds only one post, so the end-of-list toast appears at once.
            Toasted("没有更多动态!");
            var cell = List(page).CellFor(Posts(page)[0]);
            // Tapping the third grid child opens a single viewer at index 3/3. It is popped before
            // the like is tested.
            TapOn(Find<Grid>(cell, "grid").Children[2]);
            Assert.True(Until(() => Top is PreViewImage && Find<Label>(Top, "indexLabel").Text == "3/3"));
            Assert.Single(Nav.NavigationStack.OfType<PreViewImage>());
            DeviceLoop.Invoke(() => Nav.PopAsync());
            TapOn(Find<View>(cell, "zanLayout"));
            Assert.True(Until(() => Shows(cell, "LikeimgFull")));
            Assert.Equal("3", Text(cell, "zanCountLabel"));
            // The store is read under its Sync lock because the app's like request may still be
            // writing to it while Until polls.
            Assert.True(Until(() => { lock (Fx.Server.Store.Sync) return Fx.Server.Store.Data.Praises.Any(z => z.Did == 1 && z.Uid == ChatCache.user.id); }));
            TapOn(Find<View>(cell, "zanLayout"));
            Assert.True(Until(() => { lock (Fx.Server.Store.Sync) return !Fx.Server.Store.Data.Praises.Any(z => z.Did == 1 && z.Uid == ChatCache.user.id); }));

            // The user's own empty list and another user's empty list each show a different toast.
            Open(() => new DynamicPersonal { BindingContext = ChatCache.user.id });
            Toasted("您还没有发表过动态!");
            Register("13800000810", "secret1", 1);
            Open(() => new DynamicPersonal { BindingContext = Fx.Server.Store.UserByMobile("13800000810").Id });
            Toasted("该朋友很懒，还没有发表过动态!");
        }

        [Fact]
        public void ALikeNotice_OpensTheNoticesAndThePost()
        {
            var feed = SignIn("13800000811", 2);
            var mine = Publish("西安不锈钢板材求购");
            var liker = Other("13900000102");
            // The like and unlike go through the API as another user. The unliked post still
            // produces one notice, which shows after a refresh.
            Api("circledynamic/AddDunamicPraise", liker, "uid", liker.Item1.ToString(), "cid", mine.ToString());
            Api("circledynamic/DelDunamicPraise", liker, "cid", mine.ToString());
            Assert.True(Until(() => Posts(feed).Any(p => p.id == mine)));
            Assert.True(DeviceLoop.Run(() => List(feed).SendRefreshing()));
            Assert.True(Until(() => Find<View>(feed, "TipsLayout").IsVisible));
            Assert.Equal("1条消息", Find<Label>(feed, "MsgCount").Text);
            TapOn(Find<View>(feed, "TipsLayout"));
            Assert.True(Until(() => Top is DynamicMsg && List(Top).Items.Count == 1));
            var notices = Top;
            var row = List(notices).TemplatedItems[0];
            Assert.Equal(("李秀梅", "西安不锈钢板材求购"), (Text(row, "nameLabel"), Text(row, "ContentLabel")));
            Assert.Equal("woman_white.png", ((FileImageSource)Find<Image>(row, "touximg").Source).File);
            // Opening the notice list marks that notice as read on the server.
            Assert.True(Until(() => { lock (Fx.Server.Store.Sync) return Fx.Server.Store.Data.PostNotices.Single(n => n.Did == mine).Read; }));

            TapItem(List(notices), List(notices).Items[0]);
            Assert.True(Until(() => Top is DynamicMsgDetail));
            var detail = Top;
            // The post has no likes now, so the count label's text is null.
            Assert.Equal(("西安不锈钢板材求购", null), (Text(detail, "contentLabel"), Text(detail, "zanCountLabel")));
            int starts = 0;
            // The handler increments starts; the assertion below expects it never to run during
            // this flow.
            GM.Chat_Start.Sub(this, _ => starts++);
            TapOn(Find<View>(detail, "zanLayout"));
            Assert.True(Until(() => Find<Image>(detail, "LikeimgFull").IsVisible));
            Assert.Equal(("1", "张三"), (Text(detail, "zanCountLabel"), Text(detail, "zanlistNameLabel")));
            // A like made on the detail page also shows in the feed row once the feed reloads.
            Assert.True(Until(() => Text(Row(feed, mine), "zanCountLabel") == "1"));   // the feed reloads with the like
            Assert.Equal(0, starts);   // and the chat goes on (no second 圈子 tab)
            TapOn(detail.Descendants().OfType<Image>().First(i => ((FileImageSource)i.Source).File == "back.png"));
            Assert.True(Until(() => Nav.NavigationStack.Count == 1));   // the emptied notice list closes too
        }

        [Fact]
        public void TheLinkAndThePicturesOfAPost()
        {
            var feed = SignIn("13800000812", 1);
            Assert.True(Until(() => Posts(feed).Any(p => p.id == 2)));
            TapText(Row(feed, 2), "www.example.com/steel/304");
            Assert.True(Until(() => Top is DynamicLinkPage));
            Assert.Equal("http://www.example.com/steel/304", ((WebView)((ContentPage)Top).Content).CurrentUrl);
            DeviceLoop.Invoke(() => Nav.PopAsync());

            var pictures = Find<Grid>(Row(feed, 1), "grid").Children;
            // Tapping the second picture of post 1 opens a single viewer at 2/3, holding all three
            // pictures of the post in order.
            TapOn(pictures[1]);
            Assert.True(Until(() => Top is PreViewImage));
            Assert.Single(Nav.NavigationStack.OfType<PreViewImage>());
            Assert.Equal("2/3", Find<Label>(Top, "indexLabel").Text);
            var shown = Find<CarouselView.FormsPlugin.Abstractions.CarouselViewControl>(Top, "imagesListCarousel").ItemsSource.Cast<TuJi>();
            Assert.Equal(Enumerable.Range(1, 3).Select(i => "http://news.example/static/images/post_" + i + ".png"), shown.Select(t => t.url));
            // When viewing another user's post pictures, the viewer's delete control stays hidden.
            Assert.False(Find<View>(Top, "delLayout").IsVisible);
        }

        [Fact]
        public void LongPressAPost_CopyForwardCollect()
        {
            var feed = SignIn("13800000813", 1);
            Assert.True(Until(() => Posts(feed).Any(p => p.id == 2)));
            // The full content, including its link text, is what copy, collect and forward all
            // carry.
            var text = "304不锈钢冷轧卷板到货一批，规格齐全，价格优惠。 www.example.com/steel/304";
            var content = Find<Label>(Row(feed, 2), "contentLabel");

            LongPress(content);
            // Each long press opens one popup menu, and choosing an entry closes it.
            TapText(PopupNavigation.PopupStack.Single(), "复制");
            Toasted("内容已复制到粘贴版");
            // The copy goes through DeviceHook as a clipboard request, with the text in its Title.
            Assert.Contains(DeviceHook.History, r => r.Kind == "clipboard" && r.Title == text);

            LongPress(content);
            TapText(PopupNavigation.PopupStack.Single(), "收藏");
            Toasted("收藏成功");
            var saved = Fx.Server.Store.Data.Collects.Single(c => c.Uid == ChatCache.user.id);
            Assert.Equal((20, text), (saved.Type, saved.Content));

            LongPress(content);
            TapText(PopupNavigation.PopupStack.Single(), "转发");
            Assert.True(Until(() => Top is Multiselect));
            // Forwarding opens Multiselect bound to a chat text message carrying the post's full
            // content, and by then the popup stack is empty.
            Assert.Equal((text, ContentType.Chat_Text), (((ChatMessage)Top.BindingContext).Content, ((ChatMessage)Top.BindingContext).ContentType));
            Assert.Empty(PopupNavigation.PopupStack);
        }
    }
}

/*
 * Covers the 我的 tab and the pages it opens: profile fields, mills and products, avatar, feedback,
 * collections, collected enterprise cards, circles, invites, settings, password and phone changes,
 * logging out and the FAQ page. My() puts a new MyView on the root page. LoggedIn registers a user
 * with circles 1 and 2, logs in through the view's gate and waits until the view shows the
 * profile. Enter opens an entry and returns the page it pushes. Tests seed or check state in the
 * store under Fx.Server, often taking its Sync lock. ChatCache.user is checked alongside, to
 * confirm that the app's copy of the user follows the server.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using ellavio.Logic;
using ellavio.Logic.Utility;
using ellavio.Model;
using ellavio.Model.Chat;
using ellavio.Model.Server;
using ellavio.Model.Tool;
using ellavio.Pages.My;
using ellavio.Pages.RegLogin;
using Xamarin.Forms;
using Xunit;

namespace ellavio.Tests
{
    public class MyTests : AppTest
    {
        public MyTests(AppFixture fx) : base(fx) { }

        // The 我的 tab as MainPage hosts it: MyView on the root page.
        MyView My()
        {
            var view = DeviceLoop.Run(() => new MyView());
            // Putting the view on the root page's Content rebuilds the tab from scratch on every
            // call, which the tests rely on to see a freshly loaded view.
            DeviceLoop.Run(() => ((ContentPage)Nav.NavigationStack[0]).Content = view);
            return view;
        }

        // A registered user with circles, logged in from the 我的 tab (its gate opens Login); MyView shows who it is.
        MyView LoggedIn(string mobile, string password = "secret1")
        {
            // Circles 1 and 2 are given here. The circle tests start from exactly these two.
            Register(mobile, password, 1, 2);
            var my = My();
            LogIn(mobile, password, Enter<Login>(my, "登录/注册"));
            // Login is complete only when the stack is back to the root alone and the view shows
            // the registered name and short company.
            Assert.True(Until(() => Nav.NavigationStack.Count == 1 && Find<Label>(my, "name").Text == "张三" && Find<Label>(my, "shortCompany").Text == "示例钢贸"),
                string.Join("\n", DeviceHook.History));
            return my;
        }

        // An entry of MyView (by the x:Name of its tap, or its text) and the page it opens.
        T Enter<T>(Element from, string entry) where T : Page
        {
            // FindByName finds an x:Name. If that name belongs to a TapGestureRecognizer it is
            // tapped; otherwise the string is taken as visible text.
            if (from.FindByName(entry) is TapGestureRecognizer) Tap(from, entry); else TapText(from, entry);
            Assert.True(Until(() => Top is T), Top.GetType().Name + "\n" + string.Join("\n", DeviceHook.History));
            return (T)Top;
        }

        // MyCoterie's search: once the circles are loaded, type the key and tap the circle found.
        void SearchAndTapCircle(Page coterie, string key, int id)
        {
            // Only history records added after this point count, so a "dismiss" from an earlier
            // load cannot end the wait too soon.
            int loaded = DeviceHook.History.Count;
            Click(coterie, "输入圈子中文名称或者拼音");
            Assert.True(Until(() => Top is MyCoterieSearch && DeviceHook.History.Skip(loaded).Any(r => r.Kind == "dismiss")));
            Type(Top, "searchText", key);
            var found = Find<ListView>(Top, "circlelist");
            // The circle is chosen by id among the search results, and its updateCircle gesture is
            // tapped.
            Tap(found.CellFor(found.Items.Cast<ServerCircle>().Single(c => c.id == id)), "updateCircle");
        }

        [Fact]
        public void EditMillsAndTrades_SelectSearchAndDeselect_StoredWithTheirNames()
        {
            var info = Enter<MyModifyInfo>(LoggedIn("13900000901"), "个人资料");
            Tap(info, "steel");
            Assert.True(Until(() => Top is Select && Find<ListView>(Top, "GroupedView").ItemsSource != null));
            var select = Top;
            var groups = Find<ListView>(select, "GroupedView");
            var slist = (List<ServerMultiSelectCurrency>)groups.ItemsSource;
            // The new user has no mills yet, so group 0 starts empty.
            Assert.Empty(slist[0]);
            Tap(select, "ok");
            Toasted("请选择钢厂");
            Type(select, "content", "lg");
            // The filter "lg" narrows the candidates to a single mill.
            Assert.Equal(new[] { "龙钢" }, slist[1].Select(m => m.name));
            Tap(groups.CellFor(slist[1][0]), "row");
            Type(select, "content", "宝");
            // With the filter "宝", the first candidate is picked, and it is later removed from
            // group 0 with its close button.
            Tap(groups.CellFor(slist[1][0]), "row");
            Type(select, "content", "");
            Tap(groups.CellFor(slist[1].Single(m => m.name == "沙钢")), "row");
            Tap(groups.CellFor(slist[0].Single(m => m.name == "宝钢")), "close");
            // Group 0 keeps the order of choosing, with the removed mill gone.
            Assert.Equal(new[] { "龙钢", "沙钢" }, slist[0].Select(m => m.name));
            Tap(select, "ok");
            Toasted("钢厂修改成功");
            Assert.True(Until(() => Top == info && Find<Label>(info, "stnameLabel").Text == "龙钢、沙钢"));

            Tap(info, "sname");
            Assert.True(Until(() => Top is Select && Find<ListView>(Top, "GroupedView").ItemsSource != null));
            select = Top;
            groups = Find<ListView>(select, "GroupedView");
            slist = (List<ServerMultiSelectCurrency>)groups.ItemsSource;
            Type(select, "content", "luowen");
            Tap(groups.CellFor(slist[1].Single()), "row");
            Tap(select, "ok");
            Toasted("品名修改成功");
            Assert.True(Until(() => Top == info && Find<Label>(info, "snameLabel").Text == "螺纹钢"));
            var user = Fx.Server.Store.UserByMobile("13900000901");
            // The server stores the ids comma-joined and the names joined with "、", both in the
            // order of choosing.
            Assert.Equal(("1,4", "龙钢、沙钢", "1", "螺纹钢"), (user.Stids, user.Stname, user.Sids, user.Sname));
            // The app's cached user gets the same ids.
            Assert.Equal(("1,4", "1"), (ChatCache.user.stids, ChatCache.user.sids));
        }

        [Fact]
        public void ChangeAvatar_FromTheGallery_UploadedShownAndKept()
        {
            var my = LoggedIn("13900001001");
            var info = Enter<MyModifyInfo>(my, "个人资料");
            var picked = Png();
            DeviceHook.Answer = r => r.Kind == "actionsheet" ? "相册" : r.Kind == "pickphoto" ? picked : null;
            TapView(Find<Image>(info, "avatarimg"));
            var user = Fx.Server.Store.UserByMobile("13900001001");
            // Until polls the server user and ChatCache.user together, so the upload and the app's
            // copy are checked to agree.
            Assert.True(Until(() => user.Img.Contains("ywg_user") && ChatCache.user.img == user.Img), string.Join("\n", DeviceHook.History));
            foreach (var shown in new Element[] { info, my })
                Assert.True(Until(() => (Find<Image>(shown, "avatarimg").Source as UriImageSource)?.Uri.ToString() == user.Img.Split(',')[0]));
            var jpeg = new HttpClient().GetByteArrayAsync(user.Img.Split(',')[1]).Result;
            // The first two bytes FF D8 are the JPEG start marker, so the second image is JPEG
            // even though the picked file came from Png().
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, jpeg.Take(2));
        }

        [Fact]
        public void FeedbackImages_PickedUploadedPreviewDelete_SentWithTheText()
        {
            var my = LoggedIn("13900001302");
            foreach (int n in new[] { 3, 2 })   // the second page after the first was sent: its deletion reaches it alone
            {
                var page = Enter<MyFeedback>(my, "feedback");
                var picked = Enumerable.Range(0, n).Select(_ => Png()).ToArray();
                DeviceHook.Answer = r => r.Kind == "pickphoto" ? string.Join("|", picked) : null;
                // The first tile opens the picker, which answers with all n paths joined by '|'.
                TapView((View)Find<Image>(page, "Grid00img").Parent);
                Toasted("上传成功" + n + "张");
                // The tile past the last picture is shown once n are uploaded.
                Assert.True(((View)Find<Image>(page, "Grid0" + n + "img").Parent).IsVisible);
                var shown = Enumerable.Range(0, n).Select(i => ((UriImageSource)Find<Image>(page, "Grid0" + i + "img").Source).Uri.ToString()).ToList();

                // Tapping the second tile opens its preview, where "del" removes it.
                TapView((View)Find<Image>(page, "Grid01img").Parent);
                Assert.True(Until(() => Top is Pages.Dynamic.PreViewImage));
                Tap(Top, "del");
                TapText(Top, "back.png");
                Assert.True(Until(() => Top == page), string.Join("\n", DeviceHook.History));
                Assert.False(((View)Find<Image>(page, "Grid0" + n + "img").Parent).IsVisible);
                // After removing index 1, the remaining URLs shift left to fill tiles 0 to n-2.
                shown.RemoveAt(1);
                Assert.Equal(shown, Enumerable.Range(0, n - 1).Select(i => ((UriImageSource)Find<Image>(page, "Grid0" + i + "img").Source).Uri.ToString()));

                // The count before sending is what the wait below compares against.
                int sent = Fx.Server.Store.Data.Feedbacks.Count;
                Type(page, "ContentEditor", "图片里是报价单的错位");
                TapText(page, "提交");
                Toasted("反馈成功");
                Assert.True(Until(() => Fx.Server.Store.Data.Feedbacks.Count > sent && Top != page));
                var stored = Fx.Server.Store.Data.Feedbacks.Last();
                // Each stored image is its URL repeated as "url,url".
                Assert.Equal(shown.Select(u => u + "," + u), stored.Imgs);
            }
        }

        // A collection of the user, kept by the server.
        void Collected(int type, int linkid, string name)
        {
            // The next Id is 1 for an empty list, otherwise the highest Id plus 1. The row belongs
            // to the signed-in user and carries a fixed Ctime.
            lock (Fx.Server.Store.Sync)
            {
                var rows = Fx.Server.Store.Data.Collects;
                rows.Add(new EllavioServer.Collect { Id = rows.Count == 0 ? 1 : rows.Max(x => x.Id) + 1, Uid = ChatCache.user.id, Type = type, Linkid = linkid, Name = name, Content = name, Ctime = 1716174000 });
            }
        }

        /// <summary>
        /// Pops the page on top, back to whatever opened it.
        /// </summary>
        void Back() => DeviceLoop.Run(() => Nav.PopAsync());

        [Fact]
        public void Collections_PagedOpenByTypeDeleteWithTheConfirm()
        {
            var my = LoggedIn("13900001102");
            for (int i = 1; i <= 9; i++) Collected(20, 0, "文字收藏" + i);
            Collected(3, 23, "晚间播报：明日钢价预测");
            Collected(2, 5, "图集：走进现代化钢厂的智能车间");
            Collected(1, 1, "螺纹钢期货午后拉涨，现货成交明显放量");
            Collected(20, 0, "沙钢 螺纹钢 3900 现货");
            var page = Enter<MyCollection>(my, "收藏");
            var list = Find<ListView>(page, "listview");
            Assert.True(Until(() => list.Items.Count == 13), string.Join("\n", DeviceHook.History));
            var items = list.Items.Cast<Collect>().ToList();
            Assert.Equal("文字收藏1", items[12].name);
            // Ctime is shown as the local date in yyyy-MM-dd form.
            Assert.Equal(System.DateTimeOffset.FromUnixTimeSeconds(1716174000).LocalDateTime.ToString("yyyy-MM-dd"), items[0].ctime);
            Assert.IsType<Pages.My.ListCell.TxtCollectionCell>(list.CellFor(items[0]));
            // items[2] is the type 2 collection, labelled "图集".
            Assert.Equal("图集", Find<Label>(list.CellFor(items[2]), "typeLabel").Text);

            // The pages map by type: 20 opens ChatTxt, 1 opens DefaultPage, 2 opens NewsImgs and 3
            // opens VoiceDetailPage.
            foreach (var (item, opens) in new (Collect, System.Type)[] { (items[0], typeof(Pages.Chat.ChatTxt)), (items[1], typeof(Pages.News.NewsPage.DefaultPage)),
                (items[2], typeof(Pages.News.NewsPage.NewsImgs)), (items[3], typeof(Pages.News.NewsPage.VoiceDetailPage)) })
            {
                TapItem(list, item);
                Assert.True(Until(() => Top.GetType() == opens), Top.GetType().Name);
                Back();
                Assert.True(Until(() => Top == page));
            }

            DeviceHook.Answer = r => r.Kind == "alert" ? "删除" : null;
            foreach (var item in new[] { items[0], items[2] })
            {
                // The delete control is taken to be the first view in the cell that has any
                // gesture recognizer.
                TapView(list.CellFor(item).Descendants().OfType<View>().First(v => v.GestureRecognizers.Any()));
                Assert.True(Until(() => !list.Items.Contains(item)));
            }
            Assert.Equal(2, Shown("toast").Count(t => t == "删除收藏成功"));
            // Thirteen seeded minus two deleted leaves 11 for this user.
            lock (Fx.Server.Store.Sync) Assert.Equal(11, Fx.Server.Store.Data.Collects.Count(c => c.Uid == ChatCache.user.id));
        }

        [Fact]
        public void CollectionSearch_EmptyKeyNoneFoundOpenAndDelete_TheListFollows()
        {
            var my = LoggedIn("13900001103");
            Collected(20, 0, "沙钢 螺纹钢 3900 现货");
            Collected(20, 0, "龙钢 盘螺 4100");
            var page = Enter<MyCollection>(my, "收藏");
            var list = Find<ListView>(page, "listview");
            Assert.True(Until(() => list.Items.Count == 2));
            Click(page, "search_Button");
            Assert.True(Until(() => Top is MyCollectionSearch));
            var search = Top;
            var found = Find<ListView>(search, "listview");
            TapText(search, "确定");
            Toasted("请输入关键词");
            Type(search, "search", "不锈钢");
            TapText(search, "确定");
            Toasted("没有相关收藏数据！");
            Type(search, "search", "盘螺");
            TapText(search, "确定");
            Assert.True(Until(() => found.Items.Count == 1));
            TapItem(found, found.Items[0]);
            // The opened ChatTxt shows the collected text in clabel.
            Assert.True(Until(() => Top is Pages.Chat.ChatTxt && Find<Label>(Top, "clabel").Text == "龙钢 盘螺 4100"));
            Back();
            Assert.True(Until(() => Top == search));

            DeviceHook.Answer = r => r.Kind == "alert" ? "删除" : null;
            TapView(found.CellFor(found.Items[0]).Descendants().OfType<View>().First(v => v.GestureRecognizers.Any()));
            Assert.True(Until(() => found.Items.Count == 0));
            Back();
            // Back on the collection, only the undeleted item remains.
            Assert.True(Until(() => Top == page && list.Items.Count == 1));
            Assert.Equal("沙钢 螺纹钢 3900 现货", list.Items.Cast<Collect>().Single().name);
        }

        [Fact]
        public void EnterpriseTab_CallDeleteAndSearch()
        {
            var my = LoggedIn("13900001104");
            // Ctime equals the card id, so the list, newest first, shows cards 4, 3 and 1 in that
            // order.
            lock (Fx.Server.Store.Sync)
                foreach (var id in new[] { 1, 3, 4 })
                    Fx.Server.Store.Data.CardCollects.Add(new EllavioServer.CardCollect { Uid = ChatCache.user.id, CardId = id, Ctime = id });
            var page = Enter<MyCollection>(my, "收藏");
            TapText(page, "钢企名录");
            var list = Find<ListView>(page, "Entdirlistview");
            // The 钢企名录 tab swaps the visible list.
            Assert.True(list.IsVisible && !Find<ListView>(page, "listview").IsVisible);
            Assert.True(Until(() => list.Items.Count == 3));
            var cards = list.Items.Cast<Entdir>().ToList();
            Assert.Equal(new[] { "高新钢铁贸易有限公司", "曲江钢铁贸易有限公司", "秦岭钢铁贸易有限公司" }, cards.Select(c => c.cname));

            // cards[0] has a single number, which is dialled directly.
            TapText(list.CellFor(cards[0]), "tell_y.png");
            Assert.Contains(DeviceHook.History, r => r.Kind == "openuri" && r.Title == "tel:13991000004");
            TapText(list.CellFor(cards[1]), "tell_y.png");
            // cards[1] has several numbers, so a CallPopupPage opens. It is closed again here.
            Assert.True(Until(() => Rg.Plugins.Popup.Services.PopupNavigation.PopupStack.LastOrDefault() is Pages.tool.entdir.CallPopupPage));
            DeviceLoop.Run(() => Rg.Plugins.Popup.Services.PopupNavigation.PopAsync());

            DeviceHook.Answer = r => r.Kind == "alert" ? "删除" : null;
            TapText(list.CellFor(cards[1]), "del.png");
            Assert.True(Until(() => list.Items.Count == 2));
            // After deleting card 3, the two left are renumbered 1 and 2.
            Assert.Equal(new[] { (1, "高新钢铁贸易有限公司"), (2, "秦岭钢铁贸易有限公司") }, list.Items.Cast<Entdir>().Select(c => (c.index, c.cname)));
            lock (Fx.Server.Store.Sync) Assert.DoesNotContain(Fx.Server.Store.Data.CardCollects, x => x.Uid == ChatCache.user.id && x.CardId == 3);

            Click(page, "search_Button");
            Assert.True(Until(() => Top is Pages.tool.entdir.EntdirCollectionSearch));
        }

        [Fact]
        public void MyView_Gate_LoggedOutOpensLogin_WithoutCirclesPerfectInfo()
        {
            var my = My();
            Assert.Equal("登录/注册", Find<Label>(my, "name").Text);
            var login = Enter<Login>(my, "收藏");
            // This user is registered without circles, unlike in LoggedIn.
            Register("13900000401", "secret1");
            LogIn("13900000401", "secret1", login);
            Assert.True(Until(() => Top is PerfectInfo));
            DeviceLoop.Run(() => Nav.PopToRootAsync()); // the app was closed on 完善信息 and opened again
            my = My();
            Assert.True(Until(() => Find<Label>(my, "name").Text == "点击完善资料"));
            Enter<PerfectInfo>(my, "updatepwd");
        }

        [Fact]
        public void MyView_DynamicAndContract_OpenTheirPages()
        {
            var my = LoggedIn("13900000402");
            lock (Fx.Server.Store.Sync)
            {
                var posts = Fx.Server.Store.Data.Posts;
                // The new post takes the highest existing Id plus 1, with circle 1 and a fixed
                // time.
                posts.Add(new EllavioServer.Post { Id = posts.Max(p => p.Id) + 1, Uid = ChatCache.user.id, Cid = 1, Content = "今日到货龙钢螺纹", Ctime = 1716174000 });
            }
            var personal = Enter<Pages.Dynamic.myDynamic.DynamicPersonal>(my, "动态");
            Assert.Equal(ChatCache.user.id, personal.BindingContext);
            var list = Find<ListView>(personal, "listView");
            // The page shows the user's mobile and only this one post.
            Assert.True(Until(() => Find<Label>(personal, "MobileLabel").Text == "13900000402" && list.Items.Count == 1));
            Assert.Equal("今日到货龙钢螺纹", ((Model.Dynamic.DynamicMessage)list.Items[0]).content);
            Back();
            Assert.True(Until(() => Nav.NavigationStack.Count == 1));
            Enter<Pages.tool.agreement.AgreeMantMain>(my, "合同");
        }

        [Fact]
        public void ChangePassword_TheNewOneLogsIn()
        {
            var page = Enter<MyModifyPwd>(LoggedIn("13900000501", "oldpass1"), "updatepwd");
            Type(page, "oldpass", "oldpass1");
            Type(page, "newpass", "newpass1");
            Type(page, "newpass1", "newpass1");
            Click(page, "next_button");
            Toasted("修改成功");
            Assert.True(Until(() => Nav.NavigationStack.Count == 1));

            // Logging in with the old password now fails with "密码错误".
            LogIn("13900000501", "oldpass1");
            Toasted("密码错误");
            Tap(Top, "back");
            LogIn("13900000501", "newpass1");
            Assert.True(Until(() => Nav.NavigationStack.Count == 1));
        }

        [Fact]
        public void ChangePassword_WrongOldOrDifferingPasswords_AreRefused()
        {
            var page = Enter<MyModifyPwd>(LoggedIn("13900000502", "oldpass2"), "updatepwd");
            Type(page, "oldpass", "oldpass2");
            Type(page, "newpass", "newpass2");
            Type(page, "newpass1", "newpass3");
            Click(page, "next_button");
            Toasted("两次输入的密码不一致");
            Type(page, "oldpass", "wrongold");
            Type(page, "newpass1", "newpass2");
            Click(page, "next_button");
            Toasted("旧密码错误");
            Assert.True(Find<Button>(page, "next_button").IsEnabled);
            Assert.Same(page, Top);
        }

        [Fact]
        public void ChangePhone_InTwoSteps_TheNewNumberLogsIn()
        {
            var info = Enter<MyModifyInfo>(LoggedIn("13900000601"), "个人资料");
            // This number is taken in advance, so step two must refuse it.
            Register("13900000603", "secret3");
            var step1 = Enter<MyModifyPhone>(info, "mobile");
            Assert.Equal("13900000601", Find<Entry>(step1, "mobile").Text);
            Tap(step1, "phone");
            // The "phone" tap dials the service number.
            Assert.Contains(DeviceHook.History, r => r.Kind == "dial" && r.Title == "4000000000");
            AskSmsCode(step1, "13900000601", entry: null);
            Toasted("验证码获取成功");
            Assert.True(Until(() => Top == step1));
            Type(step1, "code", Fx.Server.SmsCode("13900000601"));
            Click(step1, "ok");
            Assert.True(Until(() => Top is MyModifyPhone2), string.Join("\n", DeviceHook.History));
            var step2 = Top;

            AskSmsCode(step2, "13900000603", entry: "mobile1");
            Toasted("手机号已注册");
            Click(Top, "取消");
            Assert.True(Until(() => Top == step2));

            AskSmsCode(step2, "13900000602", entry: "mobile1");
            Assert.True(Until(() => Top == step2));
            var sms = Fx.Server.SmsCode("13900000602");
            // The wrong code is picked so that it always differs from the real one.
            Type(step2, "code", sms == "000000" ? "111111" : "000000");
            Click(step2, "ok");
            Toasted("验证码错误");
            // The loop is pumped for a moment, so a repeated toast would have time to appear
            // before the single-toast check.
            DeviceLoop.Pump(System.TimeSpan.FromMilliseconds(100));
            Assert.Single(Shown("toast"), "验证码错误");
            Type(step2, "code", sms);
            Click(step2, "ok");
            Assert.True(Until(() => Top == info && Find<Label>(info, "mobileLabel").Text == "13900000602"), string.Join("\n", DeviceHook.History));
            Assert.Equal("13900000602", ChatCache.user.mobile);
            // The old number no longer finds a user in the store.
            Assert.Null(Fx.Server.Store.UserByMobile("13900000601"));

            LogIn("13900000602", "secret1");
            Assert.True(Until(() => Top == info));
        }

        [Fact]
        public void EditProfileTextsAndSex_StoredAndShown()
        {
            var my = LoggedIn("13900000701");
            var info = Enter<MyModifyInfo>(my, "个人资料");
            foreach (var (row, title, text) in new[] { ("name", "姓名", "王五"), ("cname", "公司简称", "秦岭钢贸"), ("caname", "公司全称", "西安秦岭钢铁贸易有限公司"), ("site", "办公地址", "西安市未央区钢材市场8号"), ("phone", "固定电话", "029-88886666") })
            {
                Tap(info, row);
                Assert.True(Until(() => Top is MyModifyText));
                Type(Top, "content", text);
                Tap(Top, "ok");
                Toasted(title + "修改成功");
                Assert.True(Until(() => Top == info));
                Assert.True(Until(() => Find<Label>(info, row + "Label").Text == text));
            }
            Tap(info, "sex");
            Assert.True(Until(() => Top is MySex));
            var sexList = Find<ListView>(Top, "listView");
            TapItem(sexList, sexList.Items.Cast<Model.Local.Sex>().Single(s => s.name == "女"));
            Toasted("性别修改成功");
            Assert.True(Until(() => Top == info && Find<Label>(info, "sexLabel").Text == "女"));

            var user = Fx.Server.Store.UserByMobile("13900000701");
            Assert.Equal(("王五", "秦岭钢贸", "西安秦岭钢铁贸易有限公司", "西安市未央区钢材市场8号", "029-88886666", 2),
                (user.Name, user.Companyshort, user.Company, user.Site, user.Phone, user.Sex));
            Assert.Equal("王五", ChatCache.user.name);
        }

        [Fact]
        public void EditProfileText_EmptyAndTooLong_AreRefused()
        {
            var info = Enter<MyModifyInfo>(LoggedIn("13900000702"), "个人资料");
            foreach (var (row, text, message) in new[] { ("name", "", "请输入姓名"), ("cname", new string('钢', 17), "公司简称长度不能超过16个字"), ("site", new string('路', 41), "办公地址长度不能超过40个字") })
            {
                Tap(info, row);
                Assert.True(Until(() => Top is MyModifyText));
                Type(Top, "content", text);
                Tap(Top, "ok");
                Toasted(message);
                Tap(Top, "back");
                Assert.True(Until(() => Top == info));
            }
            var user = Fx.Server.Store.UserByMobile("13900000702");
            Assert.Equal(("张三", "示例钢贸", ""), (user.Name, user.Companyshort, user.Site));
        }
    
        [Fact]
        public void SwitchCircles_RemoveAddSearch_StoredForTheUser()
        {
            var page = Enter<MyCoterie>(LoggedIn("13900000801"), "circlebtn");
            Assert.True(Until(() => Find<ListView>(page, "GroupedView").ItemsSource != null));
            var groups = Find<ListView>(page, "GroupedView");
            var slist = (List<ServerCircleList>)groups.ItemsSource;
            Assert.Equal(new[] { 1, 2 }, slist[0].Select(c => c.id));
            TapItem(groups, slist[0].Single(c => c.id == 2));
            var hot = slist[1].First(c => c.id == 4);
            TapItem(groups, hot);
            // The added hot circle's image changes to the checked one.
            Assert.Equal("select_check.png", slist[1].First(c => c.id == 4).img);

            SearchAndTapCircle(page, "bjgg", 3);
            Assert.True(Until(() => Top == page));
            Click(page, "ok");
            Assert.True(Until(() => Nav.NavigationStack.Count == 1), string.Join("\n", DeviceHook.History));
            Assert.Equal(new[] { 1, 4, 3 }, Fx.Server.Store.UserByMobile("13900000801").Cids);
            Assert.Equal(new[] { 1, 4, 3 }, ChatCache.user.circleuser);
        }

        [Fact]
        public void SwitchCircles_FollowLimitDuplicateAndEmpty_AreRefused()
        {
            var page = Enter<MyCoterie>(LoggedIn("13900000802"), "circlebtn");
            Assert.True(Until(() => Find<ListView>(page, "GroupedView").ItemsSource != null));
            var groups = Find<ListView>(page, "GroupedView");
            var slist = (List<ServerCircleList>)groups.ItemsSource;
            SearchAndTapCircle(page, "西安钢材", 1);
            Toasted("不能重复添加同一个圈子");
            Assert.True(Until(() => Top == page));

            // The first three candidates whose pinyin is "add" are tapped, bringing the two
            // followed circles up to 5. ToList takes a snapshot first, because tapping changes the
            // groups.
            foreach (var c in slist[1].Where(c => c.pinyin == "add").Take(3).ToList()) TapItem(groups, c);
            Assert.Equal(5, slist[0].Count);
            TapItem(groups, slist[1].First(c => c.pinyin == "add"));
            Toasted("只能关注5个圈子");
            Assert.Equal(5, slist[0].Count);

            // Tapping every followed circle empties group 0. ToList again takes a snapshot first.
            foreach (var c in slist[0].ToList()) TapItem(groups, c);
            Click(page, "ok");
            Toasted("请先添加圈子");
            Assert.Equal(new[] { 1, 2 }, Fx.Server.Store.UserByMobile("13900000802").Cids);
        }

        [Fact]
        public void InviteCode_CountsWhoRegisteredWithIt_AndShares()
        {
            var my = LoggedIn("13900001201");
            var page = Enter<MyInvite>(my, "btnshare");
            var id = ChatCache.user.id.ToString();
            Assert.Equal(id, Find<Label>(page, "uidlable").Text);
            Assert.True(Until(() => Find<Label>(page, "number").Text == "0"));
            Click(page, "分享");
            Assert.Contains(DeviceHook.History, r => r.Kind == "share" && r.Message.Contains(id));
            Tap(page, "back");

            // The image-code request must succeed before the captcha for this mobile can be read.
            Assert.True(new HttpClient().GetAsync("http://api.mall.example/v1/verification/GetImgCode/?mobile=13900001202").Result.IsSuccessStatusCode);
            Api("verification/GetCode", default, "mobile", "13900001202", "imgcode", Fx.Server.Captcha("13900001202"));
            // The new user is registered straight through the API, passing this user's id as
            // invite.
            Api("user/AddUsersNew", default, "mobile", "13900001202", "code", Fx.Server.SmsCode("13900001202"), "password", "secret2", "invite", id);
            Assert.True(Until(() => Nav.NavigationStack.Count == 1));
            page = Enter<MyInvite>(my, "btnshare");
            Assert.True(Until(() => Find<Label>(page, "number").Text == "1"));
        }

        [Fact]
        public void Feedback_TextChecksAndSubmit_StoredByTheServer()
        {
            var page = Enter<MyFeedback>(LoggedIn("13900001301"), "feedback");
            TapText(page, "提交");
            Toasted("请输入反馈内容");
            Type(page, "ContentEditor", new string('好', 141));
            Toasted("反馈文字不能超140字");
            Assert.Equal(140, Find<Editor>(page, "ContentEditor").Text.Length);
            Type(page, "ContentEditor", "行情推送再快一些");
            TapText(page, "提交");
            Toasted("反馈成功");
            Assert.True(Until(() => Nav.NavigationStack.Count == 1));
            var stored = Fx.Server.Store.Data.Feedbacks.Last();
            Assert.Equal(("行情推送再快一些", ChatCache.user.id), (stored.Content, stored.Uid));
        }

        [Fact]
        public void Settings_SwitchesKeptPerUser_VersionAndClearCache()
        {
            var my = LoggedIn("13900001501");
            var page = Enter<MySet>(my, "setting");
            Assert.Equal($"V{Config.VersionName} Build {Config.VersionCode}", Find<Label>(page, "versionLable").Text);
            Assert.False(Find<Switch>(page, "voice").IsToggled);
            Assert.True(Find<Switch>(page, "shock").IsToggled);
            DeviceLoop.Run(() => Find<Switch>(page, "voice").IsToggled = true);
            DeviceLoop.Run(() => Find<Switch>(page, "shock").IsToggled = false);
            // An audio file is planted, so the clear can be seen removing it.
            var audio = Path.Combine(DS.DSHelper.FileHelper.GetAudioDirectory(), "1.amr");
            File.WriteAllText(audio, "voice");
            DeviceHook.Answer = r => r.Kind == "alert" ? "确定" : null;
            Tap(page, "clear");
            Assert.True(Until(() => Shown("alert").Contains("清除完成.")));
            Assert.False(File.Exists(audio));
            Tap(page, "back");

            Assert.True(Until(() => Nav.NavigationStack.Count == 1));
            page = Enter<MySet>(my, "setting");
            Assert.True(Find<Switch>(page, "voice").IsToggled);
            Assert.False(Find<Switch>(page, "shock").IsToggled);
            Tap(page, "back");
            Assert.True(Until(() => Nav.NavigationStack.Count == 1));
            // Saving a user with another id makes the page show that user's defaults again.
            UserInfo.SaveUser(new ServerUser { id = ChatCache.user.id + 1 });
            page = Enter<MySet>(my, "setting");
            Assert.False(Find<Switch>(page, "voice").IsToggled);
            Assert.True(Find<Switch>(page, "shock").IsToggled);
        }

        [Fact]
        public void LogOut_ClearsTheUserAndEndsTheSession()
        {
            var my = LoggedIn("13900001601");
            var page = Enter<MySet>(my, "setting");
            Click(page, "退出");
            Assert.True(Until(() => Nav.NavigationStack.Count == 1), string.Join("\n", DeviceHook.History));
            Assert.True(string.IsNullOrEmpty(ChatCache.user.mobile));
            Assert.True(string.IsNullOrEmpty(UserInfo.GetUser().mobile));
            Assert.Equal("", Fx.Server.Store.UserByMobile("13900001601").Tokenid);
            // Logging out also sends a push record that mentions "语音".
            Assert.Contains(DeviceHook.History, r => r.Kind == "push" && r.ToString().Contains("语音"));
            Assert.True(Until(() => Find<Label>(my, "name").Text == "登录/注册" && !Find<StackLayout>(my, "sexdiv").IsVisible && !Find<StackLayout>(my, "MyDetails").IsVisible));
            Enter<Login>(my, "收藏");
        }
    
        [Fact]
        public void AddTextCollection_EmptyRefused_TextStored()
        {
            var collection = Enter<MyCollection>(LoggedIn("13900001101"), "收藏");
            // The page is entered through the collection, so after submitting it returns there.
            var page = Enter<MyCollectionAdd>(collection, "添加");
            Click(page, "提交");
            Toasted("收藏内容不能为空");
            Type(page, "ContentEditor", "螺纹钢 HRB400 20mm 今日报价 3850");
            DeviceLoop.Pump(System.TimeSpan.FromSeconds(1)); // a second tap within a second counts as the same one
            Click(page, "提交");
            Toasted("收藏成功");
            var list = Find<ListView>(collection, "listview");
            Assert.True(Until(() => Top == collection && list.Items.Count == 1));
            Assert.IsType<Pages.My.ListCell.TxtCollectionCell>(list.CellFor(list.Items[0]));
            var stored = Fx.Server.Store.Data.Collects.Single(c => c.Uid == ChatCache.user.id);
            // A text collection is stored with type 20 and the typed content.
            Assert.Equal((20, "螺纹钢 HRB400 20mm 今日报价 3850"), (stored.Type, stored.Content));
        }

        [Fact]
        public void Faq_ShowsThePage_PausesWithTheApp_OfflineSaysSo()
        {
            var my = LoggedIn("13900001401");
            var page = Enter<MyProblem>(my, "Problem");
            var wv = Find<WebView>(page, "wv");
            Assert.Equal("http://faq.example/problem", wv.Source.ToString());
            DeviceLoop.Run(() => Model.Massage.GM.App_OnSleep.Send());
            DeviceLoop.Run(() => Model.Massage.GM.App_OnResume.Send());
            Assert.Equal(new[] { "player.pauseVideo()", "player.playVideo()" }, wv.EvaluatedScripts);
            Tap(page, "back");
            Assert.True(Until(() => Nav.NavigationStack.Count == 1));

            // Offline runs the block while the network is reported as off.
            Offline(() =>
            {
                page = Enter<MyProblem>(my, "Problem");
                Toasted("请先打开您的网络");
                Assert.Null(Find<WebView>(page, "wv").Source);
            });
        }
    }
}

/*
 * Drives the enterprise-directory, material-certificate and contract-template tool pages end to
 * end, checking both what the UI shows and what the store under Fx.Server holds. Each test opens a
 * page, waits with Until for its asynchronous loads, presses views found by the text or image they
 * show, and then checks toasts, pushed pages and DeviceHook history. DeviceHook.Answer scripts the
 * replies to alerts, photo picks and location requests before the step that asks for them. Every
 * read or write of the server store is done under its Sync lock. The constructor resets the cached
 * city, the cached location and the static refresh flags, so no test sees state left by another.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ellavio.Logic;
using ellavio.Logic.Tool;
using ellavio.Logic.Utility;
using ellavio.Model.Server;
using ellavio.Model.Tool;
using ellavio.Pages.tool.agreement;
using ellavio.Pages.tool.entdir;
using ellavio.Pages.tool.material;
using EllavioServer;
using Newtonsoft.Json.Linq;
using Plugin.Geolocator;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace ellavio.Tests
{
    // Tools: the enterprise directory, material certificates and contracts.
    public class EntdirMaterialAgreementTests : AppTest
    {
        /// <summary>
        /// The last chosen city and the cached location are cleared, so the city shown comes from a
        /// fresh lookup and not from a choice an earlier test kept. The IsNeedRefresh flags are
        /// static, so they must be reset here or they would carry over from the previous test.
        /// </summary>
        public EntdirMaterialAgreementTests(AppFixture fx) : base(fx)
        {
            CacheUtility.Remove("LastSelectCity");
            MemoryCacheUtility.Remove(LocationUtility.MemoryCacheLocationKey);
            EntdirMain.IsNeedRefresh = AgreeMantMain.IsNeedRefresh = false;
        }

        // A registered user, logged in on the app.
        ServerUser SignIn(string mobile, params int[] circles)
        {
            // Register creates the account. The app's user is then built by serialising the
            // server's own user JSON and reading it back as ServerUser, so it carries exactly the
            // fields the API would return. UserInfo.SaveUser stores that object, so pages that
            // read the saved user see the log-in. The method returns the same object that
            // ChatCache.user holds.
            Register(mobile, "secret1", circles);
            lock (Fx.Server.Store.Sync)
                ChatCache.user = JObject.Parse(UserApi.UserJson(Fx.Server.Store, Fx.Server.Store.UserByMobile(mobile)).ToJsonString()).ToObject<ServerUser>();
            UserInfo.SaveUser(ChatCache.user);
            return ChatCache.user;
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, these are two alternatives: a Label whose Text
        /// is exactly the given string, or an Image whose FileImageSource file name equals it. For
        /// example, "tell_y.png" matches only the phone icon, never a label.
        /// </summary>
        static bool Shows(Element e, string shown) =>
            e is Label l && l.Text == shown || e is Image i && i.Source is FileImageSource f && f.File == shown;

        // Taps the innermost view with a TapGestureRecognizer that shows this text or image.
        static void Press(Element root, string shown) => DeviceLoop.Run(() =>
        {
            // Descendants walks the tree depth first, parent before children, so a nested tappable
            // view comes after its tappable ancestor and Last picks the innermost one. Last throws
            // if no tappable view contains the target, and only the first TapGestureRecognizer of
            // the chosen view is fired.
            var view = root.Descendants().OfType<View>()
                .Last(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any() && v.Descendants().Any(e => Shows(e, shown)));
            view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view);
        });

        /// <summary>
        /// The cast assumes the list's template builds ViewCells; any other cell type throws here.
        /// </summary>
        static View Row(ListView list, object item) => ((ViewCell)list.CellFor(item)).View;

        /// <summary>
        /// This is a snapshot: later loads or deletions do not change the returned list.
        /// </summary>
        static List<T> Items<T>(ListView list) => list.Items.Cast<T>().ToList();

        /// <summary>
        /// Only "openuri" records whose title is exactly "tel:" plus the number count, so this
        /// gives how many times that one number was dialled.
        /// </summary>
        static int Dialed(string number) => DeviceHook.History.Count(r => r.Kind == "openuri" && r.Title == "tel:" + number);

        T Pushed<T>() where T : Page
        {
            // If the wait fails, the message names the page actually on top and the whole
            // DeviceHook history.
            Assert.True(Until(() => Top is T), Top.GetType().Name + "\n" + string.Join("\n", DeviceHook.History));
            return (T)Top;
        }

        /// <summary>
        /// The first page holds 20 cards numbered 1 to 20. Scrolling to the last card loads 3 more,
        /// numbered on from 21. Pulling to refresh reloads a fresh first page.
        /// </summary>
        [Fact]
        public void Directory_ListsTheCityCards_PagesAndRefreshes()
        {
            var main = OpenTool<EntdirMain>("entdirTap");
            var list = Find<ListView>(main, "listView");
            Assert.True(Until(() => list.Items.Count == 20));
            Assert.Equal("陕西-西安", Find<Label>(main, "location").Text);
            var cards = Items<Entdir>(list);
            Assert.Equal(Enumerable.Range(1, 20), cards.Select(c => c.index));
            Assert.Equal("秦岭钢铁贸易有限公司", cards[0].cname);
            // 主营产品 is cut by EntdirLenConver, the star comes from EntdirImageConver
            Assert.Contains(Row(list, cards[5]).Descendants().OfType<Label>(), l => l.Text == "螺纹钢、盘螺、高线、热轧板卷、...");
            Assert.Contains(Row(list, cards[0]).Descendants().OfType<Image>(), i => Shows(i, "pertain_gray.png"));

            // Scrolling the twentieth card into view is what triggers the next page. That page has
            // 3 cards, so the count becomes 23 and the last index is 23.
            DeviceLoop.Run(() => list.ScrollTo(cards[19], ScrollToPosition.End, false));
            Assert.True(Until(() => list.Items.Count == 23));
            Assert.Equal(23, Items<Entdir>(list)[22].index);

            // The list is scrolled back to the top first, so the refresh starts from the head of
            // the list.
            DeviceLoop.Run(() => list.ScrollTo(cards[0], ScrollToPosition.Start, false));
            DeviceLoop.Run(() => list.SendRefreshing());
            // Count alone would already be 20 before the refresh. The refresh counts as done only
            // when IsRefreshing has cleared and the first item is a new object, which shows the
            // list was reloaded rather than kept.
            Assert.True(Until(() => list.Items.Count == 20 && !list.IsRefreshing && !ReferenceEquals(list.Items[0], cards[0])));
        }

        [Fact]
        public void CityPicker_ProvinceThenCity_CurrentPosition_AndTheLocationListener()
        {
            // Every "location" request is answered with these coordinates, so the "current
            // position" row resolves to 上海-上海, while the directory still opens on the city the
            // test expects.
            DeviceHook.Answer = r => r.Kind == "location" ? "31.2304,121.4737" : null;   // the phone is in 上海
            var main = OpenTool<EntdirMain>("entdirTap");
            var list = Find<ListView>(main, "listView");
            Assert.True(Until(() => list.Items.Count == 20));

            Press(main, "location_gray.png");
            var select = Pushed<CitysSelect>();
            var places = Find<ListView>(select, "listView");
            Assert.True(Until(() => places.Items.Count > 0));
            // Single throws unless exactly one province is marked visible "true", so this checks
            // both which province is marked and that it is the only one.
            var shaanxi = Items<Citys>(places).Single(c => c.visible == "true");
            Assert.Equal("陕西", shaanxi.name);
            // Tapping a province replaces the list with its cities, which the next wait polls for.
            TapItem(places, shaanxi);
            Assert.True(Until(() => Items<Citys>(places).Any(c => c.name == "宝鸡")));
            TapItem(places, Items<Citys>(places).Single(c => c.name == "宝鸡"));
            Assert.True(Until(() => Top == main));
            Assert.Equal("陕西-宝鸡", Find<Label>(main, "location").Text);
            // 宝鸡 has 2 cards, and every one of them must begin with the city name.
            Assert.True(Until(() => list.Items.Count == 2));
            Assert.All(Items<Entdir>(list), c => Assert.StartsWith("宝鸡", c.cname));
            Assert.Equal("宝鸡", new ToolDataCache().GetLastSelectCity().cname);   // kept for the next visit

            Press(main, "location_gray.png");
            select = Pushed<CitysSelect>();
            // LocationLabel fills in asynchronously from the scripted coordinates.
            Assert.True(Until(() => Find<Label>(select, "LocationLabel").Text == "上海-上海"));
            // Pressing the current-position row picks that city and returns to the directory,
            // which then reloads that city's 2 cards.
            Press(select, "当前位置：");
            Assert.True(Until(() => Top == main && Find<Label>(main, "location").Text == "上海-上海"));
            Assert.True(Until(() => list.Items.Count == 2 && Items<Entdir>(list).All(c => c.cname.StartsWith("上海"))));

            // back in 西安: the location listener shows that city's cards
            DeviceLoop.Run(() => CrossGeolocator.Current.ReportPosition(34.2658, 108.9541));
            // Here both the label and a full first page of 20 cards must follow the reported
            // position.
            Assert.True(Until(() => Find<Label>(main, "location").Text == "陕西-西安" && list.Items.Count == 20));
        }

        [Fact]
        public void Call_OneNumberDialsOnceUntilUnlocked_SeveralOfferTheChoice()
        {
            var main = OpenTool<EntdirMain>("entdirTap");
            var list = Find<ListView>(main, "listView");
            Assert.True(Until(() => list.Items.Count == 20));
            // A mobile field without '/' holds a single number.
            var one = Items<Entdir>(list).First(c => !c.mobile.Contains("/"));
            Press(Row(list, one), "tell_y.png");
            // This second press must not produce a second "tel:" record.
            Press(Row(list, one), "tell_y.png");
            Assert.Equal(1, Dialed(one.mobile));

            var three = Items<Entdir>(list).First(c => c.mobile.Split('/').Length == 3);
            Press(Row(list, three), "tell_y.png");
            Assert.True(Until(() => PopupNavigation.PopupStack.LastOrDefault() is CallPopupPage));
            var popup = (CallPopupPage)PopupNavigation.PopupStack.Last();
            var numbers = three.mobile.Split('/');
            // The popup labels phone1 to phone3 must show the numbers in the same order as the
            // '/'-split field.
            Assert.Equal(numbers, new[] { "phone1", "phone2", "phone3" }.Select(n => Find<Label>(popup, n).Text));
            Assert.True(Find<StackLayout>(popup, "Layout3").IsVisible);
            Press(popup, numbers[1]);
            // Choosing a number both dials it exactly once and empties the popup stack.
            Assert.True(Until(() => Dialed(numbers[1]) == 1 && PopupNavigation.PopupStack.Count == 0));
        }

        [Fact]
        public void Search_EmptyKeyNothingFoundResultsAndNoMore()
        {
            var main = OpenTool<EntdirMain>("entdirTap");
            // Clicking the placeholder text opens the search page.
            Click(main, "公司名、钢厂、品名");
            var search = Pushed<EntdirSearch>();
            var list = Find<ListView>(search, "listView");
            // With no key typed, searching only toasts.
            Press(search, "search.png");
            Toasted("请输入关键词");

            Type(search, "SearchKey", "不存在的公司");
            Press(search, "search.png");
            Toasted("没有找到数据");
            // A search that finds nothing leaves pull-to-refresh off.
            Assert.False(list.IsPullToRefreshEnabled);

            Type(search, "SearchKey", "钢铁贸易");
            Press(search, "search.png");
            // The first page of the key's results holds 20 cards. Scrolling to the end brings 4
            // more, 24 in all, and each one contains the key.
            Assert.True(Until(() => list.Items.Count == 20));
            DeviceLoop.Run(() => list.ScrollTo(list.Items[19], ScrollToPosition.End, false));
            Assert.True(Until(() => list.Items.Count == 24));
            Assert.All(Items<Entdir>(list), c => Assert.Contains("钢铁贸易", c.cname));
            DeviceLoop.Run(() => list.ScrollTo(list.Items[23], ScrollToPosition.End, false));
            // A scroll past the last result only toasts.
            Toasted("没有更多数据");

            Type(search, "SearchKey", "不存在的钢厂");   // a new key that finds nothing clears the last results
            Press(search, "search.png");
            // The "没有找到数据" toast is counted at 2 because the earlier search with no results showed
            // it once.
            Assert.True(Until(() => list.Items.Count == 0 && Shown("toast").Count(t => t == "没有找到数据") == 2));

            Type(search, "SearchKey", "");
            // Clearing the key does not reload anything, so the list stays empty.
            Assert.Empty(list.Items);
        }

        [Fact]
        public void Collect_FromTheDirectory_ThenDeleteFromTheCollection()
        {
            var main = OpenTool<EntdirMain>("entdirTap");
            var list = Find<ListView>(main, "listView");
            Assert.True(Until(() => list.Items.Count == 20));
            var card = Items<Entdir>(list)[0];
            Press(Row(list, card), "pertain_gray.png");
            // Without a signed-in user, pressing the star only toasts.
            Toasted(R.NotLoggedIn);

            var user = SignIn("13800002001");
            Press(Row(list, card), "pertain_gray.png");
            Toasted("收藏成功!");
            Assert.Contains(Row(list, card).Descendants().OfType<Image>(), i => Shows(i, "pertain.png"));
            // The row must belong to this user and this card's id.
            lock (Fx.Server.Store.Sync) Assert.Contains(Fx.Server.Store.Data.CardCollects, x => x.Uid == user.id && x.CardId == card.id);

            Press(main, "收藏");
            var collection = Pushed<EntdirCollection>();
            var collected = Find<ListView>(collection, "listView");
            Assert.True(Until(() => collected.Items.Count == 1));
            Assert.Equal(card.cname, Items<Entdir>(collected)[0].cname);
            // From here on, every alert is answered "删除", which confirms the deletion.
            DeviceHook.Answer = r => r.Kind == "alert" ? "删除" : null;
            Press(Row(collected, collected.Items[0]), "del.png");
            Assert.True(Until(() => collected.Items.Count == 0));
            // The confirmation text is checked through the DeviceHook history, because the alert
            // only exists there.
            Assert.Contains(DeviceHook.History, r => r.Kind == "alert" && r.Message == "是否删除收藏");
            lock (Fx.Server.Store.Sync) Assert.DoesNotContain(Fx.Server.Store.Data.CardCollects, x => x.Uid == user.id);

            Press(collection, "back.png");
            // On return, the directory has been reloaded: its first card is a new object, and its
            // pertain is back to 0.
            Assert.True(Until(() => Top == main && Items<Entdir>(list)[0].pertain == 0 && !ReferenceEquals(list.Items[0], card)));
        }

        [Fact]
        public void CollectByLongPressInSearch_FindInTheCollectionSearch_AndDelete()
        {
            var user = SignIn("13800002002");
            // The search page is opened directly, without going through the directory.
            var search = Open(DeviceLoop.Run(() => new EntdirSearch()));
            var list = Find<ListView>(search, "listView");
            Type(search, "SearchKey", "宝鸡");
            Press(search, "search.png");
            Assert.True(Until(() => list.Items.Count == 2));
            foreach (var card in Items<Entdir>(list))
                DeviceLoop.Run(() => ((MR.Gestures.StackLayout)Row(list, card)).SendLongPressing());
            Assert.True(Until(() => Shown("toast").Count(t => t == "收藏成功!") == 2));
            // Collecting from the search sets the static flag on EntdirMain, which is why the
            // constructor resets it.
            Assert.True(EntdirMain.IsNeedRefresh);

            var collSearch = Open(DeviceLoop.Run(() => new EntdirCollectionSearch()));
            var found = Find<ListView>(collSearch, "listView");
            DeviceLoop.Run(() => found.SendRefreshing());   // without a key
            Toasted("请输入关键词");
            // With no key, the refresh is ended again and nothing loads.
            Assert.False(found.IsRefreshing);
            Type(collSearch, "SearchKey", "钛谷");
            Press(collSearch, "search.png");
            // Of the two collected cards, the key matches only one.
            Assert.True(Until(() => found.Items.Count == 1));
            Assert.Equal("宝鸡钛谷金属材料有限公司", Items<Entdir>(found)[0].cname);
            DeviceHook.Answer = r => r.Kind == "alert" ? "删除" : null;
            Press(Row(found, found.Items[0]), "del.png");
            Assert.True(Until(() => found.Items.Count == 0));
            lock (Fx.Server.Store.Sync)
                Assert.Single(Fx.Server.Store.Data.CardCollects, x => x.Uid == user.id);
        }

        [Fact]
        public void ShowMeHere_WithoutMillAndTrade_OpensTheProfile_WithThemTheCardIsListed()
        {
            var user = SignIn("13800002010", 16);
            var main = OpenTool<EntdirMain>("entdirTap");
            Press(main, "我要出现这里");
            Toasted("必须填写“钢厂”和“品名”，才能在钢企名录中展示！");
            Pushed<Pages.My.MyModifyInfo>();
            DeviceLoop.Run(() => Nav.PopAsync());
            Assert.True(Until(() => Top == main));

            // The profile is changed in the server store directly, with no UI, so the second press
            // is judged on these server-side values.
            lock (Fx.Server.Store.Sync)
            {
                var u = Fx.Server.Store.UserById(user.id);
                u.Stname = "龙钢";
                u.Sname = "螺纹钢";
                u.Name = "张三";
                u.Companyshort = "示例钢贸";
            }
            Press(main, "我要出现这里");
            Toasted("您的名片已在钢企名录中展示");
            Assert.Same(main, Top);
            lock (Fx.Server.Store.Sync)
            {
                var card = Fx.Server.Store.Data.Cards.Single(c => c.Uid == user.id);
                // The card copies the short company name, the mill, the product and the mobile
                // from the user.
                Assert.Equal((338, "示例钢贸", "龙钢", "螺纹钢", "13800002010"), (card.Cid, card.Cname, card.Steel, card.Prod, card.Mobile));
            }
        }

        // Statement (同意) → MulSelectSteel → MulSelectTrade → [MulSelectStandard] → MaterialPage.
        MaterialPage Certificate(int type, string steel, string trade, string standard = null)
        {
            // Type 1 is opened from the tools tap. Any other type opens a Statement whose
            // BindingContext is that type. Each picker is waited on until it has items before its
            // item is tapped, and Single throws if the name is missing or appears twice. The
            // standard picker is expected only when a standard is given. The helper returns once
            // MaterialPage has rows.
            var statement = type == 1 ? OpenTool<Statement>("materialTap") : Open(DeviceLoop.Run(() => new Statement { BindingContext = type }));
            Click(statement, "同意");
            var steels = Find<ListView>(Pushed<MulSelectSteel>(), "listView");
            Assert.True(Until(() => steels.Items.Count > 0));
            TapItem(steels, Items<Steel>(steels).Single(x => x.name == steel));
            var trades = Find<ListView>(Pushed<MulSelectTrade>(), "listView");
            Assert.True(Until(() => trades.Items.Count > 0));
            TapItem(trades, Items<Trade>(trades).Single(x => x.name == trade));
            if (standard != null)
            {
                var standards = Find<ListView>(Pushed<MulSelectStandard>(), "listView");
                Assert.True(Until(() => standards.Items.Count > 0));
                TapItem(standards, Items<Standard>(standards).Single(x => x.content == standard));
            }
            var page = Pushed<MaterialPage>();
            Assert.True(Until(() => Find<ListView>(page, "listView").Items.Count > 0));
            return page;
        }

        [Fact]
        public void Certificate_ChooseFillAndGenerate_TheImageIsSavedAndPreviewed()
        {
            var page = Certificate(1, "宝钢", "热轧板卷", "Q235B 3.0*1500*C");
            // The chosen mill, product and standard are shown on the page.
            Assert.Equal(("宝钢", "热轧板卷", "Q235B 3.0*1500*C"), (Find<Label>(page, "steelname").Text, Find<Label>(page, "tradename").Text, Find<Label>(page, "standardcontent").Text));
            var list = Find<ListView>(page, "listView");
            var rows = Items<Material>(list);
            // the rows of the form interleaved, then the single fields, then the generate row
            Assert.Equal(new[] { "炉号1", "重量1(吨)", "C1(%)", "Mn1(%)", "炉号2", "重量2(吨)", "C2(%)", "Mn2(%)", "屈服强度(MPa)", "抗拉强度(MPa)", "收货单位", null },
                rows.Select(r => r.name));
            // The generate row is told apart by id -1 and a null name.
            Assert.Equal(-1, rows.Last().id);
            // The third row, C1(%), starts filled with 0.16.
            Assert.Equal("0.16", Find<Entry>(Row(list, rows[2]), "EntryInput").Text);

            // The first try lacks 收货单位 and is refused.
            Click(Row(list, rows.Last()), "生成材质书");
            Toasted("请填写收货单位");
            // rows[10] is 收货单位 and rows[1] is 重量1(吨), going by the order asserted above.
            Type(Row(list, rows[10]), "EntryInput", "西安秦岭钢铁贸易有限公司");
            Type(Row(list, rows[1]), "EntryInput", "26.5");
            Click(Row(list, rows.Last()), "生成材质书");

            var result = Pushed<MaterialCreatePage>();
            Toasted("保存成功");
            var file = ((FileImageSource)Find<Image>(result, "resultimg").Source).File;
            // The file is read as text, and the entered values must appear in it as "label：value"
            // lines.
            var text = File.ReadAllText(file);
            Assert.Contains("规格：Q235B 3.0*1500*C", text);
            Assert.Contains("重量1(吨)：26.5", text);
            Assert.Contains("收货单位：西安秦岭钢铁贸易有限公司", text);
            Assert.True(Until(() => !Directory.EnumerateFiles(Path.Combine(Fx.Server.DataDir, "files"), "texture_*").Any()));   // DelImg

            Press(result, "图片已经保存到手机相册");
            // The preview is bound to a ViewBigImage whose only url is the saved file.
            Assert.Equal(file, ((Model.Dynamic.ViewBigImage)Pushed<Pages.tool.calculate.ToolPreviewImage>().BindingContext).urls.Single());
        }

        [Fact]
        public void Type2_SkipsTheStandard_AndGoingBackToTheTradeLeavesTheStandardPickerWorking()
        {
            var page = Certificate(2, "宝钢", "无缝钢管");
            Assert.False(Find<StackLayout>(page, "StandarLayout").IsVisible);
            Assert.Equal(new[] { "炉号1", "Cr1(%)", "Ni1(%)", "收货单位", null }, Items<Material>(Find<ListView>(page, "listView")).Select(r => r.name));
            // Pressing 品名 goes back to the product picker.
            Press(page, "品名");
            Pushed<MulSelectTrade>();
            // The type 2 flow is dropped part way through, before a new certificate is started.
            DeviceLoop.Run(() => Nav.PopToRootAsync());

            Certificate(1, "宝钢", "冷轧板卷", "SPCC 1.0*1250*C");   // the standard picker stays to be chosen from
        }

        AgreeMantMain Templates(int count)
        {
            var main = OpenTool<AgreeMantMain>("agreementTap");
            // Until waits for exactly this many templates, so the count also checks what the
            // server returns for this user.
            Assert.True(Until(() => Find<ListView>(main, "listView").Items.Count == count));
            return main;
        }

        /// <summary>
        /// Template rows are MR.Gestures.StackLayouts, which is why the long press goes through
        /// their own sender.
        /// </summary>
        static void LongPress(ListView list, object item) => DeviceLoop.Run(() => ((MR.Gestures.StackLayout)Row(list, item)).SendLongPressing());

        [Fact]
        public void UploadTemplate_PickPreviewDeleteSubmit_ListedAsPending()
        {
            var user = SignIn("13800002022");
            var main = Templates(3);
            foreach (int n in new[] { 3, 2 })   // the second page after the first was sent, fewer kept: its deletion reaches it alone
            {
                Press(main, "添加");
                var upload = Pushed<UploadImg>();
                Press(upload, "提交");
                Toasted("请上传合同模板");

                // n placeholder PNG files are written to the temp folder to serve as the picked
                // photos.
                var photos = Enumerable.Range(1, n).Select(i => Path.Combine(Path.GetTempPath(), "contract" + i + ".png")).ToList();
                foreach (var photo in photos) File.WriteAllBytes(photo, Images.Placeholder(photo));
                // All picked paths come back in one answer, joined with '|'.
                DeviceHook.Answer = r => r.Kind == "pickphoto" ? string.Join("|", photos) : null;
                // The tiles are the parents of Grid00img up to Grid0{n}img. That is n + 1 tiles,
                // and the last one lies just past the pictures.
                var tiles = Enumerable.Range(0, n + 1).Select(i => (View)Find<Image>(upload, "Grid0" + i + "img").Parent).ToList();
                TapView(tiles[0]);
                Toasted("上传成功" + n + "张");
                // After n uploads, the tile past the last picture is shown.
                Assert.True(tiles[n].IsVisible);
                // shown holds the uploaded URLs in tile order, to be compared after the deletion.
                var shown = Enumerable.Range(0, n).Select(i => ((UriImageSource)Find<Image>(upload, "Grid0" + i + "img").Source).Uri.ToString()).ToList();

                TapView(tiles[0]);   // the first picture, big, with 删除
                var preview = Pushed<Pages.Dynamic.PreViewImage>();
                Press(preview, "删除");
                Press(preview, "back.png");
                Assert.True(Until(() => Top == upload), string.Join("\n", DeviceHook.History));
                shown.RemoveAt(0);
                // Once the first picture is deleted, the rest shift left, so Grid00img shows what
                // was the second URL.
                Assert.Equal(shown[0], ((UriImageSource)Find<Image>(upload, "Grid00img").Source).Uri.ToString());
                // With one picture fewer, tile n is hidden again.
                Assert.False(tiles[n].IsVisible);

                Type(upload, "ModelNameEntry", "我的购销合同" + n);
                Press(upload, "提交");
                Click(Pushed<UploadTip>(), "确定");
                // Worked count: starting from 3 templates, n = 3 gives 4 and n = 2 gives 5.
                Assert.True(Until(() => Top == main && Find<ListView>(main, "listView").Items.Count == 7 - n));
                var mine = Items<Agreement>(Find<ListView>(main, "listView")).Single(a => a.name == "我的购销合同" + n);
                Assert.Equal(0, mine.state);
                lock (Fx.Server.Store.Sync)
                    Assert.Equal(shown, Fx.Server.Store.Data.ContractTemplates.Single(t => t.Uid == user.id && t.Name == mine.name).Images.Split('|').Select(i => i.Split(',')[0]));
            }
        }

        [Fact]
        public void Templates_PendingOneToasts_LongPressDeletes_EmptyListAddsThroughTheStatement()
        {
            SignIn("13800002020");
            var main = Templates(3);
            var list = Find<ListView>(main, "listView");
            var pending = Items<Agreement>(list).Single(a => a.state != 1);
            // The tap is sent through the MR.Gestures row rather than the ListView's item tap.
            DeviceLoop.Run(() => ((MR.Gestures.StackLayout)Row(list, pending)).SendTapped());
            Toasted("审核中");
            Assert.Same(main, Top);

            LongPress(list, pending);   // answered 取消
            Assert.Contains(DeviceHook.History, r => r.Kind == "alert" && r.Message == "是否删除合同模板");
            // With no scripted answer, the alert is not confirmed, so all 3 templates stay.
            Assert.Equal(3, list.Items.Count);
            DeviceHook.Answer = r => r.Kind == "alert" ? "删除" : null;
            // Items takes a snapshot, so deleting from the list does not disturb the loop.
            foreach (var template in Items<Agreement>(list))
            {
                LongPress(list, template);
                Assert.True(Until(() => !list.Items.Contains(template)));
            }
            // One "删除成功" toast is shown for each of the three deletions.
            Assert.Equal(3, Shown("toast").Count(t => t == "删除成功"));

            main = Templates(0);   // gone for this user
            // With no templates, NoneModelLayout is shown.
            Assert.True(Until(() => Find<StackLayout>(main, "NoneModelLayout").IsVisible));
            Press(main, "添加");
            Click(Pushed<AgreeStatement>(), "同意");
            Pushed<UploadImg>();
        }

        [Fact]
        public void FillATemplate_TheContractImageIsOfferedInTheChat_ThatOpenedTheList()
        {
            Register("13800002024", "secret1");
            int partner = Fx.Server.Store.UserByMobile("13800002024").Id;
            var user = SignIn("13800002021");
            // InitLocalData must report success before a Chat page can be opened.
            Assert.True(DeviceLoop.Invoke(() => Logic.Chat.NewChatClient.InitLocalData()));   // the chat data of the log-in
            Open(DeviceLoop.Run(() => new Pages.Chat.Chat { BindingContext = new Model.DB.ChatIndex { Id = partner, Type = Model.DB.ChatIndexType.User } }));
            var main = Templates(3);
            var list = Find<ListView>(main, "listView");
            DeviceLoop.Run(() => ((MR.Gestures.StackLayout)Row(list, Items<Agreement>(list).Single(a => a.name == "钢材购销合同"))).SendTapped());
            var form = Pushed<TemplateList>();
            var fields = Find<ListView>(form, "listView");
            // The form lists the template's seven fields in order, by their value.
            Assert.Equal(new[] { "甲方(需方)", "乙方(供方)", "品名", "规格", "数量(吨)", "单价(元/吨)", "交货地点" }, Items<EntryObject>(fields).Select(f => f.value));
            foreach (var (label, text) in new[] { ("甲方(需方)", "西安秦岭钢铁贸易有限公司"), ("数量(吨)", "30") })
                DeviceLoop.Run(() => Row(fields, Items<EntryObject>(fields).Single(f => f.value == label)).Descendants().OfType<Entry>().Single().Text = text);
            DeviceHook.Answer = r => r.Kind == "alert" ? "发送" : null;
            Press(form, "生成");
            Assert.True(Until(() => Top == main));
            Assert.Contains(DeviceHook.History, r => r.Kind == "alert" && r.Title == "钢材购销合同" && r.Message == "是否发送该合同");
            // Among the contract_* files, the filter picks this test's file by its filled-in text.
            var file = Directory.EnumerateFiles(Path.Combine(Fx.Server.DataDir, "files"), "contract_*").Single(f => File.ReadAllText(f).Contains("西安秦岭钢铁贸易有限公司"));
            Assert.Contains("数量(吨)：30", File.ReadAllText(file));
            var url = Images.Url(Path.GetFileName(file));
            // The message's Content is the file URL twice, comma-separated, sent from this user to
            // the partner as Chat_Image.
            Assert.True(Until(() => { lock (Fx.Server.Store.Sync) return Fx.Server.Store.Data.Messages.Any(m => m.Source == user.id && m.Target == partner && m.ContentType == (int)Model.DB.ContentType.Chat_Image && m.Content == url + "," + url); }));
            DeviceLoop.Invoke(() => Nav.PopToRootAsync());   // a closed Chat no longer follows the player
        }

        [Fact]
        public void ContractImage_SendToAContact_PublishToPosts_AndShare()
        {
            SignIn("13800002023");
            var photo = Path.Combine(Path.GetTempPath(), "contract_filled.png");
            File.WriteAllBytes(photo, Images.Placeholder(photo));
            var big = Open(DeviceLoop.Run(() => new PreViewBigImage { BindingContext = new Model.Dynamic.ViewBigImage { urls = { photo } } }));
            Assert.Equal("1/1", Find<Label>(big, "indexLabel").Text);
            // Each call long-presses the one MR.Gestures.Image on the page, which opens the menu
            // again.
            void Menu() => DeviceLoop.Run(() => big.Descendants().OfType<MR.Gestures.Image>().Single().SendLongPressing());

            Menu();
            Assert.True(Until(() => Find<AbsoluteLayout>(big, "div").IsVisible));
            Press(big, "发送给联系人");
            var forward = Pushed<Pages.Chat.Multiselect>();
            var message = (Model.DB.ChatMessage)forward.BindingContext;
            Assert.Equal(Model.DB.ContentType.Chat_Image, message.ContentType);
            // The local photo has been uploaded by the time Multiselect opens, since the message
            // content carries two comma-separated upload URLs.
            Assert.Equal(2, message.Content.Split(',').Count(p => p.StartsWith("http://api.example/v1/image/files/")));
            DeviceLoop.Run(() => Nav.PopAsync());

            Assert.True(Until(() => Top == big));
            Press(big, "share1.png");
            // The share record's options must include the local photo path.
            Assert.Contains(DeviceHook.History, r => r.Kind == "share" && r.Options.Contains(photo));

            Menu();
            Press(big, "发表动态");
            Assert.Equal(photo, Pushed<Pages.Dynamic.DynamicPublish>().BindingContext);
        }
    }
}

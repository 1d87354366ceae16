/*
 * Drives the chat screens end to end against the test server held by Fx. Each test signs a user in
 * through the 圈子 tab, has other users send through the chat server's HTTP API, acts on pages
 * through DeviceLoop, and answers device prompts through DeviceHook.Answer. It then checks what
 * the pages show, what DeviceHook.History recorded and what Fx.Server.Store holds. State shared
 * between tests is reset twice: the constructor stops NewChatClient and clears its local database,
 * and Dispose pops back to the root page. Tests must call SignIn before OpenChat, and must set
 * DeviceHook.Answer before the tap that raises the dialog it answers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using ellavio.Logic.Chat;
using ellavio.Logic.Utility;
using ellavio.Model.DB;
using ellavio.Model.Massage;
using ellavio.Pages.Chat;
using ellavio.Pages.Chat.ListCell;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace ellavio.Tests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so the constructor and Dispose bracket each
    /// test.
    /// </summary>
    public class ChatTests : AppTest, IDisposable
    {
        /// <summary>
        /// Waits for NewChatClient.Stop to finish before clearing the local database, so a test
        /// never starts with chats or messages cached by the previous one.
        /// </summary>
        public ChatTests(AppFixture fx) : base(fx)
        {
            NewChatClient.Stop().Wait();
            NewChatClient.SyncClearLocalDB();
        }

        // Closes the pages this test opened (a closed Chat no longer follows the player).
        void IDisposable.Dispose()
        {
            DeviceLoop.Invoke(() => Nav.PopToRootAsync());
            // The explicit IDisposable.Dispose can only be called through the interface, so this
            // call reaches another accessible Dispose and does not recurse.
            Dispose();
        }

        // Registers the user in the circles (unless done), opens the 圈子 tab (ChatView) and logs in through Login: the chat list of the tab.
        ChatMain SignIn(string mobile, params int[] circles)
        {
            // Registration is skipped when the mobile already exists, and the circles argument is
            // then ignored. The LogIn test relies on this: it registers 13800000101 in circles 1
            // and 2 itself, then calls SignIn with no circles.
            if (Fx.Server.Store.UserByMobile(mobile) == null) Register(mobile, "secret1", circles);
            // Every touch of a page or view in this class runs inside DeviceLoop, as this
            // construction does.
            var view = DeviceLoop.Run(() => new ChatView());
            DeviceLoop.Run(() => App.MainPage = new NavigationPage(new ContentPage { Content = view }));   // as MainPage hosts the 圈子 tab
            LogIn(mobile, "secret1");
            // Both conditions must hold: ChatMain is present in the tab and the client reports
            // Connected. If the wait times out, the failure message lists DeviceHook.History.
            Assert.True(Until(() => view.Descendants().OfType<ChatMain>().Any() && NewChatClient.Client.State == ClientState.Connected), string.Join("\n", DeviceHook.History));
            DeviceLoop.Pump(TimeSpan.FromMilliseconds(200));   // the list's first load is done (a refresh asked during one is dropped)
            // Single throws if the view holds more than one ChatMain.
            return view.Descendants().OfType<ChatMain>().Single();
        }

        /// <summary>
        /// Posts a form-encoded body with uid and token headers, blocks on the response and parses
        /// its body as JSON. With the default user, (0, null), the headers become uid "0" and token
        /// "".
        /// </summary>
        static JObject Post(string url, Dictionary<string, string> form, (int, string) user = default)
        {
            var req = new HttpRequestMessage(HttpMethod.Post, url) { Content = new FormUrlEncodedContent(form) };
            req.Headers.Add("uid", user.Item1.ToString());
            req.Headers.Add("token", user.Item2 ?? "");
            return JObject.Parse(new HttpClient().SendAsync(req).Result.Content.ReadAsStringAsync().Result);
        }

        // The other user sends through the chat server's HTTP API.
        internal static JObject Send((int, string) from, ChatMessageType type, int target, string content, ContentType ct = ContentType.Chat_Text) =>
            Post("http://newchatapi.example:34568/v1/message/Send", new Dictionary<string, string>
            {
                ["type"] = ((int)type).ToString(), ["target"] = target.ToString(), ["content"] = content, ["contenttype"] = ((int)ct).ToString(),
            }, from);

        static ListView List(Element page, string name) => Find<ListView>(page, name);

        // Taps a chat row and waits for its messages.
        Chat OpenChat(ChatMain main, string name)
        {
            // The wait fails unless a row with exactly this Name appears. Its failure message
            // lists the names the list does hold.
            var list = List(main, "chatview");
            Assert.True(Until(() => list.Items.Cast<ChatIndex>().Any(c => c.Name == name)), string.Join(",", list.Items.Cast<ChatIndex>().Select(c => c.Name)));
            // If several rows share the name, the first one is tapped.
            TapItem(list, list.Items.Cast<ChatIndex>().First(c => c.Name == name));
            Assert.True(Until(() => Top is Chat));
            var chat = (Chat)Top;
            // The header label leaves its loading text once the chat's messages are in, so later
            // reads of the list see them.
            Assert.True(Until(() => Find<Label>(chat, "headerLabel").Text != "加载中.."));
            return chat;
        }

        /// <summary>
        /// Returns a new snapshot on every call, so a test must call it again after the list
        /// changes.
        /// </summary>
        static List<ChatMessage> Messages(Chat chat) => List(chat, "chatList").Items.Cast<ChatMessage>().ToList();

        // The text a bubble shows.
        static string Bubble(Chat chat, ChatMessage cm) => Find<Label>(List(chat, "chatList").CellFor(cm), "textLabel").Text;

        [Fact]
        public void OpenAGroupChat_ShowsItsMessages_NameAndMemberCount_AndTheSettingsButton()
        {
            // Circle 1 holds the two group messages these assertions expect.
            var main = SignIn("13800000102", 1);
            var chat = OpenChat(main, "西安钢材");
            // The bubbles must show the seeded messages in this order, oldest first.
            Assert.Equal(new[] { "今天西安螺纹钢价格稳中有升，有需要的朋友联系我。", "304不锈钢卷板现货充足，欢迎咨询。" }, Messages(chat).Select(m => Bubble(chat, m)));
            Assert.Equal("王建国", Find<Label>(List(chat, "chatList").CellFor(Messages(chat)[0]), "name").Text);
            // The group title is the circle name followed by its follower count from the store, so
            // 12 followers gives "西安钢材(12)".
            Assert.True(Until(() => chat.Title == "西安钢材(" + Fx.Server.Store.Followers(1) + ")"), chat.Title);
            Assert.Equal("下拉加载更多聊天.", Find<Label>(chat, "headerLabel").Text);
            // A group chat has exactly one toolbar item, the settings button.
            Assert.Equal("my_icon08_white.png", chat.ToolbarItems.Single().Icon.File);
        }

        [Fact]
        public void PullToRefresh_LoadsOlderMessagesFromTheServer()
        {
            var other = Other("13900000103");
            // Twenty messages are posted to group 3 before the user signs in, so all of them come
            // from the server.
            for (int i = 1; i <= 20; i++) Send(other, ChatMessageType.GroupMessage, 3, "宝鸡钢管报价" + i);
            var chat = OpenChat(SignIn("13800000103", 3), "宝鸡钢管");
            // The first load shows only the latest 15. Of messages 1 to 20, that leaves 6 as the
            // oldest shown, which the next line checks.
            Assert.Equal(15, Messages(chat).Count);
            Assert.Equal("宝鸡钢管报价6", Messages(chat)[0].Content);
            // SendRefreshing must report success, meaning the pull was accepted.
            Assert.True(DeviceLoop.Run(() => List(chat, "chatList").SendRefreshing()));
            // The refresh fetches the five older messages. The wait also needs IsRefreshing to
            // drop back to false.
            Assert.True(Until(() => Messages(chat).Count == 20 && !List(chat, "chatList").IsRefreshing));
            // After the refresh, the list must run 1 to 20 in order, with the older messages
            // placed ahead of the ones already shown.
            Assert.Equal(Enumerable.Range(1, 20).Select(i => "宝鸡钢管报价" + i), Messages(chat).Select(m => m.Content));
        }

        [Fact]
        public void SendTextAndEmoji_AppearsInTheChat_AndTheServerStoresIt()
        {
            var chat = OpenChat(SignIn("13800000104", 2), "西安不锈钢");
            Type(chat, "econtent", "有货吗");
            Click(chat, "sendbtn");
            Assert.True(Until(() => Messages(chat).Any(m => m.Content == "有货吗")));
            // After a successful send, the input box is emptied.
            Assert.Equal("", Find<InputView>(chat, "econtent").Text);

            // The emoji grid is only made visible by tapping the emoji image. Its first two
            // children append emojis and its last child deletes.
            var emojiTab = Find<Grid>(chat, "emojiTab");
            TapView(Find<Image>(chat, "emoji"));
            Assert.True(emojiTab.IsVisible);
            TapView(emojiTab.Children[0]);
            TapView(emojiTab.Children[1]);
            TapView(emojiTab.Children.Last());
            // An emoji outside the Basic Multilingual Plane takes two UTF-16 chars. Deleting a
            // single char would leave half of one, so the text must equal exactly the first emoji.
            Assert.Equal("\U0001F620", Find<InputView>(chat, "econtent").Text); // 😠 😩, then ⌫ takes the whole 😩
            // SendCompleted raises the entry's Completed event, the path a keyboard return key
            // takes, instead of the send button.
            DeviceLoop.Run(() => Find<InputView>(chat, "econtent").SendCompleted());
            Assert.True(Until(() => Messages(chat).Any(m => m.Content == "\U0001F620")));
            // The query keeps the store's order, so it checks both that the two messages were
            // stored and that the text came before the emoji.
            var stored = Fx.Server.Store.Data.Messages.Where(m => m.Target == 2 && m.Source == ChatCache.user.id).Select(m => m.Content);
            Assert.Equal(new[] { "有货吗", "\U0001F620" }, stored);
        }

        // Taps the view of a cell that holds the TapGestureRecognizer of this x:Name, or raises Tapped on a gesture view.
        static void TapIn(Chat chat, ChatMessage cm, string name)
        {
            // FindByName returns either a TapGestureRecognizer or a gesture-aware control.
            // Anything else fails at the cast below.
            var cell = List(chat, "chatList").CellFor(cm);
            var target = cell.FindByName(name);
            // A recognizer is not a view, so the first descendant view that carries it is tapped
            // instead.
            if (target is TapGestureRecognizer tap)
                TapView(cell.Descendants().OfType<View>().First(v => v.GestureRecognizers.Contains(tap)));
            else
                DeviceLoop.Run(() => ((MR.Gestures.IGestureAwareControl)target).SendTapped());
        }

        [Fact]
        public void SendImages_PickedInTheGallery_AreUploadedAndSent()
        {
            var chat = OpenChat(SignIn("13800000105", 2), "西安不锈钢");
            // Png creates image files. Their paths are what the picker answer returns.
            var picked = new[] { Png(), Png() };
            // The gallery answer joins the picked paths with "|". Any other device request gets
            // null.
            DeviceHook.Answer = r => r.Kind == "pickphoto" ? string.Join("|", picked) : null;
            Tap(chat, "sendimg");
            // One image message must appear for each picked file.
            Assert.True(Until(() => Messages(chat).Count(m => m.ContentType == ContentType.Chat_Image) == 2), string.Join("\n", DeviceHook.History));
            var sent = Messages(chat).Last();
            // Image content is "small,big". Index 1 is the full image, which must download byte
            // for byte as the second picked file.
            var big = sent.Content.Split(',')[1];
            Assert.Equal(System.IO.File.ReadAllBytes(picked[1]), new HttpClient().GetByteArrayAsync(big).Result);
            var shown = (UriImageSource)Find<Image>(List(chat, "chatList").CellFor(sent), "image").Source;
            // The bubble shows the small image, index 0 of the content.
            Assert.Equal(sent.Content.Split(',')[0], shown.Uri.ToString());
        }

        [Fact]
        public void HoldToTalk_RecordsUploadsAndSendsTheVoice()
        {
            var chat = OpenChat(SignIn("13800000106", 2), "西安不锈钢");
            // When the recorder is told to stop, the hook writes six fixed bytes to the path in
            // r.Message. That file is what the app uploads.
            DeviceHook.Answer = r => { if (r.Kind == "record" && r.Title == "stop") System.IO.File.WriteAllBytes(r.Message, new byte[] { 35, 33, 65, 77, 82, 10 }); return null; };
            // The switch hides the text input and shows the hold-to-talk button, as the next two
            // assertions check.
            Tap(chat, "switch");
            var button = Find<Control.TouchButton>(chat, "audio");
            Assert.True(button.IsVisible);
            Assert.False(Find<InputView>(chat, "econtent").IsVisible);
            DeviceLoop.Run(() => button.SendTouchDown());
            // While the button is held, exactly one popup is open, a CDialog.
            Assert.IsType<Common.Dialogs.CDialog>(Rg.Plugins.Popup.Services.PopupNavigation.PopupStack.Single());
            DeviceLoop.Run(() => button.SendTouchUp());
            Assert.True(Until(() => Messages(chat).Any(m => m.ContentType == ContentType.Chat_Audio)), string.Join("\n", DeviceHook.History));
            // Releasing the button closes the popup and sends the recording.
            Assert.Empty(Rg.Plugins.Popup.Services.PopupNavigation.PopupStack);
            var voice = Messages(chat).Single(m => m.ContentType == ContentType.Chat_Audio);
            // Audio content is "duration,url". The bubble shows the duration followed by ″.
            Assert.Equal("1″", Find<Label>(List(chat, "chatList").CellFor(voice), "content").Text);
            // The uploaded file at index 1 of the content must hold exactly the bytes the hook
            // wrote.
            Assert.Equal(new byte[] { 35, 33, 65, 77, 82, 10 }, new HttpClient().GetByteArrayAsync(voice.Content.Split(',')[1]).Result);
        }

        [Fact]
        public void TapAVoice_PlaysItAndTheNextOnes_InOrder()
        {
            var main = SignIn("13800000107", 4);
            var other = Other("13900000104");
            // The first message is an image, so the voices sit at positions 1 and 2 of the list.
            Send(other, ChatMessageType.UserMessage, ChatCache.user.id, "http://api.example/v1/image/files/s.png,http://api.example/v1/image/files/b.png", ContentType.Chat_Image);
            // The prefixes 2 and 3 are the durations the bubbles display.
            Send(other, ChatMessageType.UserMessage, ChatCache.user.id, "2,http://api.example/v1/image/files/a.amr", ContentType.Chat_Audio);
            Send(other, ChatMessageType.UserMessage, ChatCache.user.id, "3,http://api.example/v1/image/files/b.amr", ContentType.Chat_Audio);
            var chat = OpenChat(main, "陈静");
            TapIn(chat, Messages(chat)[0], "imgLayout");   // the chat appears again after the image viewer
            Assert.True(Until(() => Top is ChatImgs));
            // Tapping the big image closes the viewer.
            DeviceLoop.Run(() => ((MR.Gestures.IGestureAwareControl)Find<Image>(Top.Descendants().OfType<BigImageCell>().Single(), "img")).SendTapped());
            Assert.True(Until(() => Top == chat));

            int ended = 0;   // the device plays a voice a while; a stop before its end cuts it
            DeviceHook.Answer = r =>
            {
                // Only "played" requests are answered. The answer decides whether a playback ended
                // or was cut.
                if (r.Kind != "played") return null;
                // Searching from the most recent "play" scopes the stop check to the current
                // playback.
                int play = DeviceHook.History.ToList().FindLastIndex(h => h.Kind == "play");
                System.Threading.Thread.Sleep(200);
                // Any "stop" recorded after that play within the 200 ms wait makes the answer
                // "stopped", which does not count as an end.
                if (DeviceHook.History.Skip(play).Any(h => h.Kind == "stop")) return "stopped";
                System.Threading.Interlocked.Increment(ref ended);
                return null;
            };
            Assert.Equal("2″", Find<Label>(List(chat, "chatList").CellFor(Messages(chat)[1]), "content").Text);
            // Only the first voice is tapped. The second must start by itself after the first
            // ends.
            TapIn(chat, Messages(chat)[1], "audio");
            // Two uncut ends mean both voices played through.
            Assert.True(Until(() => ended == 2), string.Join("\n", DeviceHook.History.Select(h => h.Kind)));
            // The play requests must carry the two URLs from index 1 of each content, in list
            // order.
            Assert.Equal(new[] { "http://api.example/v1/image/files/a.amr", "http://api.example/v1/image/files/b.amr" },
                DeviceHook.History.Where(r => r.Kind == "play").Select(r => r.Message));
        }

        [Fact]
        public void TapAnImage_OpensTheViewer_TapClosesIt()
        {
            var main = SignIn("13800000108", 4);
            Send(Other("13900000104"), ChatMessageType.UserMessage, ChatCache.user.id, "http://api.example/v1/image/files/s.png,http://api.example/v1/image/files/b.png", ContentType.Chat_Image);
            var chat = OpenChat(main, "陈静");
            TapIn(chat, Messages(chat)[0], "imgLayout");
            Assert.True(Until(() => Top is ChatImgs));
            var big = Top.Descendants().OfType<BigImageCell>().Single();
            var img = Find<Image>(big, "img");
            // The viewer shows the big URL, index 1 of the image content.
            Assert.Equal("http://api.example/v1/image/files/b.png", ((UriImageSource)img.Source).Uri.ToString());
            DeviceLoop.Run(() => ((MR.Gestures.IGestureAwareControl)img).SendTapped());
            Assert.True(Until(() => Top == chat));
        }

        [Fact]
        public void AMessageFromAnotherUser_ReachesTheList_TheBadge_AndTheOpenChat_OverTheWebsocket()
        {
            var counts = new List<int>();
            // Records every unread total published on Chat_RefreshNumberCount, so the badge can be
            // checked later.
            GM.Chat_RefreshNumberCount.Sub<int>(this, (s, n) => counts.Add(n));
            var main = SignIn("13800000109", 5);
            var me = ChatCache.user.id;
            // The other user only sends once Fx.Server.Chat.Count(me) reports 1 for this user.
            Assert.True(Until(() => Fx.Server.Chat.Count(me) == 1));
            var other = Other("13900000104");
            Send(other, ChatMessageType.UserMessage, me, "螺纹钢还有货吗?");
            Assert.True(Until(() => List(main, "chatview").Items.Cast<ChatIndex>().Any(c => c.Name == "陈静")));
            var row = List(main, "chatview").Items.Cast<ChatIndex>().Single(c => c.Name == "陈静");
            // The new row shows the text with one unread.
            Assert.Equal(("螺纹钢还有货吗?", 1), (row.Content, row.Number));
            // The badge's last published value must be that single unread.
            Assert.True(Until(() => counts.LastOrDefault() == 1), string.Join(",", counts));
            // A message for a chat that is not open vibrates the device exactly once.
            Assert.Single(DeviceHook.History, r => r.Kind == "vibrate");

            var chat = OpenChat(main, "陈静");
            Send(other, ChatMessageType.UserMessage, me, "今天发货");
            Assert.True(Until(() => Messages(chat).Select(m => m.Content).SequenceEqual(new[] { "螺纹钢还有货吗?", "今天发货" })));
            // The count stays at one, so the second message, which arrives in the chat on screen,
            // caused no new vibration.
            Assert.Single(DeviceHook.History, r => r.Kind == "vibrate");   // not for the chat on screen
            var prices = string.Concat(Enumerable.Range(1, 400).Select(i => "螺纹钢" + i + "号库3850元;"));   // longer than one receive
            Send(other, ChatMessageType.UserMessage, me, prices);
            // The long text must arrive whole and as one message.
            Assert.True(Until(() => Messages(chat).Any(m => m.Content == prices)));

            // With ISSHOCKKEY false and ISVOICEKEY true, a new group message rings but does not
            // vibrate, which the checks below confirm.
            CacheUtility.Add("ISSHOCKKEY", false);
            CacheUtility.Add("ISVOICEKEY", true);
            try
            {
                Send(other, ChatMessageType.GroupMessage, 5, "上海钢材群里谁有热卷?");
                // The ring is detected as a "play" entry containing "ring".
                Assert.True(Until(() => Shown("play").Contains("ring")), string.Join("\n", DeviceHook.History));
                Assert.Single(DeviceHook.History, r => r.Kind == "vibrate");
            }
            finally
            {
                // Removing the keys in finally keeps these settings from reaching later tests even
                // when an assertion fails.
                CacheUtility.Remove("ISSHOCKKEY");
                CacheUtility.Remove("ISVOICEKEY");
            }
        }

        [Fact]
        public void TapATextBubble_ShowsTheFullText_TapGoesBack()
        {
            var chat = OpenChat(SignIn("13800000110", 1), "西安钢材");
            // Tapping a text bubble opens ChatTxt holding the full text.
            TapIn(chat, Messages(chat)[0], "textLabel");
            Assert.True(Until(() => Top is ChatTxt));
            var label = Find<Label>(Top, "clabel");
            Assert.Equal("今天西安螺纹钢价格稳中有升，有需要的朋友联系我。", label.Text);
            // Tapping the full text closes ChatTxt.
            DeviceLoop.Run(() => ((MR.Gestures.IGestureAwareControl)label).SendTapped());
            Assert.True(Until(() => Top == chat));
        }

        [Fact]
        public void LongPress_RevokesOnesOwnMessage_AndAMessageTheOtherRevokesGoesToo()
        {
            var main = SignIn("13800000111", 4);
            var other = Other("13900000104");
            // The send response's Message.Id is kept, so the other user can revoke that message
            // later.
            var theirs = Send(other, ChatMessageType.UserMessage, ChatCache.user.id, "报价发错了")["Message"].Value<int>("Id");
            var chat = OpenChat(main, "陈静");
            Type(chat, "econtent", "收到");
            Click(chat, "sendbtn");
            Assert.True(Until(() => Messages(chat).Count == 2));
            var mine = Messages(chat)[1];

            // Every action sheet is answered with the revoke option.
            DeviceHook.Answer = r => r.Kind == "actionsheet" ? "撤回" : null;
            DeviceLoop.Run(() => ((MR.Gestures.IGestureAwareControl)Find<View>(List(chat, "chatList").CellFor(mine), "textLabel")).SendLongPressing());
            // The revoked message leaves the list and exactly one revoke notice takes its place.
            Assert.True(Until(() => Messages(chat).Count(m => m.ContentType == ContentType.Chat_Revoke) == 1 && !Messages(chat).Contains(mine)));
            // The sheet offered four options in this order.
            Assert.Equal(new[] { "复制", "转发", "撤回", "取消" }, DeviceHook.History.Last(r => r.Kind == "actionsheet").Options);
            // The server store deletes the revoked message as well.
            Assert.DoesNotContain(Fx.Server.Store.Data.Messages, m => m.Id == mine.Id);
            Assert.Equal("你撤回了一条消息", List(chat, "chatList").CellFor(Messages(chat).Last()).Descendants().OfType<Label>().Single().Text);

            // A revoke is sent as a Chat_Revoke message whose content is the target's id as text.
            Send(other, ChatMessageType.UserMessage, ChatCache.user.id, theirs.ToString(), ContentType.Chat_Revoke);
            // Now there are two notices, and the other user's message is gone from the list.
            Assert.True(Until(() => Messages(chat).Count(m => m.ContentType == ContentType.Chat_Revoke) == 2 && Messages(chat).All(m => m.Id != theirs)));
            // A notice for someone else's revoke names that user. The notice for one's own revoke
            // uses the first-person text above.
            Assert.Equal("陈静撤回了一条消息", List(chat, "chatList").CellFor(Messages(chat).Last()).Descendants().OfType<Label>().Single().Text);
        }

        [Fact]
        public void ThePhoneButtonOfAUserChat_DialsTheUser()
        {
            var main = SignIn("13800000112", 4);
            Send(Other("13900000104"), ChatMessageType.UserMessage, ChatCache.user.id, "请回电");
            var chat = OpenChat(main, "陈静");
            // A user chat is titled with the user's name alone, with no count.
            Assert.True(Until(() => chat.Title == "陈静"));
            var phone = chat.ToolbarItems.Single();
            Assert.Equal("tell_white.png", phone.Icon.File);
            // The confirmation alert is accepted, which leads to the dial request.
            DeviceHook.Answer = r => r.Kind == "alert" ? "确定" : null;
            DeviceLoop.Run(() => phone.Activate());
            // The dial request must carry the other user's mobile.
            Assert.True(Until(() => Shown("dial").Contains("13900000104")));
            Assert.Equal("点击确定给陈静拨打电话.", DeviceHook.History.Single(r => r.Kind == "alert").Message);
        }

        // A user registered with the password Other() uses, in the circles.
        (int, string) NewOther(string mobile, params int[] circles)
        {
            // The returned pair is what Post sends as the uid and token headers.
            Register(mobile, "123456", circles);
            return Other(mobile);
        }

        /// <summary>
        /// The cast throws for a view that is not gesture-aware. The gesture's bool result is
        /// discarded.
        /// </summary>
        static void Gesture(Element view, Func<MR.Gestures.IGestureAwareControl, bool> gesture) =>
            DeviceLoop.Run(() => gesture((MR.Gestures.IGestureAwareControl)view));

        [Fact]
        public void SearchAUser_AndChat_OrSeeThatNoneMatches()
        {
            var main = SignIn("13800000113", 1);
            // Clicks the control identified by the search placeholder text, which opens
            // ChatSearchUser.
            Click(main, "搜索姓名、公司名、手机号");
            Assert.True(Until(() => Top is ChatSearchUser));
            var search = Top;
            Type(search, "search", "不存在的公司");
            // A search with no match shows the searchTip panel, which must hold a single label.
            Assert.True(Until(() => Find<StackLayout>(search, "searchTip").IsVisible));
            var tip = Find<StackLayout>(search, "searchTip").Children.Single();
            Assert.Equal("没有相关联系人，进入钢企名录找找看？", ((Label)tip).Text);
            // Tapping the tip opens the EntdirMain directory page.
            Gesture(tip, g => g.SendTapped());
            Assert.True(Until(() => Top is Pages.tool.entdir.EntdirMain));
            // Popping the directory returns to the search page, which is reused for the next
            // search.
            DeviceLoop.Invoke(() => Nav.PopAsync());
            Type(search, "search", "恒达");
            var users = List(search, "userlist");
            // Exactly one user matches, and the list becomes visible.
            Assert.True(Until(() => users.Items.Count == 1 && users.IsVisible));
            Assert.Equal("13900000102", ((Model.Server.ServerUser)users.Items[0]).mobile);
            // Tapping the found user opens a user chat titled with that user's name.
            DeviceLoop.Run(() => users.TemplatedItems[0].SendTapped());
            Assert.True(Until(() => Top is Chat && ((Chat)Top).Title == "李秀梅"));
        }

        [Fact]
        public void AnotherUsersProfile_FromTheGroupChat_ShowsTheCard_TheAvatar_AndSendsAMessage()
        {
            var chat = OpenChat(SignIn("13800000114", 1), "西安钢材");
            // Tapping the sender's avatar opens that sender's card.
            TapIn(chat, Messages(chat)[0], "avatar");
            Assert.True(Until(() => Top is ChatOtherInfo && Find<Label>(Top, "name").Text == "王建国"), Top + string.Join("\n", DeviceHook.History));
            var info = Top;
            // The card labels are compared in this order: mobile, short company name, circles, sex
            // and nickname.
            Assert.Equal(new[] { "13900000101", "华通钢贸", "西安钢材、西安不锈钢", "男", "未设置" },
                new[] { "mobile", "companyshort", "circle", "sex", "nick" }.Select(n => Find<Label>(info, n).Text));
            // Tapping the card's avatar opens the image viewer on the user's avatar.
            Tap(info, "avatar");
            Assert.True(Until(() => Top is ChatImgs));
            Assert.Equal("http://api.example/v1/image/files/default_man_101.png", ((UriImageSource)Find<Image>(Top.Descendants().OfType<BigImageCell>().Single(), "img").Source).Uri.ToString());
            DeviceLoop.Invoke(() => Nav.PopAsync());
            Click(info, "send");
            // Send opens a new user chat rather than returning to the group chat.
            Assert.True(Until(() => Top is Chat && Top != chat && ((Chat)Top).Title == "王建国"));
            // The card is the page just below the new chat on the navigation stack.
            Assert.Same(info, Nav.NavigationStack[Nav.NavigationStack.Count - 2]);   // from a group the card stays below
        }

        [Fact]
        public void OwnProfile_FromOnesOwnBubble()
        {
            // Circle 14 starts with no messages, so the sent one is the only bubble.
            var chat = OpenChat(SignIn("13800000115", 14), "郑州钢材");
            Type(chat, "econtent", "大家好");
            Click(chat, "sendbtn");
            Assert.True(Until(() => Messages(chat).Count == 1));
            // Tapping one's own avatar opens ChatPersonalInfo rather than ChatOtherInfo.
            TapIn(chat, Messages(chat)[0], "avatar");
            Assert.True(Until(() => Top is ChatPersonalInfo));
            Assert.Equal(new[] { "张三", "13800000115", "郑州钢材", "男", "示例钢贸" },
                new[] { "name", "mobile", "circle", "sex", "companyshort" }.Select(n => Find<Label>(Top, n).Text));
        }

        [Fact]
        public void SetANickname_ShowsItOnTheCardAndInTheList_AndTheServerKeepsIt()
        {
            var main = SignIn("13800000116", 7);
            // The second user joins the same circle 7. The user chat appears in the list under
            // that user's name.
            var other = NewOther("13800000216", 7);
            Send(other, ChatMessageType.UserMessage, ChatCache.user.id, "你好");
            var chat = OpenChat(main, "张三");
            TapIn(chat, Messages(chat)[0], "avatar");
            // The card starts with no nickname set.
            Assert.True(Until(() => Top is ChatOtherInfo && Find<Label>(Top, "nick").Text == "未设置"));
            // The nickname prompt is answered with "老张".
            DeviceHook.Answer = r => r.Kind == "prompt" ? "老张" : null;
            Tap(Top, "nickbtn");
            // Toasted checks for the success toast.
            Toasted("设置成功");
            Assert.Equal("老张", Find<Label>(Top, "nick").Text);
            // The prompt's title names the user being renamed.
            Assert.Equal("设置张三的昵称", DeviceHook.History.Single(r => r.Kind == "prompt").Title);
            // The chat list row takes the nickname in place of the name.
            Assert.True(Until(() => List(main, "chatview").Items.Cast<ChatIndex>().Any(c => c.Name == "老张")));
            // The server stores the nickname keyed by the owner, the target and the text.
            Assert.Contains(Fx.Server.Store.Data.Nicknames, n => n.Uid == ChatCache.user.id && n.TargetUid == other.Item1 && n.NickName == "老张");
        }

        [Fact]
        public void GroupReminderSwitch_IsKeptByTheServer_AndSilencesTheGroup()
        {
            var main = SignIn("13800000117", 8);
            var chat = OpenChat(main, "邯郸钢铁");
            // The group's only toolbar item opens GroupSet. The reminder switch starts toggled on.
            DeviceLoop.Run(() => chat.ToolbarItems.Single().Activate());
            Assert.True(Until(() => Top is GroupSet && Find<Switch>(Top, "isvoice").IsToggled));
            Assert.Equal("邯郸钢铁(" + Fx.Server.Store.Followers(8) + ")", Find<Label>(Top, "cname").Text);
            // Turning the switch off sends the setting to the server.
            DeviceLoop.Run(() => Find<Switch>(Top, "isvoice").IsToggled = false);
            // The store read happens under Fx.Server.Store.Sync, the lock used by the other reads
            // of server data here.
            Assert.True(Until(() => { lock (Fx.Server.Store.Sync) return Fx.Server.Store.Data.GroupPushes.Any(p => p.Uid == ChatCache.user.id && p.Gid == 8 && p.IsPush == 0); }));
            // The client's own group info also reports IsPush 0, so the setting was saved locally
            // too.
            Assert.True(Until(() => DeviceLoop.Invoke(() => NewChatClient.GetGroupInfo(8)).IsPush == 0));
            DeviceLoop.Invoke(() => Nav.PopToRootAsync());   // back to the 圈子 tab: no chat is open
            DeviceLoop.Pump(TimeSpan.FromMilliseconds(200));   // and the list it reloads on appearing is read
            var other = NewOther("13800000217", 8);
            Send(other, ChatMessageType.GroupMessage, 8, "邯郸今日钢坯价");
            // The message still reaches the list. The failure text dumps the rows, the open chat
            // and the device history.
            Assert.True(Until(() => List(main, "chatview").Items.Cast<ChatIndex>().Any(c => c.Content.EndsWith("邯郸今日钢坯价"))), string.Join("\n", List(main, "chatview").Items.Cast<ChatIndex>().Select(c => c.Name + c.Content + c.Number + " " + c.SendTime)) + (NewChatClient.OpenChatData?.Name ?? "-") + string.Join("\n", DeviceHook.History));
            // With reminders off, the group message causes no vibration.
            Assert.DoesNotContain(DeviceHook.History, r => r.Kind == "vibrate");
        }

        [Fact]
        public void GroupMembers_PageAndSearch_AndOneselfIsNotOpened()
        {
            // Registers ten members. The two-digit index gives mobiles 13800000300 to 13800000309,
            // for example i = 5 gives 13800000305, which is searched below.
            for (int i = 0; i < 10; i++) NewOther("138000003" + i.ToString("00"), 16);
            var chat = OpenChat(SignIn("13800000118", 16), "兰州钢材");
            // The count is read from the store, not assumed, so the checks hold whatever the
            // circle already contains.
            int members = Fx.Server.Store.Followers(16);   // 11, with any other part's users of 兰州钢材
            DeviceLoop.Run(() => chat.ToolbarItems.Single().Activate());
            Assert.True(Until(() => Top is GroupSet && Find<Label>(Top, "cname").Text == "兰州钢材(" + members + ")"));
            Tap(Top, "circleuser");
            Assert.True(Until(() => Top is ALLUser));
            var all = Top;
            var users = List(all, "userlist");
            // The member list must load every follower of the circle.
            Assert.True(Until(() => users.Items.Count == members), users.Items.Count + string.Join("\n", DeviceHook.History));
            Assert.Equal("全部成员(" + members + ")", Find<Label>(all, "name").Text);
            DeviceLoop.Run(() => users.ScrollTo(users.Items.Last(), ScrollToPosition.End, false));
            // Scrolling to the last member shows the end-of-list footer text.
            Assert.True(Until(() => Find<Label>(all, "footerLable").Text == "客官你看的太快了.已经没有更多了."));

            Type(all, "search", "13800000118");
            Assert.True(Until(() => users.Items.Count == 1));
            TapItem(users, users.Items[0]);
            // Tapping oneself only raises an alert and opens no profile.
            Assert.Equal("这是你自己的资料！", Shown("alert").Last());
            Type(all, "search", "13800000305");
            Assert.True(Until(() => users.Items.Count == 1 && ((Model.Server.ServerUser)users.Items[0]).mobile == "13800000305"));
            TapItem(users, users.Items[0]);
            // Tapping another member opens their card.
            Assert.True(Until(() => Top is ChatOtherInfo && Find<Label>(Top, "mobile").Text == "13800000305"));
        }

        [Fact]
        public void ForwardAText_ToSeveralChats_ButNotIntoTheOpenOne()
        {
            var main = SignIn("13800000119", 9);
            var other = Other("13900000104");
            var third = NewOther("13800000319", 9);
            Send(other, ChatMessageType.UserMessage, ChatCache.user.id, "无锡304报价15800");
            Send(third, ChatMessageType.UserMessage, ChatCache.user.id, "在吗");
            // The list holds group 9 and the two user chats.
            Assert.True(Until(() => List(main, "chatview").Items.Count == 3));
            var chat = OpenChat(main, "陈静");
            TapIn(chat, Messages(chat)[0], "textLabel");
            Assert.True(Until(() => Top is ChatTxt));
            // A long press on the full text opens the Multiselect picker of chats.
            Gesture(Find<Label>(Top, "clabel"), g => g.SendLongPressing());
            Assert.True(Until(() => Top is Multiselect));
            var pick = Top;
            var rows = List(pick, "chatview");
            Assert.True(Until(() => rows.Items.Count == 3));
            // The send button is the parent view of the SendCount label.
            var send = (View)Find<Label>(pick, "SendCount").Parent;
            TapView(send);
            // Sending with nothing selected only shows a toast.
            Toasted("请选择要分享的群或个人!");
            TapItem(rows, rows.Items.Cast<ChatIndex>().Single(c => c.Type == ChatIndexType.Group));
            TapItem(rows, rows.Items.Cast<ChatIndex>().Single(c => c.Id == third.Item1));
            // The button label counts the selected chats.
            Assert.Equal("确定(2)", Find<Label>(pick, "SendCount").Text);
            TapView(send);
            Toasted("转发成功");
            // The query is deferred, so each evaluation inside the wait reads the store again.
            var forwarded = Fx.Server.Store.Data.Messages.Where(m => m.Source == ChatCache.user.id && m.Content == "无锡304报价15800");
            Assert.True(Until(() => { lock (Fx.Server.Store.Sync) return forwarded.Count() == 2; }), string.Join("\n", Fx.Server.Store.Data.Messages.Select(m => m.Source + " " + m.Target + " " + m.Content)) + ChatCache.user.id);
            // The descending sort puts the group entry first only because GroupMessage has the
            // larger numeric value.
            Assert.Equal(new[] { ((int)ChatMessageType.GroupMessage, 9), ((int)ChatMessageType.UserMessage, third.Item1) }, forwarded.Select(m => (m.MessageType, m.Target)).OrderByDescending(t => t.Item1));
            // After forwarding, ChatTxt is on top again.
            Assert.True(Until(() => Top is ChatTxt));
            DeviceLoop.Invoke(() => Nav.PopAsync());
            Assert.True(Until(() => Top == chat));
            // The pause gives any stray forward into the open chat time to arrive before the
            // single-message check.
            DeviceLoop.Pump(TimeSpan.FromMilliseconds(300));
            Assert.Equal(new[] { "无锡304报价15800" }, Messages(chat).Select(m => m.Content));
        }

        [Fact]
        public void ShareToOneChat_SendsIt_OrSaysWhyNot()
        {
            var main = SignIn("13800000120", 10, 11);
            // Taking circle 11 out of the server's copy of the user leaves the client still
            // listing 广州钢材, so a share there fails on the server.
            lock (Fx.Server.Store.Sync) Fx.Server.Store.UserById(ChatCache.user.id).Cids.Remove(11);   // left 广州钢材 on another device
            var share = Open(() => new SendChatList { BindingContext = new ChatMessage { Content = "佛山不锈钢市场行情", ContentType = ContentType.Chat_Text } });
            var rows = List(share, "chatview");
            Assert.True(Until(() => rows.Items.Count == 2));
            // Every alert is answered with its first option, the confirmation.
            DeviceHook.Answer = r => r.Kind == "alert" ? r.Options[0] : null;
            TapItem(rows, rows.Items.Cast<ChatIndex>().Single(c => c.Name == "广州钢材"));
            // The server's refusal is shown as an alert.
            Assert.True(Until(() => Shown("alert").Contains("分享失败:用户不在群中")), string.Join("\n", DeviceHook.History));
            // A fresh SendChatList is opened for the second attempt.
            share = Open(() => new SendChatList { BindingContext = new ChatMessage { Content = "佛山不锈钢市场行情", ContentType = ContentType.Chat_Text } });
            rows = List(share, "chatview");
            Assert.True(Until(() => rows.Items.Count == 2));
            TapItem(rows, rows.Items.Cast<ChatIndex>().Single(c => c.Name == "佛山不锈钢"));
            Toasted("分享成功");
            // The confirmation alert names the chosen chat.
            Assert.Equal("发送给佛山不锈钢?", DeviceHook.History.Last(r => r.Kind == "alert").Message);
            Assert.Contains(Fx.Server.Store.Data.Messages, m => m.Target == 10 && m.Content == "佛山不锈钢市场行情");

            DeviceLoop.Invoke(() => Nav.PopToRootAsync());
            var chat = OpenChat(main, "广州钢材");
            Type(chat, "econtent", "还在群里吗");
            Click(chat, "sendbtn");
            // A normal send to the group the user left is refused with a toast.
            Toasted("用户不在群中");
            // The refused text stays in the input box.
            Assert.Equal("还在群里吗", Find<InputView>(chat, "econtent").Text);
        }

        [Fact]
        public void LongPressAUserRow_DeletesTheChat_AndItStaysDeleted()
        {
            var main = SignIn("13800000121", 12);
            Send(NewOther("13800000221", 12), ChatMessageType.UserMessage, ChatCache.user.id, "杭州有库存");
            var list = List(main, "chatview");
            Assert.True(Until(() => list.Items.Count == 2));
            var row = list.Items.Cast<ChatIndex>().Single(c => c.Type == ChatIndexType.User);
            DeviceHook.Answer = r => r.Kind == "alert" ? "是" : null;
            // A long press on the group row is tried first. Only one alert follows, for the user
            // row, so the group row is not offered for deletion.
            Gesture(((ViewCell)list.CellFor(list.Items.Cast<ChatIndex>().Single(c => c.Type == ChatIndexType.Group))).View, g => g.SendLongPressing());
            Gesture(((ViewCell)list.CellFor(row)).View, g => g.SendLongPressing());
            // Answering "是" removes the user row.
            Assert.True(Until(() => list.Items.Count == 1));
            Assert.Equal("是否删除与张三的聊天?", Shown("alert").Single());
            // Clearing the local database and reloading proves the deletion outlives the local
            // cache.
            NewChatClient.SyncClearLocalDB();
            Assert.True(DeviceLoop.Invoke(() => NewChatClient.InitLocalData()));
            Assert.DoesNotContain(DeviceLoop.Invoke(() => NewChatClient.GetIndexData()), c => c.Type == ChatIndexType.User);
        }

        [Fact]
        public void APushNotification_OpensItsChat()
        {
            var main = SignIn("13800000122", 13);
            var other = NewOther("13800000222", 13);
            var me = ChatCache.user.id;
            // MassageType 1 names a user chat. Source is the other user and Target is this user.
            DeviceLoop.Run(() => GM.App_ReceivePushData.Send(new PushData { ExtraData = JObject.FromObject(new { type = "msg", MassageType = 1, Source = other.Item1, Target = me }) }));
            Assert.True(Until(() => Top is Chat && ((Chat)Top).Title == "张三"));
            // MassageType 2 with Target 13 opens the group chat, titled with its member count.
            DeviceLoop.Run(() => GM.App_ReceivePushData.Send(new PushData { ExtraData = JObject.FromObject(new { type = "msg", MassageType = 2, Source = other.Item1, Target = 13 }) }));
            Assert.True(Until(() => Top is Chat && ((Chat)Top).Title?.StartsWith("成都钢材(") == true));
            // A stack of two means the group chat replaced the user chat instead of stacking on
            // it.
            Assert.Equal(2, Nav.NavigationStack.Count);   // the 圈子 tab and the chat
        }

        [Fact]
        public void LogIn_StartsTheEngine_GetsWhatCameWhileAway_ListsTheChats_AndCountsUnread()
        {
            // Registers before SignIn, so SignIn skips registration and the circles are 1 and 2.
            Register("13800000101", "secret1", 1, 2);
            // Sends while the user has never connected, so the message is waiting when the user
            // logs in.
            Send(Other("13900000104"), ChatMessageType.UserMessage, Fx.Server.Store.UserByMobile("13800000101").Id, "明天来提货");
            var counts = new List<int>();
            GM.Chat_RefreshNumberCount.Sub<int>(this, (s, n) => counts.Add(n));
            var main = SignIn("13800000101");
            var list = List(main, "chatview");
            Assert.True(Until(() => list.Items.Count == 3), string.Join(",", list.Items.Cast<ChatIndex>().Select(c => c.Name)));
            // After login the user has no offline entries left on the server.
            Assert.Empty(Fx.Server.Store.Data.Offline.Where(o => o.Uid == ChatCache.user.id));
            var rows = list.Items.Cast<ChatIndex>().ToList();
            // Names are sorted before comparing because the list order is not checked here.
            Assert.Equal(new[] { "西安不锈钢", "西安钢材", "陈静" }, rows.Select(r => r.Name).OrderBy(n => n));
            var away = rows.Single(r => r.Name == "陈静");
            // The message sent while away counts as one unread.
            Assert.Equal(("明天来提货", 1), (away.Content, away.Number));
            Assert.IsType<ChatListCell>(list.CellFor(away));
            var xian = rows.Single(r => r.Name == "西安钢材");
            Assert.Equal("李秀梅:304不锈钢卷板现货充足，欢迎咨询。", xian.Content);
            var cell = list.CellFor(xian);
            // Group rows use GroupChatListCell and user rows use ChatListCell.
            Assert.IsType<Template.GroupChatListCell>(cell);
            // The group's two seeded messages show as 2 unread.
            Assert.Equal("2", Find<Label>(cell, "number").Text);
            // The badge must publish the total of all rows' unread counts at some point.
            Assert.True(Until(() => counts.Contains(rows.Sum(r => r.Number))), string.Join(",", counts));
        }
    }
}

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
using ellavio.Pages.RegLogin;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace ellavio.Tests
{
    public class ChatTests : AppTest, IDisposable
    {
        public ChatTests(AppFixture fx) : base(fx)
        {
            NewChatClient.Stop().Wait();
            NewChatClient.SyncClearLocalDB();
        }

        // Closes the pages this test opened (a closed Chat no longer follows the player).
        void IDisposable.Dispose()
        {
            DeviceLoop.Invoke(() => Nav.PopToRootAsync());
            Dispose();
        }

        // Registers the user in the circles, opens the 圈子 tab (ChatView) and logs in through Login: the chat list of the tab.
        ChatMain SignIn(string mobile, params int[] circles)
        {
            Register(mobile, "secret1", circles);
            var view = new ChatView();
            Open(new ContentPage { Content = view });
            var login = Open(new Login());
            Type(login, "mobile", mobile);
            Type(login, "password", "secret1");
            Click(login, "loginbtn");
            Assert.True(Until(() => view.Descendants().OfType<ChatMain>().Any() && NewChatClient.Client.State == ClientState.Connected), string.Join("\n", DeviceHook.History));
            return view.Descendants().OfType<ChatMain>().Single();
        }

        // Another user, logged in through the server's HTTP API: (id, token).
        static (int, string) Other(string mobile)
        {
            var body = Post("http://api.mall.example/v1/index/LoginInfo", new Dictionary<string, string> { ["mobile"] = mobile, ["password"] = "123456" });
            return (body["data"]["user"].Value<int>("id"), body["data"]["user"].Value<string>("tokenid"));
        }

        static JObject Post(string url, Dictionary<string, string> form, (int, string) user = default)
        {
            var req = new HttpRequestMessage(HttpMethod.Post, url) { Content = new FormUrlEncodedContent(form) };
            req.Headers.Add("uid", user.Item1.ToString());
            req.Headers.Add("token", user.Item2 ?? "");
            return JObject.Parse(new HttpClient().SendAsync(req).Result.Content.ReadAsStringAsync().Result);
        }

        // The other user sends through the chat server's HTTP API.
        static JObject Send((int, string) from, ChatMessageType type, int target, string content, ContentType ct = ContentType.Chat_Text) =>
            Post("http://newchatapi.example:34568/v1/message/Send", new Dictionary<string, string>
            {
                ["type"] = ((int)type).ToString(), ["target"] = target.ToString(), ["content"] = content, ["contenttype"] = ((int)ct).ToString(),
            }, from);

        static ListView List(Element page, string name) => Find<ListView>(page, name);

        // Taps a chat row and waits for its messages.
        Chat OpenChat(ChatMain main, string name)
        {
            var list = List(main, "chatview");
            Assert.True(Until(() => list.Items.Cast<ChatIndex>().Any(c => c.Name == name)), string.Join(",", list.Items.Cast<ChatIndex>().Select(c => c.Name)));
            TapItem(list, list.Items.Cast<ChatIndex>().First(c => c.Name == name));
            Assert.True(Until(() => Top is Chat));
            var chat = (Chat)Top;
            Assert.True(Until(() => Find<Label>(chat, "headerLabel").Text != "加载中.."));
            return chat;
        }

        static List<ChatMessage> Messages(Chat chat) => List(chat, "chatList").Items.Cast<ChatMessage>().ToList();

        // The text a bubble shows.
        static string Bubble(Chat chat, ChatMessage cm) => Find<Label>(List(chat, "chatList").CellFor(cm), "textLabel").Text;

        static void TapView(View view) => DeviceLoop.Run(() => ((TapGestureRecognizer)view.GestureRecognizers[0]).SendTapped(view));

        [Fact]
        public void C4_OpenAGroupChat_ShowsItsMessages_NameAndMemberCount_AndTheSettingsButton()
        {
            var main = SignIn("13800000102", 1);
            var chat = OpenChat(main, "西安钢材");
            Assert.Equal(new[] { "今天西安螺纹钢价格稳中有升，有需要的朋友联系我。", "304不锈钢卷板现货充足，欢迎咨询。" }, Messages(chat).Select(m => Bubble(chat, m)));
            Assert.Equal("王建国", Find<Label>(List(chat, "chatList").CellFor(Messages(chat)[0]), "name").Text);
            Assert.True(Until(() => chat.Title == "西安钢材(" + Fx.Server.Store.Followers(1) + ")"), chat.Title);
            Assert.Equal("下拉加载更多聊天.", Find<Label>(chat, "headerLabel").Text);
            Assert.Equal("my_icon08_white.png", chat.ToolbarItems.Single().Icon.File);
        }

        [Fact]
        public void C5_PullToRefresh_LoadsOlderMessagesFromTheServer()
        {
            var other = Other("13900000103");
            for (int i = 1; i <= 20; i++) Send(other, ChatMessageType.GroupMessage, 3, "宝鸡钢管报价" + i);
            var chat = OpenChat(SignIn("13800000103", 3), "宝鸡钢管");
            Assert.Equal(15, Messages(chat).Count);
            Assert.Equal("宝鸡钢管报价6", Messages(chat)[0].Content);
            Assert.True(DeviceLoop.Run(() => List(chat, "chatList").SendRefreshing()));
            Assert.True(Until(() => Messages(chat).Count == 20 && !List(chat, "chatList").IsRefreshing));
            Assert.Equal(Enumerable.Range(1, 20).Select(i => "宝鸡钢管报价" + i), Messages(chat).Select(m => m.Content));
        }

        [Fact]
        public void C6_SendTextAndEmoji_AppearsInTheChat_AndTheServerStoresIt()
        {
            var chat = OpenChat(SignIn("13800000104", 2), "西安不锈钢");
            Type(chat, "econtent", "有货吗");
            Click(chat, "sendbtn");
            Assert.True(Until(() => Messages(chat).Any(m => m.Content == "有货吗")));
            Assert.Equal("", Find<InputView>(chat, "econtent").Text);

            var emojiTab = Find<Grid>(chat, "emojiTab");
            TapView(Find<Image>(chat, "emoji"));
            Assert.True(emojiTab.IsVisible);
            TapView(emojiTab.Children[0]);
            TapView(emojiTab.Children[1]);
            TapView(emojiTab.Children.Last());
            Assert.Equal("\U0001F620", Find<InputView>(chat, "econtent").Text); // 😠 😩, then ⌫ takes the whole 😩
            DeviceLoop.Run(() => Find<InputView>(chat, "econtent").SendCompleted());
            Assert.True(Until(() => Messages(chat).Any(m => m.Content == "\U0001F620")));
            var stored = Fx.Server.Store.Data.Messages.Where(m => m.Target == 2 && m.Source == ChatCache.user.id).Select(m => m.Content);
            Assert.Equal(new[] { "有货吗", "\U0001F620" }, stored);
        }

        // The chat row of another user appears once they send something.
        static void WaitRow(ChatMain main, string name) =>
            Assert.True(DeviceLoop.RunUntil(() => List(main, "chatview").Items.Cast<ChatIndex>().Any(c => c.Name == name), TimeSpan.FromSeconds(10)));

        // Taps the view of a cell that holds the TapGestureRecognizer of this x:Name, or raises Tapped on a gesture view.
        static void TapIn(Chat chat, ChatMessage cm, string name)
        {
            var cell = List(chat, "chatList").CellFor(cm);
            var target = cell.FindByName(name);
            if (target is TapGestureRecognizer tap)
                TapView(cell.Descendants().OfType<View>().First(v => v.GestureRecognizers.Contains(tap)));
            else
                DeviceLoop.Run(() => ((MR.Gestures.IGestureAwareControl)target).SendTapped());
        }

        static string Png()
        {
            var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
            System.IO.File.WriteAllBytes(path, EllavioServer.Images.Placeholder("photo"));
            return path;
        }

        [Fact]
        public void C7_SendImages_PickedInTheGallery_AreUploadedAndSent()
        {
            var chat = OpenChat(SignIn("13800000105", 2), "西安不锈钢");
            var picked = new[] { Png(), Png() };
            DeviceHook.Answer = r => r.Kind == "pickphoto" ? string.Join("|", picked) : null;
            Tap(chat, "sendimg");
            Assert.True(Until(() => Messages(chat).Count(m => m.ContentType == ContentType.Chat_Image) == 2), string.Join("\n", DeviceHook.History));
            var sent = Messages(chat).Last();
            var big = sent.Content.Split(',')[1];
            Assert.Equal(System.IO.File.ReadAllBytes(picked[1]), new HttpClient().GetByteArrayAsync(big).Result);
            var shown = (UriImageSource)Find<Image>(List(chat, "chatList").CellFor(sent), "image").Source;
            Assert.Equal(sent.Content.Split(',')[0], shown.Uri.ToString());
        }

        [Fact]
        public void C8_HoldToTalk_RecordsUploadsAndSendsTheVoice()
        {
            var chat = OpenChat(SignIn("13800000106", 2), "西安不锈钢");
            DeviceHook.Answer = r => { if (r.Kind == "record" && r.Title == "stop") System.IO.File.WriteAllBytes(r.Message, new byte[] { 35, 33, 65, 77, 82, 10 }); return null; };
            Tap(chat, "switch");
            var button = Find<Control.TouchButton>(chat, "audio");
            Assert.True(button.IsVisible);
            Assert.False(Find<InputView>(chat, "econtent").IsVisible);
            DeviceLoop.Run(() => button.SendTouchDown());
            Assert.IsType<Common.Dialogs.CDialog>(Rg.Plugins.Popup.Services.PopupNavigation.PopupStack.Single());
            DeviceLoop.Run(() => button.SendTouchUp());
            Assert.True(Until(() => Messages(chat).Any(m => m.ContentType == ContentType.Chat_Audio)), string.Join("\n", DeviceHook.History));
            Assert.Empty(Rg.Plugins.Popup.Services.PopupNavigation.PopupStack);
            var voice = Messages(chat).Single(m => m.ContentType == ContentType.Chat_Audio);
            Assert.Equal("1″", Find<Label>(List(chat, "chatList").CellFor(voice), "content").Text);
            Assert.Equal(new byte[] { 35, 33, 65, 77, 82, 10 }, new HttpClient().GetByteArrayAsync(voice.Content.Split(',')[1]).Result);
        }

        [Fact]
        public void C9_TapAVoice_PlaysItAndTheNextOnes_InOrder()
        {
            var main = SignIn("13800000107", 4);
            var other = Other("13900000104");
            Send(other, ChatMessageType.UserMessage, ChatCache.user.id, "2,http://api.example/v1/image/files/a.amr", ContentType.Chat_Audio);
            Send(other, ChatMessageType.UserMessage, ChatCache.user.id, "3,http://api.example/v1/image/files/b.amr", ContentType.Chat_Audio);
            WaitRow(main, "陈静");
            var chat = OpenChat(main, "陈静");
            Assert.Equal("2″", Find<Label>(List(chat, "chatList").CellFor(Messages(chat)[0]), "content").Text);
            TapIn(chat, Messages(chat)[0], "audio");
            Assert.True(Until(() => Shown("play").Count >= 2));
            Assert.Equal(new[] { "http://api.example/v1/image/files/a.amr", "http://api.example/v1/image/files/b.amr" },
                DeviceHook.History.Where(r => r.Kind == "play").Select(r => r.Message));
        }

        [Fact]
        public void C12_TapAnImage_OpensTheViewer_TapClosesIt()
        {
            var main = SignIn("13800000108", 4);
            Send(Other("13900000104"), ChatMessageType.UserMessage, ChatCache.user.id, "http://api.example/v1/image/files/s.png,http://api.example/v1/image/files/b.png", ContentType.Chat_Image);
            WaitRow(main, "陈静");
            var chat = OpenChat(main, "陈静");
            TapIn(chat, Messages(chat)[0], "imgLayout");
            Assert.True(Until(() => Top is ChatImgs));
            var big = Top.Descendants().OfType<BigImageCell>().Single();
            var img = Find<Image>(big, "img");
            Assert.Equal("http://api.example/v1/image/files/b.png", ((UriImageSource)img.Source).Uri.ToString());
            DeviceLoop.Run(() => ((MR.Gestures.IGestureAwareControl)img).SendTapped());
            Assert.True(Until(() => Top == chat));
        }

        [Fact]
        public void C1_C2_C3_LogIn_StartsTheEngine_ListsTheChats_AndCountsUnread()
        {
            var counts = new List<int>();
            GM.Chat_RefreshNumberCount.Sub<int>(this, (s, n) => counts.Add(n));
            var main = SignIn("13800000101", 1, 2);
            var list = List(main, "chatview");
            Assert.True(Until(() => list.Items.Count == 2), string.Join("\n", list.Items.Cast<ChatIndex>().Select(c => c.Name)));
            var rows = list.Items.Cast<ChatIndex>().ToList();
            Assert.Equal(new[] { "西安不锈钢", "西安钢材" }, rows.Select(r => r.Name).OrderBy(n => n));
            var xian = rows.Single(r => r.Name == "西安钢材");
            Assert.Equal("李秀梅:304不锈钢卷板现货充足，欢迎咨询。", xian.Content);
            var cell = list.CellFor(xian);
            Assert.IsType<Template.GroupChatListCell>(cell);
            Assert.Equal("2", Find<Label>(cell, "number").Text);
            Assert.True(Until(() => counts.Contains(rows.Sum(r => r.Number))), string.Join(",", counts));
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using ellavio.Logic.Chat;
using ellavio.Logic.Utility;
using ellavio.Model.DB;
using ellavio.Model.Massage;
using ellavio.Pages.Chat;
using ellavio.Pages.RegLogin;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace ellavio.Tests
{
    public class ChatTests : AppTest
    {
        public ChatTests(AppFixture fx) : base(fx)
        {
            NewChatClient.Stop().Wait();
            NewChatClient.SyncClearLocalDB();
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

        [Fact]
        public void C1_C2_C3_LogIn_StartsTheEngine_ListsTheChats_AndCountsUnread()
        {
            var counts = new List<int>();
            GM.Chat_RefreshNumberCount.Sub<int>(this, (s, n) => counts.Add(n));
            var main = SignIn("13800000101", 1, 2);
            var list = List(main, "chatview");
            Assert.True(Until(() => list.Items.Count == 2), string.Join("\n", list.Items.Cast<ChatIndex>().Select(c => c.Name)));
            var rows = list.Items.Cast<ChatIndex>().ToList();
            Assert.Equal(new[] { "西安钢材", "西安不锈钢" }, rows.Select(r => r.Name));
            Assert.Contains("304不锈钢卷板", rows[0].Content);
            Assert.True(Until(() => counts.Contains(2)), string.Join(",", counts) + " / " + string.Join(",", rows.Select(r => r.Number)));
        }
    }
}

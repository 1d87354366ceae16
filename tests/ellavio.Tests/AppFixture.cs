using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using ellavio.Logic;
using ellavio.Logic.Utility;
using ellavio.Model.Server;
using EllavioServer;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ellavio.Tests
{
    // Starts the replacement server in-process on a free port with a fresh data folder, points the app
    // at it (HttpClient.DefaultProxy), keeps app data in a temp folder, and starts App on the device.
    public sealed class AppFixture : IDisposable
    {
        public readonly ServerHost Server;
        readonly string root = Path.Combine(Path.GetTempPath(), "ellavio-tests-" + Guid.NewGuid().ToString("N"));

        public AppFixture()
        {
            Environment.SetEnvironmentVariable("ELLAVIO_DATA", Path.Combine(root, "app"));
            Server = ServerHost.Start(0, Path.Combine(root, "server"));
            Server.Store.Print = line => { };
            HttpClient.DefaultProxy = new WebProxy(Server.ProxyUri);
            Forms.Init(new Android.App.Activity());
        }

        public void Dispose()
        {
            Server.Dispose();
            try { Directory.Delete(root, true); } catch (IOException) { }
        }
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture> { }

    // A fresh, logged-out app for each test, with the given page on top of a blank root page.
    [Collection("app")]
    public abstract class AppTest : IDisposable
    {
        protected readonly AppFixture Fx;
        protected readonly App App;
        protected readonly List<string> Answers = new List<string>();

        protected AppTest(AppFixture fx)
        {
            Fx = fx;
            DeviceLoop.Run(() => { });   // what the last test's views left on the device loop runs before this test's state
            MessagingCenter.ClearSubscribers();
            DeviceHook.History.Clear();
            DeviceHook.Answer = r => r.Kind == "location" ? "34.26,108.95" : null;
            UserInfo.RemoveUser();
            ChatCache.user = new ServerUser();
            App = new SectionApp();
            App.SendStart();
        }

        // The app with a blank root page instead of its start (AdPage / MainPage): a section's test puts its view there.
        sealed class SectionApp : App
        {
            protected override Page FirstPage() => new NavigationPage(new ContentPage());
        }

        public void Dispose() => DeviceHook.Answer = null;

        protected INavigation Nav => App.MainPage.Navigation;
        protected Page Top => Nav.NavigationStack.Last();

        protected T Open<T>(T page) where T : Page
        {
            DeviceLoop.Invoke(() => Nav.PushAsync(page));
            return page;
        }

        protected static T Find<T>(Element page, string name) where T : Element => page.FindByName<T>(name);

        protected static void Type(Element page, string entry, string text) =>
            DeviceLoop.Run(() => Find<InputView>(page, entry).Text = text);

        // Clicks a button by x:Name or by its text.
        protected static void Click(Element page, string button) => DeviceLoop.Run(() =>
            (page.FindByName(button) as Button ?? page.Descendants().OfType<Button>().First(b => b.Text == button)).SendClicked());

        // Taps the view that holds the TapGestureRecognizer of this x:Name.
        protected static void Tap(Element page, string recognizer)
        {
            var tap = Find<TapGestureRecognizer>(page, recognizer);
            var view = page.Descendants().OfType<View>().First(v => v.GestureRecognizers.Contains(tap));
            DeviceLoop.Run(() => tap.SendTapped(view));
        }

        protected static void TapItem(ListView list, object item) => DeviceLoop.Run(() => list.TapItem(item));

        protected static bool Until(Func<bool> condition, int seconds = 10) =>
            DeviceLoop.RunUntil(condition, TimeSpan.FromSeconds(seconds));

        // The toasts and alerts the user was shown, newest last.
        protected static List<string> Shown(params string[] kinds) =>
            DeviceHook.History.Where(r => kinds.Contains(r.Kind)).Select(r => r.Title ?? r.Message).ToList();

        protected static void Toasted(string text) =>
            Assert.True(Until(() => Shown("toast").Contains(text)), "no toast " + text + " in:\n" + string.Join("\n", DeviceHook.History));

        // A registered account made through the server's own endpoints (not through the app's pages).
        protected void Register(string mobile, string password, params int[] circles)
        {
            var http = new HttpClient();
            string Post(string action, Dictionary<string, string> form, string token = "", string uid = "")
            {
                var req = new HttpRequestMessage(HttpMethod.Post, "http://api.mall.example/v1/" + action) { Content = new FormUrlEncodedContent(form) };
                req.Headers.Add("tokenid", token);
                req.Headers.Add("uid", uid);
                var body = JObject.Parse(http.SendAsync(req).Result.Content.ReadAsStringAsync().Result);
                Assert.True(body.Value<int>("status") == 1, action + ": " + body["error"]);
                return body["data"].ToString();
            }
            http.GetAsync("http://api.mall.example/v1/verification/GetImgCode/?mobile=" + mobile).Wait();
            Post("verification/GetCode", new Dictionary<string, string> { ["mobile"] = mobile, ["imgcode"] = Fx.Server.Captcha(mobile) });
            var data = JObject.Parse(Post("user/AddUsersNew", new Dictionary<string, string> { ["mobile"] = mobile, ["code"] = Fx.Server.SmsCode(mobile), ["password"] = password }));
            if (circles.Length > 0)
                Post("user/UpdateUsersCircle", new Dictionary<string, string> { ["name"] = "张三", ["sex"] = "1", ["companyshort"] = "示例钢贸", ["cidlist"] = string.Join(",", circles) },
                    (string)data["token"], (string)data["id"]);
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using ellavio.Logic;
using ellavio.Logic.Utility;
using ellavio.Model.Server;
using ellavio.Pages.My;
using ellavio.Pages.RegLogin;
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
            // The app's data and the server's data share this one temp root, so Dispose's single
            // delete removes both.
            Environment.SetEnvironmentVariable("ELLAVIO_DATA", Path.Combine(root, "app"));
            // Port 0 lets the server pick a free port, so two runs on one machine do not collide.
            Server = ServerHost.Start(0, Path.Combine(root, "server"));
            // The empty action discards the server's log lines so they do not fill the test
            // output.
            Server.Store.Print = line => { };
            // Every HttpClient in the process, including the tests' own, goes through the
            // in-process server. The .example host names in the tests are reserved and do not
            // resolve, so they are reachable only this way.
            HttpClient.DefaultProxy = new WebProxy(Server.ProxyUri);
            Forms.Init(new Android.App.Activity());
        }

        public void Dispose()
        {
            Server.Dispose();
            // A file still held open leaves the folder behind. This is ignored, since the folder
            // name is unique per run.
            try { Directory.Delete(root, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// Every test class in the "app" collection shares one AppFixture, and so one server store for
    /// the whole run. That is why each test uses its own mobile numbers.
    /// </summary>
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
            // Location prompts get a fixed coordinate, and every other kind of device request gets
            // null. Tests replace this for the kinds they answer.
            DeviceHook.Answer = r => r.Kind == "location" ? "34.26,108.95" : null;
            UserInfo.RemoveUser();
            ChatCache.user = new ServerUser();
            // The app is built and started on the device loop, as on the main thread, after the
            // reset above, so it starts logged out.
            App = DeviceLoop.Run(() => { var app = new SectionApp(); app.SendStart(); return app; });
        }

        // The app with a blank root page instead of its start (AdPage / MainPage): a section's test puts its view there.
        sealed class SectionApp : App
        {
            protected override Page FirstPage() => new NavigationPage(new ContentPage());
        }

        /// <summary>
        /// Only the answer hook is cleared here. The rest of the state is reset by the next test's
        /// constructor.
        /// </summary>
        public void Dispose() => DeviceHook.Answer = null;

        protected INavigation Nav => App.MainPage.Navigation;
        protected Page Top => Nav.NavigationStack.Last();

        protected T Open<T>(T page) where T : Page
        {
            DeviceLoop.Invoke(() => Nav.PushAsync(page));
            return page;
        }

        // A page made on the device loop, as the app makes its pages on the main thread, then opened.
        protected T Open<T>(Func<T> make) where T : Page => Open(DeviceLoop.Run(make));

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
            // The view search runs on the test thread; only the tap itself is raised on the device
            // loop.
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
            // The captcha image is requested first, so Captcha(mobile) has a code to read. The
            // image itself is discarded.
            new HttpClient().GetAsync("http://api.mall.example/v1/verification/GetImgCode/?mobile=" + mobile).Wait();
            Api("verification/GetCode", default, "mobile", mobile, "imgcode", Fx.Server.Captcha(mobile));
            var data = Api("user/AddUsersNew", default, "mobile", mobile, "code", Fx.Server.SmsCode(mobile), "password", password)["data"];
            // With no circles the account stays registered, but its profile and circle list are
            // left unset.
            if (circles.Length > 0)
                Api("user/UpdateUsersCircle", ((int)data["id"], (string)data["token"]),
                    "name", "张三", "sex", "1", "companyshort", "示例钢贸", "cidlist", string.Join(",", circles));
        }

        // A call to the app's API server as another client makes it, as the user (id, token); the reply must be status 1.
        protected static JObject Api(string action, (int, string) user, params string[] form)
        {
            var fields = new Dictionary<string, string>();
            // The form is name/value pairs: ("mobile", "138…") becomes mobile=138…. An odd count
            // throws at form[i + 1].
            for (int i = 0; i < form.Length; i += 2) fields[form[i]] = form[i + 1];
            var req = new HttpRequestMessage(HttpMethod.Post, "http://api.mall.example/v1/" + action) { Content = new FormUrlEncodedContent(fields) };
            req.Headers.Add("uid", user.Item1.ToString());
            // The default user (0, null) is sent as uid "0" with an empty token.
            req.Headers.Add("tokenid", user.Item2 ?? "");
            var body = JObject.Parse(new HttpClient().SendAsync(req).Result.Content.ReadAsStringAsync().Result);
            Assert.True(body.Value<int>("status") == 1, action + ": " + body["error"]);
            return body;
        }

        // Another user, logged in through the server's API: (id, token).
        protected static (int, string) Other(string mobile, string password = "123456")
        {
            var body = Api("index/LoginInfo", default, "mobile", mobile, "password", password);
            return (body["data"]["user"].Value<int>("id"), body["data"]["user"].Value<string>("tokenid"));
        }

        // Types the mobile and password into the Login page (a new one unless given) and taps 登录.
        protected void LogIn(string mobile, string password, Page login = null)
        {
            login = login ?? Open(() => new Login());
            Type(login, "mobile", mobile);
            Type(login, "password", password);
            Click(login, "loginbtn");
        }

        // 获取验证码 on a page with the mobile typed into entry (unless null): MyCode opens with the image captcha; answer it (the server's, unless given).
        protected MyCode AskSmsCode(Page page, string mobile, string captcha = null, string entry = "mobile")
        {
            if (entry != null) Type(page, entry, mobile);
            Click(page, "button_sms");
            // 获取验证码 opens MyCode. The captcha is typed only once its image has loaded as a stream.
            Assert.True(Until(() => Top is MyCode));
            var myCode = (MyCode)Top;
            Assert.True(Until(() => Find<Image>(myCode, "codeimg").Source is StreamImageSource));
            Type(myCode, "tcode", captcha ?? Fx.Server.Captcha(mobile));
            Click(myCode, "确认");
            return myCode;
        }

        // The tool tab as MainPage hosts it, then one of its entries tapped.
        protected T OpenTool<T>(string entry) where T : Page
        {
            var tab = DeviceLoop.Run(() => new Pages.tool.ToolMain());
            Open(() => new ContentPage { Content = tab });
            Tap(tab, entry);
            // On failure, the page that is on top and the device history show where the flow
            // stopped.
            Assert.True(Until(() => Top is T), Top.GetType().Name + "\n" + string.Join("\n", DeviceHook.History));
            return (T)Top;
        }

        // Taps the view by its first TapGestureRecognizer.
        protected static void TapView(View view) =>
            DeviceLoop.Run(() => view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view));

        // The user taps v: the nearest view from v up that handles a tap (every TapGestureRecognizer of it, or its MR.Gestures tap).
        protected static void TapOn(Element v)
        {
            for (Element e = v; e != null; e = e.Parent)
            {
                // The first view upward that has any TapGestureRecognizer takes the tap. A
                // gesture-aware control counts only if SendTapped returns true; otherwise the
                // search keeps climbing.
                if (e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                {
                    // ToList copies the recognizers, so a handler that changes GestureRecognizers
                    // cannot break the loop.
                    DeviceLoop.Run(() => { foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) tap.SendTapped(view); });
                    return;
                }
                if (e is MR.Gestures.IGestureAwareControl g && DeviceLoop.Run(() => g.SendTapped())) return;
            }
            Assert.Fail("nothing handles a tap on " + v);
        }

        // Taps the label of this text (or the image of this file).
        protected static void TapText(Element root, string text) =>
            TapOn(root.Descendants().First(e => e is Label l && l.Text == text || e is Image i && i.Source is FileImageSource f && f.File == text));

        // A picture file, as the gallery or the camera gives it.
        protected static string Png()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
            File.WriteAllBytes(path, Images.Placeholder("photo"));
            return path;
        }

        // The phone's network is off while action runs (the servers stay reachable).
        protected static void Offline(Action action)
        {
            Plugin.Connectivity.CrossConnectivity.Current.IsConnected = false;
            // The finally block turns the network back on even when action throws, so later tests
            // are not left offline.
            try { action(); }
            finally { Plugin.Connectivity.CrossConnectivity.Current.IsConnected = true; }
        }
    }
}

/*
 * Sets up the application. The constructor registers the platform service implementations with
 * DependencyService, prepares the local chat tables, and only then assigns MainPage, so both are
 * in place before FirstPage builds any page. FirstPage shows an ad page when an ad cache file from
 * a previous launch exists. Otherwise it wraps MainPage in a navigation page with the app's bar
 * colours. The lifecycle overrides each forward to a matching Send call.
 */
using System.IO;
using FormsControls.Base;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.DS;
using ellavio.DS.DSHelper;
using ellavio.Logic.Chat;
using ellavio.Model.Massage;

namespace ellavio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        /// <summary>
        /// 当前打开的聊天页（电子合同生成图片后在此聊天中发送）
        /// </summary>
        public static Pages.Chat.Chat openChatPage;

        public App()
        {
            InitializeComponent();
            //平台服务
            DependencyService.Register<IPush, PushService>();
            DependencyService.Register<IShare, ShareService>();
            DependencyService.Register<IExternal, ExternalService>();
            DependencyService.Register<IImageHelper, ImageHelperService>();
            DependencyService.Register<IResourcesHelper, ResourcesHelperService>();
            DependencyService.Register<IAudio, AudioService>();
            DependencyService.Register<INewsAudio, NewsAudioService>();
            //聊天本地数据库
            NewChatClient.SyncCreateTables();

            MainPage = FirstPage();
        }

        /// <summary>
        /// 首屏: 上次启动缓存了广告(NewsView 保存的 GetAdverts 数据)则先显示广告页, 否则直接进入主页
        /// </summary>
        protected virtual Page FirstPage()
        {
            // The cache file lives in the cache folder that FileHelper creates. Its presence alone
            // decides whether the ad page is shown.
            string filename = FileHelper.GetCacheDirectory() + "/ywgo_cache_adfilename.txt";
            if (File.Exists(filename))
            {
                // Only the first element of the cached JSON array is used. An empty array or text
                // that isn't a JSON array throws here instead of falling back to the main page.
                var ad = JArray.Parse(File.ReadAllText(filename))[0];
                // ptime and ctime are read as ints, and img and url as strings. They are passed to
                // AdPage in that order.
                return new Pages.AdPage(ad.Value<int>("ptime"), ad.Value<int>("ctime"), ad.Value<string>("img"), ad.Value<string>("url"));
            }
            var main = new Pages.MainPage();
            // Android gets the AnimationNavigationPage from FormsControls.Base and other platforms
            // get a plain NavigationPage. Both are typed as NavigationPage so the bar styling
            // below applies to either.
            NavigationPage nav = Device.RuntimePlatform == Device.Android ? new AnimationNavigationPage(main) : new NavigationPage(main);
            nav.BarBackgroundColor = Color.FromHex("#4bc1d2");
            nav.BarTextColor = Color.White;
            return nav;
        }

        protected override void OnStart()
        {
            GM.App_OnStart.Send();
        }

        protected override void OnSleep()
        {
            GM.App_OnSleep.Send();
        }

        protected override void OnResume()
        {
            GM.App_OnResume.Send();
        }
    }
}

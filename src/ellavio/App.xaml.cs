using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.DS;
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

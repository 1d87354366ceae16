/*
 * Shows the signed-in user's id and an invite count fetched from the server, and lets the user
 * share an invite message. The constructor sets the id label, starts page analytics and launches
 * the count request. Leaving through the back tap or the hardware back button ends the analytics
 * page session, and flag makes the back tap act only once.
 */
using FormsControls.Base;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace ellavio.Pages.My
{
    [XamlCompilation(XamlCompilationOptions.Compile)] //xaml快速加载模式
    public partial class MyInvite : ContentPage, IAnimationPage
    {
        public const string pageName = "ellavio.Pages.My.MyInvite";
        /// <summary>
        /// Set once the back tap has started popping, so repeated taps neither end analytics nor
        /// pop again.
        /// </summary>
        bool flag;
        /// <summary>
        /// Pushing this page slides it in from the left at normal duration.
        /// </summary>
        public IPageAnimation PageAnimation { get; } = new PushPageAnimation { Duration = AnimationDuration.Normal, Subtype = AnimationSubtype.FromLeft };
        public MyInvite()
        {
            InitializeComponent();
            //不显示原生导航栏
            NavigationPage.SetHasNavigationBar(this, false);
            // Reads the cached user, so that user must be set before this page is constructed.
            uidlable.Text= Logic.Utility.ChatCache.user.id.ToString();

            flag = false;
            //页面打开统计
            DS.DSHelper.UmengAnalytics.PageStart("邀约码页");
            // Not awaited, so the count label fills in whenever the request completes.
            GetInviteCount();
        }


        /// <summary>
        /// 页面打开时调用
        /// </summary>
        /// <returns></returns>

        private async Task GetInviteCount()
        {
            Logic.Api.UserClient userClient = new Logic.Api.UserClient();
            Model.Server.ServerState state = await userClient.GetInviteCount();
            // Status 1 puts the returned text in number; any other status shows the server's error
            // as a toast.
            if (state.status == 1)
            {
                number.Text = state.data;
            }
            else
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast(state.error);
                            
            }
            
        }
        /// <summary>
        /// 返回
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

        private void back_Tapped(object sender, EventArgs e)
        {
            if (flag)
            {
                return;
            }
            flag = true;
            //结束统计
            DS.DSHelper.UmengAnalytics.PageEnd("邀约码页");
            Navigation.PopAsync();

        }
        /// <summary>
        /// 安卓端物理返回键
        /// </summary>
        /// <returns></returns>

        protected override bool OnBackButtonPressed()
        {
            // Neither checks nor sets flag, unlike the back tap.
            DS.DSHelper.UmengAnalytics.PageEnd("邀约码页");
            return base.OnBackButtonPressed();
        }

        private void ok_Clicked(object sender, EventArgs e)
        {
            //分享功能
            DS.DSHelper.Share.ShareWeb("业务GO", "我正在使用业务GO，拥有自己的专属id-"+Logic.Utility.ChatCache.user.id+".快来下载使用钢贸圈神器业务GO吧。集工具+资讯+圈子为一体的钢贸全生态服务。", "http://share.example/sharemobile", "http://share.example/static/images/logo1.png");

        }


        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }

    }
}

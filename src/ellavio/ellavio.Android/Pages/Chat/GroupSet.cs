/*
 * Shows settings for one chat group. The group id arrives as the page's BindingContext. On each
 * appearance the page loads the group, shows its shortened name and number, and sets the push
 * toggle. Toggling sends the remind setting for that id. Tapping the members row opens ALLUser
 * with the loaded group. Both back paths end the analytics page and drop MessagingCenter
 * subscriptions.
 */
namespace ellavio.Pages.Chat {
    using System;
    using System.Threading.Tasks;
    using FormsControls.Base;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using ellavio.DS;
    using DSHelper = ellavio.DS.DSHelper;
    using ellavio.Logic.Api;
    using ellavio.Logic.Chat;
    using ellavio.Logic.Utility;
    using ellavio.Model.DB;
    using ellavio.Model.Server;


    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupSet : ContentPage, IAnimationPage {

        public const string pageName = "ellavio.Pages.Chat.GroupSet";

        private int gid;

        private ChatGroup g;

        public IPageAnimation PageAnimation { get; }

        public GroupSet() {
            PageAnimation = new PushPageAnimation {
                Duration = AnimationDuration.Short,
                Subtype = AnimationSubtype.FromBottom
            };
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            BindingContextChanged += GroupSet_BindingContextChanged;
            DSHelper.UmengAnalytics.PageStart("圈子信息设置页");
        }

        private void GroupSet_BindingContextChanged(object sender, EventArgs e) {
            // BindingContext must be a boxed int; any other type makes this cast throw.
            gid = (int)BindingContext;
        }

        protected override void OnAppearing() {
            base.OnAppearing();
            // Not awaited, so the page is shown before the group info arrives.
            InitAsync();
        }

        public async Task InitAsync() {
            // Zero means no group id has been bound yet, so nothing is loaded.
            if (gid == 0) {
                return;
            }
            g = await NewChatClient.GetGroupInfo(gid);
            // Names over 8 characters are cut: "ABCDEFGHIJ" becomes "ABCDEFGH...".
            string name = g.Name.Length > 8 ? g.Name.Substring(0, 8) + "..." : g.Name;
            // Produces text such as "ABCDEFGH...(123)".
            cname.Text = string.Concat(new object[] { name, "(", g.Number, ")" });
            // Only an IsPush of 1 turns the switch on. A change of value here also raises
            // isvoice_Toggled, which sends that value back.
            isvoice.IsToggled = g.IsPush == 1;
        }

        private void back_Tapped(object sender, EventArgs e) {
            DSHelper.UmengAnalytics.PageEnd("圈子信息设置页");
            CancelListening();
            Navigation.PopAsync();
        }

        protected override bool OnBackButtonPressed() {
            DSHelper.UmengAnalytics.PageEnd("圈子信息设置页");
            CancelListening();
            return base.OnBackButtonPressed();
        }

        private void CancelListening() {
            MessagingCenter.Unsubscribe<CircleClient, ServerState>(this, "UPdataCircleUserComplated");
            MessagingCenter.Unsubscribe<ChatOtherInfo>(this, "CloseGroupSetComplated");
        }

        private async void isvoice_Toggled(object sender, ToggledEventArgs e) {
            await NewChatClient.SetGroupRemind(gid, isvoice.IsToggled);
        }

        private void circleuser_Tapped(object sender, EventArgs e) {
            if (PageUtility.OpenPageVerification("ellavio.Pages.Chat.ALLUser")) {
                ALLUser page = new ALLUser();
                // Passes the whole ChatGroup. It is still null if InitAsync has not finished.
                page.BindingContext = g;
                Navigation.PushAsync(page);
            }
        }

        /// <summary>
        /// Left empty; these two methods are needed only to satisfy IAnimationPage.
        /// </summary>
        public void OnAnimationStarted(bool isPopAnimation) {
        }

        public void OnAnimationFinished(bool isPopAnimation) {
        }
    }
}

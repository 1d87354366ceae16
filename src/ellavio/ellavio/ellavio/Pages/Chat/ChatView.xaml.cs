/*
 * Hosts the circle screen. Once local chat data is ready, it adds a ChatMain view and a hidden
 * Dynamic view to viewLayout. It removes and rebuilds them on Logout, Login and PerfectInfo
 * messages. Tab taps and SwichTab both go through changeView, which recolors the title tabs, swaps
 * the header pairs, shows the viewLayout child at the tab's position and, on non-zero tabs, shows
 * the publish button and sends RefreshDynamic.
 */
using Acr.UserDialogs;
using ellavio.Logic.Chat;
using ellavio.Logic.Utility;
using ellavio.Model.Chat;
using ellavio.Model.Massage;
using ellavio.Pages.Dynamic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.Logic.Api;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ellavio.Pages.Chat
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatView : ContentView
    {
        /// <summary>
        /// MessagingCenter message name; its bool payload is true when the non-zero tab was entered
        /// from a different tab.
        /// </summary>
        public const string RefreshDynamic = "RefreshDynamic";

        /// <summary>
        /// 当前的圈子页(动态详情页点赞后以它通知动态列表刷新)
        /// </summary>
        public static ChatView Current { get; private set; }

        /// <summary>
        /// Index from the previous changeView call; starting at -1 makes the first switch to a
        /// non-zero tab send true.
        /// </summary>
        private int Lastindex = -1;
        private ChatMain chatMain;
		private Dynamic dynamic;

        public ChatView()
        {
            InitializeComponent();
            Current = this;
            // Content is built here only for a user with at least one circleuser entry; otherwise
            // it waits for a Login or PerfectInfo message.
            if (ChatCache.user != null && ChatCache.user.circleuser!=null && ChatCache.user.circleuser.Count()!=0)
            {
                this.InitContent();
            }

            GM.Logout.Sub(this,sender=>
            {
                if (chatMain != null)
                {
                    this.UninitContent();
                }
            });
			// Login and PerfectInfo remove any existing child views before building fresh ones, so
			// the old ChatMain is disposed first.
			GM.Login.Sub(this, async sender =>
			 {
				 if (chatMain != null)
				 {
					 await this.UninitContent();
				 }
				 this.InitContent();
			 });
			GM.PerfectInfo.Sub(this, async sender =>
			{
				if (chatMain != null)
				{
					await this.UninitContent();
				}
				this.InitContent();
			});
        }

        private async Task InitContent()
        {
            // Local chat data is initialized only when not yet present; later calls go straight to
            // building the views.
            if (!await NewChatClient.IsInitLocalData())
            {
                await NewChatClient.InitLocalData();
            }

            // Add order matters: changeView maps tab index to child position, so index 0 is
            // chatMain and index 1 is dynamic.
            Device.BeginInvokeOnMainThread(() =>
            {
                this.chatMain = new ChatMain();
                this.dynamic = new Dynamic { IsVisible = false };

                viewLayout.Children.Add(chatMain);
                viewLayout.Children.Add(this.dynamic);
            });
        }

        private async Task UninitContent()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Setting both fields to null afterwards lets the message handlers' chatMain !=
                // null checks see that no content exists.
                this.chatMain.Dispose();

                this.viewLayout.Children.Clear();
                this.dynamic.ClearMessage();
                this.chatMain = null;
                this.dynamic = null;
            });
        }


        public void SwichTab(int index)
        {
            this.changeView(index);
        }

        void TabTapped(object sender, EventArgs e)
        {
            // The tapped tab carries its index as BindingContext, for example "1" converts to 1
            // for the dynamic tab.
            var index = Convert.ToInt32(((StackLayout)sender).BindingContext);
            this.changeView(index);
        }

        void PublishTapped(object sender, EventArgs e)
        {
            // A failed user-state status is shown as a toast; whether the publish page opens
            // depends only on OpenPageVerification.
            CheckUserState();
            if (PageUtility.OpenPageVerification(typeof(DynamicPublish).FullName))
            {
                this.Navigation.PushAsync(new DynamicPublish());
            }
        }
        private async Task CheckUserState()
        {
            var re = await new UserClient().CheckUserState();
            if (re.status != 1)
            {
                UserDialogs.Instance.Toast(re.error);
            }
        }

        void changeView(int index)
        {
            if (index == 0)
            {
                // Colors are applied only when both title tabs exist; the active tab turns white.
                if (titleTab.Children.Count == 2)
                {
                    titleTab.Children[0].BackgroundColor = Color.FromHex("#ffffff");
                    titleTab.Children[1].BackgroundColor = Color.FromHex("#4bc1d2");
                }
                chat1.IsVisible = true;
                dymaic1.IsVisible = true;
                chat2.IsVisible = false;
                dymaic2.IsVisible = false;
            }

            else
            {
                if (titleTab.Children.Count == 2)
                {
                    titleTab.Children[0].BackgroundColor = Color.FromHex("#4bc1d2");
                    titleTab.Children[1].BackgroundColor = Color.FromHex("#ffffff");
                }
                chat1.IsVisible = false;
                dymaic1.IsVisible = false;
                chat2.IsVisible = true;
                dymaic2.IsVisible = true;
            }

            // With index 1 and two children, chatMain is hidden and dynamic shown; an index with
            // no matching child hides them all.
            for (var i = 0; i < viewLayout.Children.Count; i++)
            {
                var view = viewLayout.Children[i];
                if (i == index)
                {
                    view.IsVisible = true;
                }
                else
                {
                    view.IsVisible = false;
                }
            }

            if (index == 0)
            {
                LayoutPublish.IsVisible = false;
            }
            else {
                LayoutPublish.IsVisible = true;

                // Tapping tab 1 twice in a row sends true, then false.
                bool refresh = false;
                if (index != Lastindex)
                {
                    refresh = true;
                }
                else {
                    refresh = false;
                }
                MessagingCenter.Send<ChatView, bool>(this, RefreshDynamic,refresh);
            }

            Lastindex = index;

        }
    }
}

/*
 * Shows one user's profile header and a paged list of that user's posts. Loading starts when
 * BindingContext is set to a user id: the full user is fetched, the header is filled, and the
 * first page is requested. Later pages are fetched when the last loaded item scrolls into view,
 * using `did` (the id of the last item) as the cursor. The ItemAppearing handler is detached while
 * a request runs and reattached only after a non-empty successful page. A messaging-center
 * subscription removes posts that are deleted elsewhere.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.Logic.Dynamic;
using ellavio.Logic.Converter;
using ellavio.Logic.Chat;
using ellavio.Model.Dynamic;
using ellavio.Logic.Utility;
using ellavio.Model.DB;
using ellavio.Model.Network;
using Acr.UserDialogs;
using FormsControls.Base;

namespace ellavio.Pages.Dynamic.myDynamic
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DynamicPersonal : ContentPage,IAnimationPage
    {
        public const string pageName = "ellavio.Pages.Dynamic.myDynamic.DynamicPersonal";

        /// <summary>
        /// Bound to the list view once in the constructor. Loads add to this same collection, and
        /// it is cleared whenever a load starts with `did` at 0.
        /// </summary>
        private ObservableCollection<DynamicMessage> list = new ObservableCollection<DynamicMessage>();
        /// <summary>
        /// Paging cursor. 0 means the first page. After each successful non-empty load it holds the
        /// id of the last item in `list`.
        /// </summary>
        private int did;
        /// <summary>
        /// Set true when a fetch starts, and back to false on empty or non-success responses.
        /// </summary>
        private bool IsLoadData;

        /// <summary>
        /// Stays null until BindingContext supplies an id, and ListView_Refreshing checks for that.
        /// </summary>
        private ChatUser user;
        private DynamicClient DClient = new DynamicClient();

        public DynamicPersonal()
        {
            PageAnimation = new PushPageAnimation()
            {
                Duration = AnimationDuration.Short,
                Subtype = AnimationSubtype.FromBottom
            };
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            // Bound before any data arrives, so later loads only change the collection's contents.
            listView.ItemsSource = this.list;
            listView.ItemTemplate = new DataTemplate(() => new Listcell.PersonDynamicCell());
            listView.ItemSelected += (sender, e) =>
            {
                // Clearing the selection means a tapped row is not left highlighted and can be
                // selected again.
                listView.SelectedItem = null;
            };
            this.listView.Refreshing += ListView_Refreshing;

            //监听动态是否删除
            Xamarin.Forms.MessagingCenter.Subscribe<Logic.Dynamic.DynamicClient, DynamicStateModel>(this, "DelDynamicComplated", DelDynamiced);


            // Nothing loads in the constructor. Loading waits until the caller assigns the user id
            // as BindingContext.
            BindingContextChanged += DynamicPersonal_BindingContextChanged;

            ellavio.DS.DSHelper.UmengAnalytics.PageStart("个人动态页");
        }

        async void DynamicPersonal_BindingContextChanged(object sender, EventArgs e)
        {
            // BindingContext must be a boxed int, and any other type throws on this cast.
            int id = (int)BindingContext;

            //临时解决方案
            if (id == 0)
            {
                return;
            }

            // The user must be fetched first, because intinfo and RefreshData both read `user`.
            // RefreshData is not awaited, so this handler returns while the request is still
            // running.
            user = await NewChatClient.GetFullUserInfo(id);
            intinfo();
            RefreshData();

        }

        void intinfo()
        {
            TouxiangImg.Source = (ImageSource)new ChatMessageAvatarConverter().Convert(user, null, "ChatMessageAvatarConverter_Cache", null);
            MobileLabel.Text = user.Mobile;
            NameLabel.Text = user.GetNickOrName();
        }

        /// <summary>
        /// Loads the page after `did` and appends it to the list. Status 1 with no data toasts that
        /// there is nothing, or nothing more, depending on whether the list is empty.
        /// </summary>
        async Task GetDunamicUserNew()
        {
            if (NetworkUtility.InternetConnectionStatus() == NetworkStatus.NotReachable)
            {
                UserDialogs.Instance.Toast("请先打开您的网络");
                return;
            }
            IsLoadData = true;
            // Detaching stops further scroll triggers while the request is in flight. It is
            // reattached only on the success path with items, so after an empty page scrolling no
            // longer loads anything until a refresh.
            this.listView.ItemAppearing -= ListView_ItemAppearing;
            DynamicLoad dl = await DClient.GetDunamicUserNew(user.Id, ChatCache.user.id, did);
            if (dl.status == 1)
            {
                if (did == 0)
                {
                    list.Clear();
                }
                if (dl.data == null || dl.data.Count == 0)
                {
                    if (list.Count == 0)
                    {
                        if (user.Id == ChatCache.user.id)
                        {
                            UserDialogs.Instance.Toast("您还没有发表过动态!");
                        }
                        else
                        {
                            UserDialogs.Instance.Toast("该朋友很懒，还没有发表过动态!");
                        }

                    }
                    else if (list.Count > 0)
                    {
                        UserDialogs.Instance.Toast("没有更多动态!");
                    }

                    IsLoadData = false;
                    return;
                }
                foreach (var item in dl.data)
                {
                    list.Add(item);
                }
                // Example: if the page yields items with ids 50, 49 and 48, `did` becomes 48. When
                // item 48 appears, the next request passes 48 as the cursor.
                did = list.Last().id;
                this.listView.ItemsSource = this.list;
                this.listView.IsPullToRefreshEnabled = true;
                this.listView.ItemAppearing += ListView_ItemAppearing;
            }
            else
            {
                // A non-success status shows the same messages as an empty result. Which message
                // appears depends on whether the list is empty and on whether the profile is the
                // current user's.
                if (list.Count == 0)
                {
                    if (user.Id == ChatCache.user.id)
                    {
                        UserDialogs.Instance.Toast("您还没有发表过动态!");
                    }
                    else
                    {
                        UserDialogs.Instance.Toast("该朋友很懒，还没有发表过动态!");
                    }
                }
                else if (list.Count > 0)
                {
                    UserDialogs.Instance.Toast("没有更多动态!");
                }
                IsLoadData = false;
            }
        }

        /// <summary>
        /// Reloads from the start. It works like GetDunamicUserNew, except that a non-success
        /// response gives no "no more" toast and leaves IsLoadData unchanged.
        /// </summary>
        async Task RefreshData()
        {
            if (NetworkUtility.InternetConnectionStatus() == NetworkStatus.NotReachable)
            {
                UserDialogs.Instance.Toast("请先打开您的网络");
                return;
            }
            // Resetting to 0 makes the did == 0 check below always clear the list, so a refresh
            // replaces the contents instead of appending.
            did = 0;
            IsLoadData = true;
            this.listView.ItemAppearing -= ListView_ItemAppearing;

            DynamicLoad dl = await DClient.GetDunamicUserNew(user.Id, ChatCache.user.id, did);
            if (dl.status == 1)
            {
                if (did == 0)
                {
                    list.Clear();
                }

                if (dl.data == null || dl.data.Count == 0)
                {
                    if (list.Count == 0)
                    {
                        if (user.Id == ChatCache.user.id)
                        {
                            UserDialogs.Instance.Toast("您还没有发表过动态!");
                        }
                        else
                        {
                            UserDialogs.Instance.Toast("该朋友很懒，还没有发表过动态!");
                        }
                    }
                    else if (list.Count > 0)
                    {
                        UserDialogs.Instance.Toast("没有更多动态!");
                    }
                    IsLoadData = false;
                    return;
                }
                foreach (var item in dl.data)
                {
                    list.Add(item);
                }
                did = list.Last().id;
                this.listView.ItemsSource = this.list;
                this.listView.IsPullToRefreshEnabled = true;
                this.listView.ItemAppearing += ListView_ItemAppearing;
            }
            else
            {
                if (list.Count == 0)
                {
                    if (user.Id == ChatCache.user.id)
                    {
                        UserDialogs.Instance.Toast("您还没有发表过动态!");
                    }
                    else
                    {
                        UserDialogs.Instance.Toast("该朋友很懒，还没有发表过动态!");
                    }
                }
            }
        }

        /// <summary>
        /// 滚动动态
        /// </summary>
        private async void ListView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            var item = (DynamicMessage)e.Item;
            if (item == null || list.Count == 0)
            {
                return;
            }
            // Only the item whose id equals the cursor, which is the last loaded item, triggers
            // the next page.
            if (did == item.id)
            {
                await GetDunamicUserNew();
            }
        }

        /// <summary>
        /// 下拉刷新
        /// </summary>
        private async void ListView_Refreshing(object sender, EventArgs e)
        {
            if (user != null)
            {
                // RefreshData is not awaited, so IsRefreshing is cleared right away, before the
                // new data arrives.
                RefreshData();
                this.listView.IsRefreshing = false;
            }
        }

        void DelDynamiced(DynamicClient arg1, DynamicStateModel model)
        {
            // On status 1, the first item whose id matches model.did is removed and the search
            // stops. If no item matches, the list is left as it is.
            if (model.status == 1)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].id == model.did)
                    {
                        list.RemoveAt(i);
                        break;
                    }
                }
            }
            else
            {
                // Otherwise the error text from the model is shown.
                UserDialogs.Instance.Toast(model.error);
            }
        }

        private void onBackTapped(object sender, EventArgs args)
        {
            // Ends the analytics page tracking that the constructor started. OnBackButtonPressed
            // does the same, so both exit paths close it.
            ellavio.DS.DSHelper.UmengAnalytics.PageEnd("个人动态页");
            Navigation.PopAsync(true);
        }

        protected override bool OnBackButtonPressed()
        {
            ellavio.DS.DSHelper.UmengAnalytics.PageEnd("个人动态页");
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Set in the constructor to a short push animation from the bottom. The animation
        /// callbacks below do nothing.
        /// </summary>
        public IPageAnimation PageAnimation { get; }
        public void OnAnimationStarted(bool isPopAnimation) { }

        public void OnAnimationFinished(bool isPopAnimation) { }
    }
}

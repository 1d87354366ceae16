/*
 * Shows a paged feed of DynamicMessage items in a pull-to-refresh list, plus a tap-to-open banner
 * for new notices. LoadData fetches one page at a time, using lastDataId as a cursor: zero starts
 * over and clears the list, and any other value appends the page. When the row whose id matches
 * the cursor scrolls into view, ListView_ItemAppearing loads the next page. Add, delete and
 * refresh messages from MessagingCenter change the same list, and when a fetch fails a locally
 * cached copy fills an empty list.
 */
using ellavio.Logic;
using ellavio.Logic.Utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FormsControls.Base;
using Acr.UserDialogs;
using ellavio.Pages.Dynamic.Listcell;
using Newtonsoft.Json.Linq;
using ellavio.Logic.Dynamic;
using ellavio.Model.Dynamic;
using ellavio.Model.Server;

namespace ellavio.Pages.Chat
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Dynamic : ContentView, IAnimationPage
    {
        public IPageAnimation PageAnimation { get; }

        /// <summary>
        /// Bound once as ItemsSource; loads, deletes and the cache fallback all change it in place,
        /// so the view follows.
        /// </summary>
        ObservableCollection<DynamicMessage> list = new ObservableCollection<DynamicMessage>();

        private List<DynamicInfo> ListNewsMsg ;

        ServerUser user = UserInfo.GetUser();

        DynamicClient DClient = new DynamicClient();

        /// <summary>
        /// Paging cursor holding the id of the last loaded row; 0 asks for the first page and makes
        /// LoadData clear the list.
        /// </summary>
        int lastDataId;

        public Dynamic()
        {
            this.PageAnimation = new PushPageAnimation() { Duration = AnimationDuration.Normal, Subtype = AnimationSubtype.FromBottom };
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            listView.Refreshing += ListView_Refreshing;
            listView.ItemTemplate = new DataTemplate(() => { return new DynamicMainCell(); });
            //载入的时候和刷新的时候添加数据
            listView.ItemSelected += (sender, e) =>
            {
                // Clearing the selection at once keeps rows from staying highlighted and lets the
                // same row be tapped again.
                listView.SelectedItem = null;
            };
            // Neither call is awaited, so the constructor returns while the first page and the
            // notices are still loading.
            LoadData();
            LaodDynamicMsg();
            // Unsubscribing before subscribing leaves at most one handler per message on this
            // view.
            MessagingCenter.Unsubscribe<DynamicClient, DynamicStateModel>(this, "DelDynamicComplated");
            MessagingCenter.Subscribe<DynamicClient, DynamicStateModel>(this, "DelDynamicComplated", DelDynamiced);
            MessagingCenter.Unsubscribe<DynamicClient, DynamicStateModel>(this, "AddDynamicComplated");
            MessagingCenter.Subscribe<DynamicClient, DynamicStateModel>(this, "AddDynamicComplated", AddDynamiced);
            MessagingCenter.Subscribe<ChatView, bool>(this, "RefreshDynamic", RefreshDynamiced);

            //友盟统计
            ellavio.DS.DSHelper.UmengAnalytics.PageStart("动态列表页");
        }
        /// <summary>
        /// A true flag resets the cursor and reloads from the first page; either way the list jumps
        /// to its first item without animation when it has one.
        /// </summary>
        async void RefreshDynamiced(ChatView arg1, bool isrefresh)
        {
            if (isrefresh)
            {
                lastDataId = 0;
                await LoadData();
            }
            if (list != null && list.Count > 0)
            {
                listView.ScrollTo(list[0], ScrollToPosition.Start, false);
            }
        }
        /// <summary>
        /// Removes only the delete subscription; add and refresh stay subscribed.
        /// </summary>
        public void ClearMessage()
        {
            MessagingCenter.Unsubscribe<DynamicClient, DynamicStateModel>(this, "DelDynamicComplated");
        }
        /// <summary>
        /// A successful add reloads from the first page so the new item is fetched.
        /// </summary>
        void AddDynamiced(DynamicClient arg1, DynamicStateModel model)
        {
            if (model.status == 1)
            {
                this.lastDataId = 0;
                this.LoadData();
            }
        }
        async Task LoadData()
        {
            // Detached so rows appearing while items are added cannot start a second load; it is
            // reattached only after a non-empty page.
            listView.ItemAppearing -= ListView_ItemAppearing;

            var res = await DClient.GetDunamicNew(lastDataId, user.id);
            if (res.status == 1)
            {
                if (lastDataId == 0)
                {
                    list.Clear();

                }
                // An empty page returns before reattaching ItemAppearing, so scrolling requests no
                // more pages until a reload from zero.
                if (res.data == null || res.data.Count == 0)
                {
                    footerLable.IsVisible = false;
                    return;
                }

                foreach (var item in res.data)
                {
                    list.Add(item);
                }

                // Caches only while the list holds fewer than 13 items: a first page of 10 is
                // saved, but once a second page brings it to 20 nothing is saved.
                if (list.Count < 13)
                {
                    var cache = new DynamicDataCache();
                    cache.SaveDynamicList(list);
                }

                listView.ItemsSource = list;
                listView.IsPullToRefreshEnabled = true;
                // The cursor becomes the id of this page's last row; a page ending with id 57
                // passes 57 to the next call and makes row 57 the paging trigger.
                lastDataId = res.data[res.data.Count - 1].id;
                listView.ItemAppearing += ListView_ItemAppearing;

                footerLable.IsVisible = false;
            }
            else
            {
                listView.IsPullToRefreshEnabled = true;
                var Cachelist = new DynamicDataCache().GetDynamicList();
                // The cache fills only an empty list, so rows already shown are kept.
                if (Cachelist != null && list.Count == 0)
                {
                    foreach (var item in Cachelist)
                    {
                        list.Add(item);
                    }

                    listView.ItemsSource = list;
                }
                footerLable.IsVisible = false;
            }
            listView.IsRefreshing = false;
        }
        /// <summary>
        /// Reattaches the paging handler after 50 ms and ignores any exception.
        /// </summary>
        async Task AddItemAppearing()
        {
            try
            {
                await Task.Delay(TimeSpan.FromMilliseconds(50));
                listView.ItemAppearing += ListView_ItemAppearing;
            }
            catch
            {
            }
        }
        void ListView_Refreshing(object sender, EventArgs e)
        {
            this.RefreshingList();

        }
        async Task RefreshingList()
        {
            this.listView.IsRefreshing = true;
            this.lastDataId = 0;
            await LoadData();
            // Also clears the spinner for LoadData's empty-page return, which skips its own reset,
            // and then checks again for new notices.
            this.listView.IsRefreshing = false;
            this.LaodDynamicMsg();
        }
        async void ListView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {

            var Item = e.Item as DynamicMessage;
            if (Item == null || list.Count == 0) return;
            //触发加载
            if (this.lastDataId == Item.id && !listView.IsRefreshing)
            {
                try
                {
                    footerLable.IsVisible = true;
                    // The footer shows for a half-second pause; the following LoadData is not
                    // awaited.
                    await Task.Delay(TimeSpan.FromSeconds(0.5));
                    LoadData();
                }
                catch
                {

                }

            }
        }
        private async Task LaodDynamicMsg()
        {
            this.ListNewsMsg=await new DynamicClient().GetNewsDunamic(this.user.id); 
            if (this.ListNewsMsg != null && this.ListNewsMsg.Count > 0)
            {
                this.TipsLayout.IsVisible = true;
                this.MsgCount.Text = this.ListNewsMsg.Count + "条消息";
                // img holds comma-separated sources, and the first one of the first notice is
                // shown, so "a.png,b.png" shows a.png.
                this.Msgimg.Source = this.ListNewsMsg[0].img.Split(',')[0];
            }

        }
        void onTipsLayoutTapped(object sender, EventArgs args)
        {
            this.TipsLayout.IsVisible = false;
            // The banner is hidden even when the page check fails and nothing opens.
            if (PageUtility.OpenPageVerification("ellavio.Pages.Chat.DynamicMsg"))
            {
                var page = new DynamicMsg();
                page.BindingContext = ListNewsMsg;
                Navigation.PushAsync(page);
                // The new page keeps the list as its binding context, so this view only drops its
                // own reference.
                this.ListNewsMsg = null;
                DClient.UpNewsDunamicState();
            }

        }
        private void DelDynamiced(DynamicClient arg1, DynamicStateModel model)
        {
            if (model.status == 1)
            {
                // Removes only the first row whose id equals did; when none matches, the list is
                // left as it was.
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
                // A failed delete shows the server's error text as a toast.
                UserDialogs.Instance.Toast(model.error, null);
            }
        }

        #region -- animation --
        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }

        #endregion
    }
}

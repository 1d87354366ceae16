/*
 * Shows the user's saved items in two tabbed lists: general collections (text, voice, image-set
 * and other news entries) and saved directory cards. The collection list loads a batch each time
 * its last row appears, passing that row's id as maxid. It fully reloads on pull-to-refresh, and
 * in OnAppearing when FreshEnable is set; CollectClient add and delete messages set that flag. The
 * card list loads numbered pages of 20 and renumbers its rows after each deletion. Tapping the tab
 * labels switches the visible list, the add button and the search target.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ellavio.Model;
using ellavio.Logic.Api;
using ellavio.Pages.News.NewsPage;
using ellavio.Logic.news;
using ellavio.Model.Chat;
using Acr.UserDialogs;
using ellavio.Logic.Converter;
using ellavio.Model.View;
using ellavio.Template;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using ellavio.Pages.tool.entdir;
using ellavio.Model.Server;
using ellavio.Model.Tool;
using ellavio.Logic.Tool;
using FormsControls.Base;
using ellavio.Logic.Utility;
using Plugin.DeviceInfo;

namespace ellavio.Pages.My
{
    /// <summary>
    /// 我的收藏
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyCollection : ContentPage, IAnimationPage
    {
        public const string pageName = "ellavio.Pages.My.MyCollection";
        /// <summary>
        /// Reload flag for the collection list: true at construction and after any add or delete
        /// message. OnAppearing reloads once and then clears it.
        /// </summary>
        private bool FreshEnable = true;
        /// <summary>
        /// Backs listview; cleared by a load with maxid 0 and appended to by later batches.
        /// </summary>
        private ObservableCollection<Collect> clist = new ObservableCollection<Collect>();
        /// <summary>
        /// Backs Entdirlistview; each card's index is its 1-based row number, which the tap
        /// handlers read back through ClassId.
        /// </summary>
        private ObservableCollection<Entdir> entdirList = new ObservableCollection<Entdir>();
        private EntdirClient entdirClient = new EntdirClient();

        /// <summary>
        /// Last card page number requested.
        /// </summary>
        private int page = 1;
        /// <summary>
        /// Set true when a card page request starts and cleared only by the next ItemAppearing
        /// call, which then returns without paging.
        /// </summary>
        private bool IsLaodData = false;
        public IPageAnimation PageAnimation { get; }

        public MyCollection()
        {
            PageAnimation = new PushPageAnimation()
            {
                Duration = AnimationDuration.Medium,
                Subtype = AnimationSubtype.FromRight
            };

            // InitializeComponent must run before the Init methods, since they use the controls
            // named in XAML.
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            InitCollection();
            InitEntdir();
            InitVisible();
        }

        private void InitVisible()
        {
            MyCollectionLabel.BackgroundColor = Color.White;
            EntdirCollectionLabel.BackgroundColor = Color.FromHex("#f1f1f1");
            listview.IsVisible = true;
            Entdirlistview.IsVisible = false;
            add_Label.IsVisible = true;
            search_Button.Text = "请输入您要搜索的内容";
        }

        /// <summary>
        /// Both messages share one handler that only marks the list stale; the reload happens in
        /// the next OnAppearing.
        /// </summary>
        private void InitCollection()
        {
            /* 收藏添加成功或删除成功后重新加载数据 */
            MessagingCenter.Subscribe<CollectClient>(this, "DelCollectComplated", CollectChanged);
            MessagingCenter.Subscribe<CollectClient>(this, "AddCollectComplated", CollectChanged);

            this.listview.ItemsSource = this.clist;

            listview.IsPullToRefreshEnabled = true;
            listview.Refreshing += Listview_Refreshing;

            // Clearing the selection lets the same row be tapped again; it also raises
            // ItemSelected with a null item, which the null check below ignores.
            listview.ItemSelected += (sender, e) => {
                listview.SelectedItem = null;
                var item = (Collect)e.SelectedItem;

                if (item == null)
                {
                    return;
                }

                // Each branch needs both a matching type and a passing OpenPageVerification. If
                // the check fails, the chain falls through, so such an item can end up opening
                // DefaultPage.
                if (item.type == (int)NewsClass.word && PageUtility.OpenPageVerification(Chat.ChatTxt.pageName))
                {
                    var next = new Chat.ChatTxt();
                    next.BindingContext = item.content;
                    this.Navigation.PushAsync(next);
                }
                else if (item.type == (int)NewsClass.voice && PageUtility.OpenPageVerification(VoiceDetailPage.pageName))
                {
                    // Builds a playlist from the cached voice list, starting at the entry whose id
                    // matches the saved linkid.
                    var voiceList = new NewsDataCache().GetVoiceOrTujiClass("voice");

                    int position = -1;

                    if (voiceList != null && voiceList.Count > 0)
                    {
                        for (int i = 0; i < voiceList.Count; i++)
                        {
                            if (voiceList[i].id == item.linkid)
                            {
                                position = i;
                                break;
                            }
                        }

                    }

                    // If the saved voice is not in the cache, a list item built from the saved
                    // entry is put first and played from position 0.
                    if (position == -1)
                    {
                        var voiceItem = new NewsListItem();
                        voiceItem.id = item.linkid;
                        voiceItem.title = item.name;
                        voiceItem.source = item.content;
                        voiceList.Insert(0, voiceItem);
                        position = 0;
                    }

                    var next = new VoiceDetailPage();
                    var ll = new ViocePlayList();
                    ll.position = position;
                    ll.list = voiceList;
                    next.BindingContext = ll;
                    this.Navigation.PushAsync(next);
                }
                else if (item.type == (int)NewsClass.tuji && PageUtility.OpenPageVerification(NewsImgs.pageName))
                {
                    var next = new NewsImgs();
                    var model = new NewsBindContentModel();
                    var obj = new NewsListItem();
                    obj.id = item.linkid;
                    obj.title = item.name;
                    obj.source = item.content;
                    model.item = obj;
                    next.BindingContext = model;
                    this.Navigation.PushAsync(next);
                }
                else if(PageUtility.OpenPageVerification(DefaultPage.pageName))
                {
                    var next = new DefaultPage();
                    var model = new NewsBindContentModel();
                    var obj = new NewsListItem();
                    obj.id = item.linkid;
                    obj.title = item.name;
                    obj.source = item.content;
                    model.item = obj;
                    model.tid = 0;
                    next.BindingContext = model;
                    this.Navigation.PushAsync(next);
                }

            };

            // The template selector picks the cell layout for each item.
            listview.ItemTemplate = new CollentCellDataTemplateSelector();
            FreshEnable = true;
        }
        private void CollectChanged(CollectClient obj)
        {
            FreshEnable = true;
        }

        /* 下拉刷新执行的操作 */
        private void Listview_Refreshing(object sender, EventArgs e)
        {
            // maxid 0 clears clist before reloading from the first batch.
            InitListData("", 0);
        }

        /// <summary>
        /// Asks for confirmation and sends the collection id to the server. On status 1 it drops
        /// the cached news detail for linkid and removes the item from clist; otherwise it shows
        /// the server's error text.
        /// </summary>
        public async void DelCollection(Collect ci)
        {
            string name = ci.name;

            if (name.Length > 20)
                name = $"{name.Substring(0, 20)}...";

            var confirmed = await this.DisplayAlert("", "是否删除收藏", "删除", "取消");

            if (confirmed)
            {
                Dictionary<string, string> queryDictionary = new Dictionary<string, string>();
                queryDictionary.Add("id", ci.id.ToString());

                var t = await new CollectClient().DelCollect(queryDictionary);

                if (t.status == 1)
                {
                    UserDialogs.Instance.Toast("删除收藏成功");
                    new NewsDataCache().DelNewsDetailCache(ci.linkid);
                    clist.Remove(ci);
                }
                else
                {
                    UserDialogs.Instance.Toast(t.error);
                }
            }
        }

        /// <summary>
        /// Loads card page 1 at construction. The selection handler only clears the highlight, so
        /// tapping a card row itself opens nothing.
        /// </summary>
        private void InitEntdir()
        {
            Entdirlistview.IsPullToRefreshEnabled = true;
            Entdirlistview.Refreshing += Entdirlistview_Refreshing;
            Entdirlistview.ItemsSource = entdirList;
            LoadDataByPage(1);
            Entdirlistview.ItemSelected += (sender, e) =>
            {
                Entdirlistview.SelectedItem = null;
                return;
            };

            // Prepares the lock that onPhoneTapped uses to throttle dialing.
            LockTools.Init();
        }

        protected override void OnAppearing()
        {
            // On the card tab, every appearance reloads page 1 and returns before the FreshEnable
            // check, so the collection flag stays set until the collection tab is shown on a later
            // appearance.
            if (!listview.IsVisible && Entdirlistview.IsVisible)
            {
                LoadDataByPage(1);
                base.OnAppearing();
                return;
            }

            base.OnAppearing();

            if (FreshEnable)
            {
                InitListData("", 0);
                FreshEnable = false;
            }
        }

        /// <summary>
        /// A maxid of 0 means a fresh load and clears the list first. Otherwise the server result
        /// is appended. The call is not awaited by its callers.
        /// </summary>
        private async Task InitListData(string searchText, int maxid)
        {
            if (maxid == 0)
            {
                clist.Clear();
            }

            Dictionary<string, string> queryDictionary = new Dictionary<string, string>();

            queryDictionary.Add("search", searchText);
            queryDictionary.Add("maxid", maxid.ToString());

            var myCollect = await new CollectClient().GetAllCollect(queryDictionary);

            /* 重置刷新条 */
            listview.IsRefreshing = false;

            // The paging handler is attached only after a non-empty batch. If the first load
            // returns nothing, scrolling never requests more until a refresh succeeds.
            if (myCollect != null && myCollect.Count > 0)
            {
                /**解绑Listview_ItemAppearing事件**/
                listview.ItemAppearing -= Listview_ItemAppearing;

                for (int i = 0; i < myCollect.Count; i++)
                {
                    // ctime holds seconds since 1970: multiplying by 10,000,000 gives ticks, which
                    // are added to the local-time epoch. For example, "86400" gives one day and
                    // formats as 1970-01-02 in a zone at or east of UTC. Convert.ToInt32 limits
                    // the value to the int range.
                    long lTime = Convert.ToInt32(myCollect[i].ctime) * 10000000L;
                    TimeSpan toNow = new TimeSpan(lTime);
                    DateTime dt_1970 = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
                    DateTime dt_format = dt_1970.Add(toNow);
                    myCollect[i].ctime = dt_format.ToString("yyyy-MM-dd");

                    clist.Add(myCollect[i]);
                }
                /**重新绑定Listview_ItemAppearing事件**/
                listview.ItemAppearing += Listview_ItemAppearing;
            }
        }

        /// <summary>
        /// When the row now appearing is the last one in clist, the next batch is requested with
        /// its id as maxid.
        /// </summary>
        private void Listview_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            var item = (Collect)e.Item;

            if (item != null && this.clist != null && this.clist.Count > 0 && this.clist[this.clist.Count - 1].id == item.id)
            {
                InitListData("", item.id);
            }
        }

        private void ondelTapped(object sender, EventArgs args)
        {
            // The tapped layout's ClassId holds the card's 1-based index, so DelArter reads
            // entdirList[index-1].
            int index = Convert.ToInt32((sender as StackLayout).ClassId);
            DelArter(index);

        }
        /// <summary>
        /// After a successful server delete, the list is rebuilt with index renumbered from 1, so
        /// the ClassId values match positions again. Example: deleting row 2 of 4 turns rows 1, 3,
        /// 4 into 1, 2, 3.
        /// </summary>
        private async void DelArter(int index)
        {
            var confirmed = await this.DisplayAlert("", "是否删除收藏", "删除", "取消");
            if (confirmed)
            {

                ServerState state = await entdirClient.DelCard(entdirList[index-1].id);

                if (state.status == 1)
                {

                    entdirList.RemoveAt(index-1);
                    List<Entdir> newCollent = entdirList.ToList();

                    entdirList.Clear();
                    for(int i =0;i< newCollent.Count;i++)
                    {
                        newCollent[i].index = i+1;
                        entdirList.Add(newCollent[i]);
                    }
                }
                else
                {
                    UserDialogs.Instance.Toast(state.error);
                }
                // Set whenever the user confirms, even if the server reported a failure.
                EntdirMain.IsNeedRefresh = true;
                //刷新收藏页
            }
        }

        /// <summary>
        /// 点击电话跳转到拨打电话页面
        /// </summary>
        private void onPhoneTapped(object sender, EventArgs args)
        {
            int index = Convert.ToInt32((sender as StackLayout).ClassId);
            // A card with one number dials directly; with several, the numbers are shown in
            // CallPopupPage.
            string[] phoneInfor = entdirList[index-1].mobile.Split('/');//电话由/分割
            if (phoneInfor.Length == 1)
            {
                // Dials only while LockTools.IsLock is true and clears it at once, so further taps
                // are ignored until the flag is set again. LockTools.UnLock(3 seconds) runs on a
                // background task.
                if (LockTools.IsLock)
                {
                    LockTools.IsLock = false;
                    Device.OpenUri(new Uri(string.Format("tel:{0}", phoneInfor[0])));
                    Task.Run(() =>
                    {
                        LockTools.UnLock(TimeSpan.FromSeconds(3));
                    });
                }
            }
            else if (phoneInfor.Length > 1)
            {
                PopupPage call = new CallPopupPage
                {
                    BindingContext = phoneInfor
                };
                this.Navigation.PushPopupAsync(call);
            }
        }

        /// <summary>
        /// 下拉刷新
        /// </summary>
        private void Entdirlistview_Refreshing(object sender, EventArgs e)
        {
            LoadDataByPage(1);
        }

        /// <summary>
        /// Skips paging once after each load starts, because IsLaodData is still set from that
        /// load.
        /// </summary>
        private void Entdirlistview_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            var item = (Entdir)e.Item;
            if (IsLaodData || item == null || this.entdirList.Count == 0)
            {
                this.IsLaodData = false;
                return;
            }
            if (this.entdirList[this.entdirList.Count - 1].id == item.id)
            {
                // Next page is ceil(count / 20 + 1): 20 cards give page 2, 40 give page 3, and 25
                // give page 3 as well.
                int pageNo = (int)Math.Ceiling((this.entdirList.Count / 20.0) + 1);
                page = pageNo;
                LoadDataByPage(page);
            }
        }
        /// <summary>
        /// 加载指定页数据
        /// </summary>
        /// <param name="page"></param>
        private async void LoadDataByPage(int page)
        {
            Dictionary<string, string> queryDictionary = new Dictionary<string, string>();
            queryDictionary.Add("page", $"{page}");
            this.page = page;
            IsLaodData = true;
            EntdirLoad model = await entdirClient.GetCollCardList(queryDictionary);
            if (model.status == 1 && model.data != null && model.data.Count >= 0)
            {
                Entdirlistview.ItemAppearing -= Entdirlistview_ItemAppearing;
                if (page == 1)
                {
                    this.entdirList.Clear();
                }
                int number = 1;
                foreach (var item in model.data)
                {
                    item.index = (page - 1) * 20 + number;
                    this.entdirList.Add(item);
                    number++;
                }
                Entdirlistview.ItemAppearing += Entdirlistview_ItemAppearing;
            }
            Entdirlistview.IsRefreshing = false;
        }

        /// <summary>
        /// Required by IAnimationPage; no work is done at animation start or end.
        /// </summary>
        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }

        private void onBackTapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        /// <summary>
        /// Opens the add page only if PageUtility allows it.
        /// </summary>
        private void OnAddTapped(object sender, EventArgs e)
        {
            if (PageUtility.OpenPageVerification(MyCollectionAdd.pageName))
            {
                var add = new MyCollectionAdd();
                Navigation.PushAsync(add);
            }
        }

        private void search_Clicked(object sender, EventArgs e)
        {
            // Chooses the search page for whichever list is currently visible.
            if (listview.IsVisible & !Entdirlistview.IsVisible)
            {
                Navigation.PushAsync(new MyCollectionSearch(), true);
            }
            else if (!listview.IsVisible && Entdirlistview.IsVisible)
            {
                Navigation.PushAsync(new EntdirCollectionSearch(), true);
            }
        }

        /// <summary>
        /// Makes the collection list active: highlights its tab, shows the add button and its
        /// underline, and restores the collection search hint.
        /// </summary>
        private void OnMyCollectionTapped(object sender, EventArgs e)
        {
            MyCollectionLabel.BackgroundColor = Color.White;
            MyCollectionLabel.TextColor = Color.FromHex("#4bc1d2");
			EntdirCollectionLabel.BackgroundColor = Color.FromHex("#f1f1f1");
            EntdirCollectionLabel.TextColor = Color.FromHex("#808080");

            listview.IsVisible = true;
            Entdirlistview.IsVisible = false;
            add_Label.IsVisible = true;

            search_Button.Text = "请输入您要搜索的内容";
            CollectionLine.IsVisible = true;
            EntdirLine.IsVisible = false;
        }

        /// <summary>
        /// Makes the card list active: hides the add button and changes the search hint to company,
        /// steel mill and product name.
        /// </summary>
        private void OnEntdirCollectionTapped(object sender, EventArgs e)
        {
            MyCollectionLabel.BackgroundColor = Color.FromHex("#f1f1f1");
			EntdirCollectionLabel.BackgroundColor = Color.White;
            MyCollectionLabel.TextColor = Color.FromHex("#808080");
            EntdirCollectionLabel.TextColor = Color.FromHex("#4bc1d2");

            listview.IsVisible = false;
            Entdirlistview.IsVisible = true;
            add_Label.IsVisible = false;
            search_Button.Text = "输入公司名、钢厂、品名";
            CollectionLine.IsVisible = false;
            EntdirLine.IsVisible = true;
        }
    }
}

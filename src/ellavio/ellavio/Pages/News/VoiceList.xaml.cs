/*
 * Shows a pull-to-refresh, paged list of voice news items and opens a detail page with a play list
 * when an item is tapped. Loading starts when the binding context is a ClassItem with id 122, or
 * when the user pulls to refresh; both reset the paging cursor to zero. LoadDataAsync shares the
 * IsLoadData flag with the scroll handler so only one load runs at a time. It detaches the
 * ItemAppearing handler while loading and re-attaches it only when items were added. That way,
 * reaching the last row asks for the next page only after the current one has arrived.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Plugin.Connectivity;
using ellavio.Logic.Api;
using ellavio.Model.View;
using ellavio.Logic.Utility;
using System.Collections.Concurrent;
using ellavio.Control;
using ellavio.Pages.News.ListCell;
using ellavio.Model.Massage;
using ellavio.Logic.news;
using ellavio.Model.Server;
using ellavio.Logic;

namespace ellavio.Pages.News
{
    public partial class VoiceList : ContentView
    {
        /// <summary>
        /// Set for the whole of a load, so refresh, context changes and scrolling cannot start a
        /// second load at the same time.
        /// </summary>
        private bool IsLoadData;

        /// <summary>
        /// Paging cursor returned by the server; zero means the first page.
        /// </summary>
        private int Lastaid;
        private int Lastretime;
        /// <summary>
        /// Read once when the view is built; a null user or id 0 makes loads send the map
        /// coordinates.
        /// </summary>
        private ServerUser user = UserInfo.GetUser();
        private ObservableCollection<NewsListItem> list = new ObservableCollection<NewsListItem>();

        public VoiceList()
        {
            InitializeComponent();

            this.BindingContextChanged += VoiceListview_BindingContextChanged;

            this.VoiceListview.ItemTemplate = new DataTemplate(typeof(ListCell.NewsVicoeCell));
            this.VoiceListview.ItemsSource = list;
            VoiceListview.IsPullToRefreshEnabled = true;

            // ItemAppearing is not attached here; LoadDataAsync attaches it only after items are
            // added.
            VoiceListview.Refreshing += VoiceListview_Refreshing;
            VoiceListview.ItemTapped += VoiceListview_ItemTapped;
        }
        /*  列表  */
        private void VoiceListview_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The selection is cleared right away so the same row can be tapped again.
            NewsListItem selected = (NewsListItem)VoiceListview.SelectedItem;
            VoiceListview.SelectedItem = null;
            if (selected == null)
            {
                return;
            }
            if (PageUtility.OpenPageVerification("ellavio.Pages.News.NewsPage.VoiceDetailPage")) //打开一级页面验证
            {
                NewsPage.VoiceDetailPage page = new  NewsPage.VoiceDetailPage();
                ViocePlayList viocePlay = new ViocePlayList();
                List<NewsListItem> PlayList = new List<NewsListItem>();
                int position = -1;
                // Finds the tapped item by id; with duplicate ids the last match wins, and if none
                // matches position stays -1.
                for (int i = 0; i < list.Count; i++)
                {
                    if (selected.id == list[i].id)
                    {
                        position = i;
                    }
                }
                // The play list holds at most ten items, e.g. tapping index 3 of 25 sends items
                // 0–9 with position 3.
                if (position < 10)
                {
                    int j = 10;
                    if (list.Count < 10)
                    {
                        j = list.Count;
                    }
                    for (int i = 0; i < j; i++)
                    {
                        PlayList.Add(list[i]);
                    }
                }
                else if (position >= 10)
                {
                    // For a deeper item, e.g. index 14, the list is items 0–8 plus the tapped
                    // item, which is placed at index 9.
                    for (int i = 0; i < 9; i++)
                    {
                        PlayList.Add(list[i]);
                    }
                    PlayList.Add(selected);
                    position = 9;
                }
                viocePlay.position = position;
                viocePlay.list = PlayList;
                page.BindingContext = viocePlay;
                Navigation.PushAsync(page);

            }
        }

        /// <summary>
        /// If a load is already running, this call returns at once and the running load clears the
        /// refresh spinner.
        /// </summary>
        private void VoiceListview_Refreshing(object sender, EventArgs e)
        {
            Lastaid = 0;
            Lastretime = 0;
            LoadDataAsync(Lastaid, Lastretime);
        }

        private void VoiceListview_BindingContextChanged(object sender, EventArgs e)
        {
            var classItem = (ClassItem)BindingContext;
            if (classItem != null)
            {
                // Only a class with id 122 starts a load here; any other context leaves the list
                // unchanged.
                if (classItem.id == 122)
                {
                    Lastaid = 0;
                    Lastretime = 0;
                    LoadDataAsync(Lastaid, Lastretime);
                }
            }
        }

        /*
            *  加载数据
            */
        private async Task LoadDataAsync(int aid, int retime)
        {
            if (IsLoadData) { return; }
            IsLoadData = true;
            await Task.Delay(TimeSpan.FromSeconds(0.5));
            // Detached so that rows appearing while the list is filled do not request another
            // page.
            VoiceListview.ItemAppearing -= VoiceListview_ItemAppearing;
            var classItem = (ClassItem)this.BindingContext;
            ArticleClient article = new ArticleClient();
            double longitude = 0;
            double latitude = 0;
            // A logged-in user is sent 0,0; only when no user is logged in are the stored map
            // coordinates passed.
            if (user == null || user.id == 0)
            {
                longitude = MainPage.Longitude;
                latitude = MainPage.Latitude;
            }
            var result = await article.GetArticleList2(classItem.id, aid, retime, longitude, latitude);
            if (result.status == 1)
            {
                Lastaid = result.lastid;
                Lastretime = result.lastretime;
                // A returned lastid of 0 is taken as a fresh first page, so the old rows are
                // replaced instead of appended.
                if (result.lastid == 0)
                {
                    list.Clear();
                }
                if (result.tuji != null && result.tuji.Count > 0)
                {

                    foreach (var item in result.tuji)
                    {
                        list.Add(item);
                    }
                    VoiceListview.ItemAppearing += VoiceListview_ItemAppearing;
                }
                else
                {
                    VoiceListview.IsRefreshing = false;
                    footerLable.Text = "客官你看的太快了.已经没有更多了.";
                }
            }
            else
            {

                VoiceListview.IsRefreshing = false;
                // On failure, rows already shown are kept and the handler stays detached, so
                // scrolling loads nothing more.
                if (list.Count > 0)
                {
                    IsLoadData = false;
                    return;
                }
                NewsDataCache NewsDataCache = new NewsDataCache();
                // With an empty list, cached voice items are shown instead and paging is
                // re-enabled.
                List<NewsListItem> itemArry = NewsDataCache.GetVoiceOrTujiClass("voice");
                foreach (var item in itemArry)
                {
                    list.Add(item);
                }
                VoiceListview.ItemAppearing += VoiceListview_ItemAppearing;
                footerLable.IsVisible = false;
            }

            IsLoadData = false;
            VoiceListview.IsRefreshing = false;
        }

        /*
        * 加载更多
        */
        private void VoiceListview_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            var lt = (NewsListItem)e.Item;
            if (IsLoadData || lt == null || this.list.Count == 0) { return; }

            // Only the last row triggers a load, using that row's id and retime as the cursor for
            // the next page.
            if (this.list[this.list.Count - 1].id == lt.id)
            {
                LoadDataAsync(lt.id, lt.retime);
            }
        }
        //开始加载事件
        private async Task AddItemAppearing()
        {
            try
            {
                await Task.Delay(TimeSpan.FromMilliseconds(50));
                VoiceListview.ItemAppearing += VoiceListview_ItemAppearing;
            }
            catch { }
        }
    }
}

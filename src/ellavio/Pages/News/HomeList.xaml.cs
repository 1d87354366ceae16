/*
 * Shows a pull-to-refresh, endlessly scrolling news feed for the category held in the binding
 * context, and opens a detail page when an article is tapped. A first-page load (binding context
 * change, pull to refresh, or a "RefreshHomeList" message) goes through LoadDataAsync with zero
 * cursors, which rebuilds the whole list from the server, or from NewsDataCache when the request
 * fails. When the last row appears, ItemAppearing passes that row's id and retime to
 * LoadDataAsync2, which appends the next page. Both loaders share the IsLoadData flag and detach
 * the ItemAppearing handler while they run, so only one load runs at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ellavio.DS.DSHelper;
using ellavio.Logic.Api;
using ellavio.Logic.news;
using ellavio.Logic.Utility;
using ellavio.Model.Massage;
using ellavio.Model.Server;
using ellavio.Model.View;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using ellavio.Logic;
using ellavio.Pages.News.NewsPage;
using ellavio.Template;

namespace ellavio.Pages.News
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeList : ContentView
    {
        /// <summary>
        /// Mixed feed rows: NewsListItem articles and HotCarouseModel carousels. The same instance
        /// is the ListView's ItemsSource, so every Add, Insert or Clear shows up in the view.
        /// </summary>
        private ObservableCollection<object> list;
        /// <summary>
        /// Set while either loader runs; a second call returns at once instead of queuing.
        /// </summary>
        private bool IsLoadData;
        /// <summary>
        /// Message name sent when the bound category is not the home category.
        /// </summary>
        public const string Rebinddata = "Rebinddata";
        /// <summary>
        /// Read once, at construction; when it is null or has id 0, the loaders send MainPage's
        /// coordinates instead of zeros.
        /// </summary>
        private ServerUser user = UserInfo.GetUser();
        private NewsDataCache NewsCache = new NewsDataCache();
        /// <summary>
        /// Reset to 0 before each first-page load; later pages take their cursor from the last row
        /// instead.
        /// </summary>
        private int Lastaid;
        private int Lastretime;
        private int _PageSize = 8;

        public HomeList()
        {
            InitializeComponent();
            BindingContextChanged += HomeList_BindingContextChanged;
            NewsList.ItemsSource = list = new ObservableCollection<object>();
            NewsList.ItemTemplate = new NewsListCellDataTemplateSelector();
            NewsList.IsPullToRefreshEnabled = true;
            NewsList.Refreshing += NewsList_Refreshing;
            NewsList.ItemTapped += NewsList_ItemTapped;
            UmengAnalytics.PageStart("文章首页");
            // Lets MainPage force a reload and scroll back to the top of this feed.
            MessagingCenter.Subscribe<MainPage>(this, "RefreshHomeList", RefreshHomeList);
        }

        /// <summary>
        /// Clears both cursors and awaits a full reload before scrolling, so the scroll targets the
        /// rebuilt first row; it is skipped when the list is still empty.
        /// </summary>
        private async void RefreshHomeList(MainPage obj)
        {
            Lastaid = 0;
            Lastretime = 0;
            await LoadDataAsync(Lastaid, Lastretime);
            if (list != null && list.Count > 0)
            {
                NewsList.ScrollTo(list[0], ScrollToPosition.Start, false);
            }
        }

        /// <summary>
        /// Reads SelectedItem rather than e.Item and clears it, so the same row can be tapped
        /// again. Carousel rows only have their selection cleared.
        /// </summary>
        private void NewsList_ItemTapped(object sender, ItemTappedEventArgs e)
        {

            if (NewsList.SelectedItem is NewsListItem)
            {
                NewsListItem newsItem = (NewsListItem)NewsList.SelectedItem;
                NewsList.SelectedItem = null;
                if (newsItem == null)
                    return;

                // Template "3" is the empty placeholder row the loaders insert, so tapping it
                // opens nothing.
                if (newsItem.template == "3")
                {
                    return;
                }
                else
                {
                    // isimg 2 opens the image viewer; every other article opens the default page
                    // with the category id added.
                    if (newsItem.isimg == 2)
                    {

                        // A page is pushed only when PageUtility.OpenPageVerification accepts its
                        // type name.
                        if (PageUtility.OpenPageVerification("ellavio.Pages.News.NewsPage.NewsImgs"))
                        {
                            NewsPage.NewsImgs II = new NewsPage.NewsImgs();
                            NewsBindContentModel model = new NewsBindContentModel();
                            model.item = newsItem;
                            II.BindingContext = model;
                            Navigation.PushAsync(II);
                        }
                    }
                    else
                    {
                        if (PageUtility.OpenPageVerification("ellavio.Pages.News.NewsPage.DefaultPage"))
                        {
                            // Assumes BindingContext is a ClassItem; any other type makes this
                            // cast throw.
                            ClassItem ci = (ClassItem)BindingContext;
                            NewsPage.DefaultPage nc = new NewsPage.DefaultPage();

                            NewsBindContentModel model = new NewsBindContentModel();
                            model.item = newsItem;
                            model.tid = ci.id;
                            nc.BindingContext = model;
                            Navigation.PushAsync(nc);
                        }
                    }
                }
            }
            else
            {
                NewsList.SelectedItem = null;
            }
        }

        /// <summary>
        /// Pull to refresh starts a first-page load; LoadDataAsync turns IsRefreshing off when it
        /// finishes.
        /// </summary>
        private void NewsList_Refreshing(object sender, EventArgs e)
        {
            Lastaid = 0;
            Lastretime = 0;
            LoadDataAsync(Lastaid, Lastretime);
        }

        /// <summary>
        /// Pages only when the appearing row is a NewsListItem whose id matches the last row, so a
        /// carousel at the end never triggers it. Example: the last row has id 512 and appears, so
        /// LoadDataAsync2(512, its retime) runs.
        /// </summary>
        private void NewsList_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            Console.WriteLine(list.IndexOf(e.Item));
            if (!IsLoadData)
            {
                if (e.Item != null && e.Item is NewsListItem)
                {
                    NewsListItem newsItem = (NewsListItem)e.Item;
                    NewsListItem last = list[list.Count - 1] as NewsListItem;
                    if (last != null && last.id == newsItem.id)
                    {
                        try
                        {

                            Console.WriteLine("处理" + list.IndexOf(e.Item));
                            LoadDataAsync2(newsItem.id, newsItem.retime);
                        }
                        catch
                        {

                        }
                    }
                }
            }
        }


        /// <summary>
        /// A null context is ignored. Only the home category (id 0 with the home name) loads by
        /// itself; any other category broadcasts Rebinddata instead.
        /// </summary>
        private void HomeList_BindingContextChanged(object sender, EventArgs e)
        {
            ClassItem item = (ClassItem)BindingContext;
            if (item != null)
            {
                if (item.id == 0 && item.name == "首页")
                {
                    Lastaid = 0;
                    Lastretime = 0;
                    LoadDataAsync(Lastaid, Lastretime);
                }
                else
                {
                    MessagingCenter.Send<HomeList>(this, Rebinddata);
                }
            }
        }

        private async Task LoadDataAsync(int aid, int retime)
        {
            if (IsLoadData)
                return;
            IsLoadData = true;
            // Detached so rows appearing during the rebuild cannot start a next-page load.
            NewsList.ItemAppearing -= NewsList_ItemAppearing;
            ClassItem ci = (ClassItem)BindingContext;

            ArticleClient articles = new ArticleClient();
            double longitude = 0;
            double latitude = 0;
            if (user == null || user.id == 0)
            {
                longitude = MainPage.Longitude;
                latitude = MainPage.Latitude;
            }
            NewsLoad nl = await articles.GetArticleList2(ci.id, aid, retime,longitude,latitude);


            // Status 1 means success: the list is cleared and rebuilt, not appended to.
            if (nl.status == 1)
            {
                list.Clear();
                // With lastid 0 a header section comes first: audio carousel (type 0),
                // placeholder, headline items as template "2", then the image carousel (type 1).
                if (nl.lastid == 0)
                {
                    if (nl.audios != null && nl.audios.Count > 0)
                    {
                        HotCarouseModel model = new HotCarouseModel() { type = 0, list = nl.audios };
                        list.Add(model);
                        NewsCache.SaveVoiceOrTujiClass(nl.audios, "voice");
                    }
                    NewsListItem mm2 = new NewsListItem() { template = "3", img = "" };
                    list.Add(mm2);
                    if (nl.toutiao != null && nl.toutiao.Count > 0)
                    {
                        foreach (var item in nl.toutiao)
                        {
                            item.template = "2";
                            list.Add(item);
                        }
                    }
                    if (nl.data != null && nl.data.Count > 0)
                    {
                        HotCarouseModel model2 = new HotCarouseModel() { type = 1, list = nl.data };
                        list.Add(model2);
                        NewsCache.SaveVoiceOrTujiClass(nl.data, "tuji");
                    }
                }
                // Feed items: showtype 2 uses video template "1" and every other item uses article
                // template "0". An empty batch sets the footer to its end-of-feed text.
                if (nl.tuji != null && nl.tuji.Count > 0)
                {
                    foreach (var item in nl.tuji)
                    {
                        if (item.showtype == 2)//视频
                        {
                            item.template = "1";
                        }
                        else//文章
                        {
                            item.template = "0";
                        }
                        list.Add(item);
                    }
                }
                else
                {
                    footerLable.Text = "客官你看的太快了.已经没有更多了.";
                }
                // Saves every row, carousels included, under the category id for offline use.
                NewsCache.SaveArticleAllClass(list, ci.id);
            }
            else
            {
                // On failure with rows already shown, the list is left unchanged; only the handler
                // and flags are restored.
                if (list.Count > 0)
                {
                    NewsList.ItemAppearing += NewsList_ItemAppearing;
                    IsLoadData = false;
                    NewsList.IsRefreshing = false;
                    return;
                }
                // With no rows, the list is rebuilt from cache: placeholder, cached audio
                // carousel, cached articles, then the cached image carousel.
                NewsListItem mm = new NewsListItem() { template = "3", img = "" };
                list.Add(mm);
                List<NewsListItem> voices = NewsCache.GetVoiceOrTujiClass("voice");

                if (voices != null && voices.Count > 0)
                {
                    HotCarouseModel model = new HotCarouseModel() { type = 0, list = voices };
                    list.Add(model);
                }
                foreach (var item in NewsCache.GetArticleAllClass(ci.id))
                {
                    list.Add(item);
                }
                List<NewsListItem> tujis = NewsCache.GetVoiceOrTujiClass("tuji");

                if (tujis != null && tujis.Count > 0)
                {
                    HotCarouseModel model = new HotCarouseModel() { type = 1, list = tujis };
                    // Inserted at index 5, or at the end of a shorter list: with 3 rows it goes to
                    // index 3, with 10 rows to index 5.
                    list.Insert(Math.Min(5, list.Count), model);
                }
                footerLable.IsVisible = false;
            }
            // Returning false makes the timer fire once. The handler comes back 200 ms later, so
            // rows appearing just after the rebuild are not handled.
            Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
            {
                NewsList.ItemAppearing += NewsList_ItemAppearing;
                return false;
            });
            IsLoadData = false;
            NewsList.IsRefreshing = false;
        }
        /// <summary>
        /// Next-page loader: waits half a second, then appends the server's items after the
        /// existing rows without clearing them.
        /// </summary>
        private async Task LoadDataAsync2(int aid, int retime)
        {
            if (IsLoadData)
                return;
            IsLoadData = true;
            await Task.Delay(TimeSpan.FromSeconds(0.5));
            NewsList.ItemAppearing -= NewsList_ItemAppearing;
            ClassItem ci = (ClassItem)BindingContext;

            ArticleClient articles = new ArticleClient();
            double longitude = 0;
            double latitude = 0;
            if (user == null || user.id == 0)
            {
                longitude = MainPage.Longitude;
                latitude = MainPage.Latitude;
            }
            // Captured before the fetch so iOS can scroll back to the row that triggered paging.
            var lastData = list.Last();
            NewsLoad nl = await articles.GetArticleList2(ci.id, aid, retime, longitude, latitude);

            if (nl.status == 1)
            {
                if (nl.tuji != null && nl.tuji.Count > 0)
                {
                    // Rows are added on the main thread because the ObservableCollection drives
                    // the ListView.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        foreach (var item in nl.tuji)
                        {
                            if (item.showtype == 2)//视频
                            {
                                item.template = "1";
                            }
                            else//文章
                            {
                                item.template = "0";
                            }
                            list.Add(item);
                        }

                    });
                }
                else
                {
                    footerLable.Text = "客官你看的太快了.已经没有更多了.";
                }
            }
            // On iOS only, keeps the previous last row at the bottom of the view after the append.
            if (Device.RuntimePlatform == Device.iOS)
            {
                if (lastData != null)
                {
                    NewsList.ScrollTo(lastData, ScrollToPosition.End, false);
                }
            }

            // Unlike LoadDataAsync, the handler is reattached at once, including after a failed
            // request, which leaves the list unchanged.
            NewsList.ItemAppearing += NewsList_ItemAppearing;
            IsLoadData = false;
            NewsList.IsRefreshing = false;
        }
    }
}

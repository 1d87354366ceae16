/*
 * Shows a pull-to-refresh video list for the ClassItem in the BindingContext, and pages through it
 * as the user scrolls. Every row is drawn with VideoCell. The first load starts only when the
 * bound category id is 123, and again on each pull-to-refresh. When the last row appears, the next
 * page is fetched using that row's id and retime. LoadDataAsync allows one load at a time through
 * IsLoadData and removes ItemAppearing during each request, restoring it only when a page brings
 * items. Taps open the gallery page for isimg 2 and the default page otherwise.
 */
using AsNum.XFControls;
using FFImageLoading.Forms;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using ellavio.Logic.Api;
using ellavio.Logic;
using ellavio.Logic.Utility;
using ellavio.Model.Massage;
using ellavio.Model.Server;
using ellavio.Model.View;
using ellavio.Pages.News.NewsPage;
using ellavio.Template;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ellavio.Pages.News {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VideoList : ContentView {

        public VideoList() {
            InitializeComponent();
            this.BindingContextChanged += VideoList_BindingContextChanged;
            // Every item uses the same cell type; no template selector or per-item template value
            // is involved.
            this.VideoListview.ItemTemplate = new DataTemplate(typeof(ellavio.Pages.News.ListCell.VideoCell));
            this.VideoListview.ItemsSource = list;
            this.VideoListview.IsPullToRefreshEnabled = true;
            this.VideoListview.Refreshing += VideoListview_Refreshing;
            this.VideoListview.ItemTapped += VideoListview_ItemTapped;
        }

        private void VideoList_BindingContextChanged(object sender, EventArgs e) {
            ClassItem classitem = (ClassItem)this.BindingContext;
            // A null context or any id other than 123 leaves the list untouched.
            if (classitem != null && classitem.id == 123) {
                Lastaid = 0;
                Lastretime = 0;
                LoadDataAsync(Lastaid, Lastretime);
            }
        }

        private void VideoListview_ItemTapped(object sender, ItemTappedEventArgs e) {
            NewsListItem newitem = (NewsListItem)VideoListview.SelectedItem;
            // Selection is cleared right after being read so the row does not stay highlighted.
            VideoListview.SelectedItem = null;
            if (newitem == null) return;
            if (newitem.isimg == 2) {
                //图集
                if (PageUtility.OpenPageVerification("ellavio.Pages.News.NewsPage.NewsImgs")) {
                    NewsImgs page = new NewsImgs();
                    NewsBindContentModel bind = new NewsBindContentModel();
                    bind.item = newitem;
                    page.BindingContext = bind;
                    Navigation.PushAsync(page);
                }
            } else {
                //视频
                if (PageUtility.OpenPageVerification("ellavio.Pages.News.NewsPage.DefaultPage")) {
                    ClassItem classitem = (ClassItem)this.BindingContext;
                    DefaultPage page = new DefaultPage();
                    NewsBindContentModel bind = new NewsBindContentModel();
                    bind.item = newitem;
                    bind.tid = classitem.id;
                    page.BindingContext = bind;
                    Navigation.PushAsync(page);
                }
            }
        }

        private void VideoListview_Refreshing(object sender, EventArgs e) {
            // Zero cursors ask for the first page; LoadDataAsync then clears the list when lastid
            // comes back 0.
            Lastaid = 0;
            Lastretime = 0;
            LoadDataAsync(Lastaid, Lastretime);
        }

        private void VideoListview_ItemAppearing(object sender, ItemVisibilityEventArgs e) {
            NewsListItem item = (NewsListItem)e.Item;
            if (IsLoadData) return;
            if (item == null) return;
            // This check keeps the last-item lookup below from indexing position -1 on an empty
            // list.
            if (this.list.Count == 0) return;
            //增加滚动加载
            if (this.list[this.list.Count - 1].id == item.id) {
                LoadDataAsync(item.id, item.retime);
            }
        }

        private async Task LoadDataAsync(int aid, int retime) {
            if (IsLoadData) return;
            IsLoadData = true;
            // The flag is set before the delay, so repeated refresh or scroll triggers during the
            // wait return at once.
            await Task.Delay(TimeSpan.FromSeconds(0.5));
            this.VideoListview.ItemAppearing -= VideoListview_ItemAppearing;
            ClassItem classitem = (ClassItem)this.BindingContext;
            ArticleClient t = new ArticleClient();            
            var lon = 0.0;
            var lat = 0.0;
            // Location is sent only without a logged-in user; a known user sends 0.0, 0.0.
            if(user==null || user.id == 0) {
                lon = MainPage.Longitude;
                lat = MainPage.Latitude;
            }
            NewsLoad re = await t.GetArticleList2(classitem.id, aid, retime, lon, lat);
            if (re.status == 1) {
                Lastaid = re.lastid;
                Lastretime = re.lastretime;
                // A lastid of 0 marks a first page, so the items are replaced rather than
                // appended.
                if (re.lastid == 0) {
                    this.list.Clear();
                }
                if (re.tuji != null && re.tuji.Count > 0) {
                    foreach (NewsListItem i in re.tuji) {
                        this.list.Add(i);
                    }
                    // Scroll paging is restored only after a non-empty page.
                    this.VideoListview.ItemAppearing += VideoListview_ItemAppearing;
                } else {
                    // An empty page stops the spinner and shows the no-more-data footer, leaving
                    // paging detached.
                    this.VideoListview.IsRefreshing = false;
                    this.footerLable.Text = "____________没有更多数据____________";
                }
            } else {
                this.VideoListview.IsRefreshing = false;
                // With items already shown, a failed request keeps them. With an empty list,
                // control falls through, the list stays empty, and no cache is used.
                if (list.Count > 0) {
                    IsLoadData = false;
                    return;
                }
            }
            IsLoadData = false;
            this.VideoListview.IsRefreshing = false;
        }

        /// <summary>
        /// Read once at construction; it decides whether coordinates are sent.
        /// </summary>
        ServerUser user = UserInfo.GetUser();
        ObservableCollection<NewsListItem> list = new ObservableCollection<NewsListItem>();
        bool IsLoadData = false;//数据正在加载,按钮或者下来列表只能二选一,有了保险
        int Lastaid = 0;
        int Lastretime = 0;
    }
}

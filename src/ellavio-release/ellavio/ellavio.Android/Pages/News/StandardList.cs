/*
 * Shows a pull-to-refresh news list for the category whose ClassItem is the BindingContext, and
 * pages through it as the user scrolls. A new BindingContext or a pull-to-refresh loads from
 * cursor zero. When the last row appears, the next page is requested with that row's id and
 * retime. LoadDataAsync uses IsLoadData to run one load at a time, detaches ItemAppearing while it
 * works, and reattaches it once items arrive. A tap opens either the gallery page or the default
 * article page through a NewsBindContentModel.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using ellavio.Logic.Api;
using ellavio.Logic.news;
using ellavio.Logic;
using ellavio.Logic.Utility;
using ellavio.Model.Massage;
using ellavio.Model.Server;
using ellavio.Model.View;
using ellavio.Pages.News.NewsPage;
using ellavio.Template;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;

namespace ellavio.Pages.News {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StandardList : ContentView {

        public StandardList() {
            InitializeComponent();
            this.BindingContextChanged += StandardList_BindingContextChanged;
            // Each item's template value is set to "1" or "0" in LoadDataAsync before the item is
            // added.
            this.NewsList.ItemTemplate = new NewsListCellDataTemplateSelector();
            // The list is bound once; later loads change this same ObservableCollection, so the
            // view updates without rebinding.
            this.NewsList.ItemsSource = list;
            this.NewsList.IsPullToRefreshEnabled = true;
            this.NewsList.Refreshing += NewsList_Refreshing;
            NewsList.ItemTapped += NewsList_ItemTapped;
            
        }

        /// <summary>
        /// Only a non-null context starts a load, because LoadDataAsync casts BindingContext to
        /// ClassItem and reads its id.
        /// </summary>
        private void StandardList_BindingContextChanged(object sender, EventArgs e) {
            if (this.BindingContext != null) {
                Lastaid = 0;
                Lastretime = 0;
                LoadDataAsync(Lastaid, Lastretime);
            }
        }

        private void NewsList_ItemTapped(object sender, ItemTappedEventArgs e) {
            NewsListItem newitem = (NewsListItem)NewsList.SelectedItem;
            // Selection is cleared at once so the tapped row does not stay highlighted.
            NewsList.SelectedItem = null;
            if (newitem == null) return;
            // An isimg of 2 goes to the gallery page; any other value goes to DefaultPage, which
            // also receives the category id as tid.
            if (newitem.isimg == 2) {
                // The page is pushed only when OpenPageVerification, given the page's full type
                // name, returns true.
                if (PageUtility.OpenPageVerification("ellavio.Pages.News.NewsPage.NewsImgs")) {
                    NewsImgs page = new NewsImgs();
                    NewsBindContentModel bind = new NewsBindContentModel();
                    bind.item = newitem;
                    page.BindingContext = bind;
                    Navigation.PushAsync(page);
                }
            } else {
                if (PageUtility.OpenPageVerification("ellavio.Pages.News.NewsPage.DefaultPage")) {
                    //新闻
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
        private void NewsList_Refreshing(object sender, EventArgs e) {
            Lastaid = 0;
            Lastretime = 0;
            LoadDataAsync(Lastaid, Lastretime);
        }

        async void NewsList_ItemAppearing(object sender, ItemVisibilityEventArgs e) {
            if (IsLoadData) return;
            if (e.Item == null) return;
            if (e.Item is NewsListItem) {
                //增加滚动加载    
                NewsListItem item = (NewsListItem)e.Item;
                // Only the last item in the list triggers paging. With 20 items shown, row 20
                // appearing sends its own id and retime as the next cursor.
                if (list[list.Count - 1].id == item.id) {
                    LoadDataAsync(item.id, item.retime);
                }
            }
        }

        private async Task LoadDataAsync(int aid, int retime) {
            if (IsLoadData) return;
            IsLoadData = true;           
            // The delay comes after IsLoadData is set, so triggers within that half second return
            // at the first check.
            await Task.Delay(TimeSpan.FromSeconds(0.5));
            NewsList.ItemAppearing -= NewsList_ItemAppearing;
            ClassItem classitem = (ClassItem)this.BindingContext;
            ArticleClient t = new ArticleClient();            
            var lon = 0.0;
            var lat = 0.0;
            // Coordinates are sent only when there is no logged-in user (null or id 0); otherwise
            // 0.0, 0.0 is sent.
            if(user==null || user.id == 0) {
                lon = MainPage.Longitude;
                lat = MainPage.Latitude;
            }
            NewsLoad re = await t.GetArticleList2(classitem.id, aid, retime, lon, lat);
            if (re.status == 1) {                
                Lastaid = re.lastid;
                Lastretime = re.lastretime;
                // A returned lastid of 0 is taken as a first page, so the items are replaced, not
                // appended.
                if (re.lastid == 0) {
                    list.Clear();
                }
                if (re.tuji != null && re.tuji.Count > 0) {
                    foreach (NewsListItem i in re.tuji) {
                        // A showtype of 2 maps to template "1"; every other showtype maps to "0".
                        if(i.showtype==2) {
                            i.template = "1";
                        } else {
                            i.template = "0";
                        }
                        list.Add(i);
                    }
                    // The handler is reattached only when items came back; an empty page leaves
                    // scroll paging off and shows the no-more footer text.
                    NewsList.ItemAppearing += NewsList_ItemAppearing;
                } else {
                    // 客官你看的太快了.已经没有更多了.
                    footerLable.Text = "客官你看的太快了.已经没有更多了.";                    
                }
                // The cache for this category is written only while the list holds ten or fewer
                // items.
                if(list.Count <= 10) {
                    NewsDataCache c = new NewsDataCache();
                    c.SaveArticleAllClass(list, classitem.id);
                }
            } else {
                // On failure, existing items are kept and only the spinner is stopped.
                if (list.Count > 0) {
                    IsLoadData = false;
                    this.NewsList.IsRefreshing = false;
                    return;
                }
                //没有数据从缓存list里加载                
                List<NewsListItem> data = new NewsDataCache().GetArticleAllClass(classitem.id);
                foreach (NewsListItem i in data) {
                    list.Add(i);
                }
                NewsList.ItemAppearing += NewsList_ItemAppearing;
                this.footerLable.IsVisible = false;
            }
            IsLoadData = false;
            this.NewsList.IsRefreshing = false;
        }

        /// <summary>
        /// The user is read once, when the control is built.
        /// </summary>
        ServerUser user = UserInfo.GetUser();
        bool IsLoadData = false;//数据正在加载,按钮或者下来列表只能二选一,有了保险

        /// <summary>
        /// The cursors from the last successful response. Refresh resets them to zero, while scroll
        /// paging passes the appearing item's values instead.
        /// </summary>
        int Lastaid = 0;
        int Lastretime = 0;
        ObservableCollection<NewsListItem> list = new ObservableCollection<NewsListItem>();
    }
}

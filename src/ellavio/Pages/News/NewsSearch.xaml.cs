/*
 * Drives a news search page that shows one list in two modes. With an empty search box, the list
 * shows saved search history, a clear-history row, a row with template "7" and hot keywords; after
 * a search, it shows article results. Marker rows use negative ids (-1 keyword, -2 clear history,
 * -3 the template "7" row), and tapping a row either runs a search, clears history or opens an
 * article page chosen by its isimg value. Results load page by page: when the last row with a
 * positive id appears, its id is sent as the next lastid. History is kept through NewsDataCache,
 * most recent first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FormsControls.Base;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AsNum.XFControls;

namespace ellavio.Pages.News
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsSearch : ContentPage,IAnimationPage
    {
        public const string pageName = "ellavio.Pages.News.NewsSearch";
        int Lastaid;
        JArray SearchkeyArray = new JArray();
        JArray HotkeyArray = new JArray();
        ObservableCollection<ellavio.Model.View.NewsListItem> list = new ObservableCollection<ellavio.Model.View.NewsListItem>();
        Logic.Api.ArticleClient ac = new Logic.Api.ArticleClient();
        /// <summary>
        /// Guards NewsLoaded so a search and a paging request cannot run at the same time; it is
        /// set before the request and reset once the results have been handled.
        /// </summary>
        bool IsLoadData = false;
        /// <summary>
        /// Holds the saved history keys and a "voice" item list that is added to the voice
        /// playlist.
        /// </summary>
        Logic.news.NewsDataCache DataCache = new Logic.news.NewsDataCache();
        public IPageAnimation PageAnimation
        {
            get;
        }
        public NewsSearch()
        {
            PageAnimation = new SlidePageAnimation()
            {
                Duration = AnimationDuration.Medium,
                Subtype = AnimationSubtype.FromLeft
            };
            // InitializeComponent must run before listView and SearchKey are used below, because
            // those controls come from the XAML.
            InitializeComponent();
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            listView.ItemsSource = list;
            listView.ItemTapped += ListView_ItemTapped;
            SearchKey.TextChanged += SearchKey_TextChanged;
            listView.ItemTemplate = new ellavio.Template.NewsSearchCellDataTemplateSelector();
         
            // Fills the list with history and hot keywords, so the page opens in keyword mode.
            LoadHistoryKey();
            DS.DSHelper.UmengAnalytics.PageStart("新闻搜索页");
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Focuses the search box only while it is empty, so a page that returns with results
            // still showing does not pull up the keyboard.
            if (string.IsNullOrEmpty(SearchKey.Text))
            {
                SearchKey.Focus();
            }
        }
        /// <summary>
        /// Removes the first history entry equal to key, saves the shortened array, then rebuilds
        /// the whole keyword list. The rebuild also fetches hot keywords again.
        /// </summary>
        public void DeleteHistoryKeyClick(string key)
        {
            for (int i = 0; i < SearchkeyArray.Count; i++)
            {
                if (key == SearchkeyArray[i].ToString())
                {
                    SearchkeyArray.RemoveAt(i);
                    DataCache.SaveNewsSearchKey(SearchkeyArray);
                    break;
                }
            }
            LoadHistoryKey();
        }
        private void SearchKey_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Emptying the box drops any results and returns the page to keyword mode.
            if (string.IsNullOrEmpty(((Xamarin.Forms.Entry)sender).Text))
            {
                list.Clear();
                LoadHistoryKey();
            }
        }
        async void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var item = (Model.View.NewsListItem)listView.SelectedItem;
            // Clearing the selection lets the same row be tapped again.
            listView.SelectedItem = null;
            if (item.id == -1)
            {
                SearchKey.Unfocus();
                SearchKey.Text = item.title;
                Lastaid = 0;
                NewsLoaded(item.title, 0);
            }
            else if (item.id == -2)
            {
                var result = await DisplayAlert("", "是否删除历史记录", "删除", "取消");
                if (result)
                {
                    // The clear row sits at index 0 and the history keys follow it. With 3 saved
                    // keys the list is [clear, k1, k2, k3, footer, hot...], so count is 4 and four
                    // removals leave the footer and hot rows.
                    var count = SearchkeyArray.Count + 1;
                    for (int i = 0; i < count; i++)
                    {
                        list.RemoveAt(0);
                    }
                    SearchkeyArray.Clear();
                    DataCache.SaveNewsSearchKey(new JArray());
                }
            }
            else if (item.id != -3)
            {
                if (item == null) return;

                if (item.isimg == 2)
                {

                    NewsPage.NewsImgs DetailPage = new NewsPage.NewsImgs();
                    Model.View.NewsBindContentModel m = new Model.View.NewsBindContentModel();
                    m.item = item;
                    DetailPage.BindingContext = m;
                    Navigation.PushAsync(DetailPage);

                }
                else if (item.isimg == 3)
                {
                    var list2 = new List<Model.View.NewsListItem>();
                    list2.Add(item);
                    // The tapped item comes first in the playlist and position 0 starts playback
                    // on it. Every voice item in the current results follows, then the cached
                    // voice items.
                    foreach (Model.View.NewsListItem i in list)
                    {
                        if (i.isimg == 3)
                        {
                            list2.Add(i);
                        }
                    }
                    var sublist = DataCache.GetVoiceOrTujiClass("voice");
                    if (sublist != null)
                    {
                        if (sublist.Count > 0)
                        {
                            list2.AddRange(sublist);
                        }
                    }
                    NewsPage.VoiceDetailPage DetailPage = new NewsPage.VoiceDetailPage();
                    Model.View.ViocePlayList m = new Model.View.ViocePlayList();

                    m.position = 0;
                    m.list = list2;
                    DetailPage.BindingContext = m;
                    Logic.Utility.PageUtility.FindPage(this).Navigation.PushAsync(DetailPage);
                }
                else
                {

                    NewsPage.DefaultPage DetailPage = new NewsPage.DefaultPage();
                    Model.View.NewsBindContentModel m = new Model.View.NewsBindContentModel();
                    m.item = item;
                    m.tid = 0;
                    DetailPage.BindingContext = m;

                    Navigation.PushAsync(DetailPage);
                }
            }
        }
        /// <summary>
        /// Sends key and lastid to the article client. lastid is 0 for a new search, or the id of
        /// the last loaded article when paging.
        /// </summary>
        async void NewsLoaded(string key, int lastid)
        {
            if (IsLoadData)
                return;
            IsLoadData = true;
            var ret = await ac.GetArticleSearch(key, lastid);
            // Detaches the paging handler while rows are added, so new rows appearing on screen
            // cannot start another load. It is attached again only when data came back, so an
            // empty page ends paging.
            listView.ItemAppearing -= listView_ItemAppearing;
            // A returned lastid of 0 or -1 marks a first page, so the old rows, including any
            // keyword rows, are cleared first.
            if (ret.lastid == -1 || ret.lastid == 0)
            {
                list.Clear();
            }
            if (ret.data != null && ret.data.Count > 0)
            {
                for (int x = 0; x < ret.data.Count; x++)
                {
                    // Maps showtype to the template string on each item: 2 gives "1", 3 gives "6",
                    // and any other value gives "0".
                    if (ret.data[x].showtype == 2)
                    {
                        ret.data[x].template = "1";
                    }
                    else if (ret.data[x].showtype == 3)
                    {
                        ret.data[x].template = "6";
                    }
                    else
                    {
                        ret.data[x].template = "0";
                    }
                    list.Add(ret.data[x]);
                }
                listView.ItemAppearing += listView_ItemAppearing;
            }
            else
            {
                
                IsLoadData = false;
                // The "no articles found" toast appears only when nothing is shown at all, not
                // when a later page comes back empty.
                if (list.Count == 0)
                {
                    Acr.UserDialogs.UserDialogs.Instance.Toast("未搜索到“" + key + "”的相关文章");
                }
            }
            IsLoadData = false;
        }
        void listView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            var item = (Model.View.NewsListItem)e.Item;
            if (IsLoadData || item == null 
                || list.Count == 0) return;
            // Paging starts only when the last row appears and has a positive id, so marker rows
            // with negative ids never trigger a request.
            if ((list[list.Count - 1].id == item.id && item.id > 0) )
            {
                var key = SearchKey.Text;
                NewsLoaded(key, (list[list.Count - 1].id));
            }

        }
        void onSearchTapped(object sender, EventArgs args)
        {
            var key = SearchKey.Text;
            if (key!=null&&key.Length > 0)
            {
                Lastaid = 0;
                NewsLoaded(key, 0);
                
                if (SearchkeyArray == null)
                {
                    SearchkeyArray = new JArray();
                }
                // Moves the key to the front without duplicating it. With history [a, b, c],
                // searching b gives [b, a, c], and searching d gives [d, a, b, c].
                for (int i = 0; i < SearchkeyArray.Count; i++)
                {
                    if (key == SearchkeyArray[i].ToString())
                    {
                        SearchkeyArray.RemoveAt(i);
                        break;
                    }
                }
                SearchkeyArray.Insert(0, key);
                DataCache.SaveNewsSearchKey(SearchkeyArray);
            }
            else
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast("请输入关键词");
            }
        }
        async void LoadHistoryKey()
        {
            // Reloads the history from the cache each time, so the list matches what was last
            // saved.
            SearchkeyArray = DataCache.GetNewsSearchKey();
            list.Clear();
            if (SearchkeyArray != null && SearchkeyArray.Count > 0)
            {
                foreach (string key in SearchkeyArray)
                {
                    Model.View.NewsListItem i = new Model.View.NewsListItem();
                    i.title = key;
                    i.template = "4";
                    i.id = -1;
                    list.Add(i);
                }
                // The clear-history row is added only when history exists, and it is inserted at
                // index 0, above the keys.
                var di = new Model.View.NewsListItem();
                di.template = "5";
                di.id = -2;
                list.Insert(0, di);
            }
            // The template "7" row is always added, so it separates history from hot keywords even
            // when there is no history.
            var item = new Model.View.NewsListItem();
            item.template = "7";
            item.id = -3;
            list.Add(item);
            GetHotRecommendkey();
        }
        async Task GetHotRecommendkey()
        {
            // Hot keywords are added after the template "7" row. They share id -1 with history
            // rows, so tapping one runs a search, and state 1 marks them apart from history.
            HotkeyArray = await ac.GetHotsearch();
            for (int i = 0; i < HotkeyArray.Count; i++)
            {
                Model.View.NewsListItem ni = new Model.View.NewsListItem();
                ni.title = HotkeyArray[i].ToString();
                ni.template = "4";
                ni.id = -1;
                ni.state = 1;
                list.Add(ni);
            }
        }

        void onBackTapped(object sender, EventArgs args)
        {
            // Both back paths end the analytics page session started in the constructor.
            DS.DSHelper.UmengAnalytics.PageEnd("新闻搜索页");
            this.Navigation.PopAsync(true);
        }

        protected override bool OnBackButtonPressed()
        {
            DS.DSHelper.UmengAnalytics.PageEnd("新闻搜索页");
            return base.OnBackButtonPressed();
        }

        public void OnAnimationStarted(bool isPopAnimation)
        {
            ;
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
            ;
        }
    }
}

/*
 * Provides a search page over the user's saved collection items, where a keyword query fetches
 * matching items from CollectClient and shows them in a list whose rows open a type-specific
 * detail page. The shared ObservableCollection clist backs the list view, so each clear, add or
 * remove shows up in the UI at once. Messages from CollectClient about added or deleted collects
 * set FreshEnable, and the next OnAppearing then reruns the current search once. Searches start
 * from the tap handler or from OnAppearing, always with page 0, which empties the list before new
 * results arrive.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using ellavio.Logic;
using ellavio.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.Logic.Api;
using Acr.UserDialogs;
using ellavio.Logic.news;
using ellavio.Model.Chat;
using ellavio.Model.View;
using System.Timers;
using ellavio.Template;
using System.Net.Http;
using Plugin.Connectivity;
using ellavio.Pages.Chat;

namespace ellavio.Pages.My
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MyCollectionSearch : ContentPage
    {
        /// <summary>
        /// Bound once as the list view's ItemsSource, so it must be changed in place rather than
        /// replaced.
        /// </summary>
        private ObservableCollection<Collect> clist = new ObservableCollection<Collect>();
        /// <summary>
        /// Starts true so the first appearance may search; the message handler sets it again and
        /// OnAppearing clears it.
        /// </summary>
        bool FreshEnable = true;
		public MyCollectionSearch()
		{
            NavigationPage.SetHasNavigationBar(this, true);
            InitializeComponent();
            // Both add and delete notifications share one handler, since either makes the shown
            // results stale.
            MessagingCenter.Subscribe<CollectClient>(this, "DelCollectComplated", CollectChanged);
            MessagingCenter.Subscribe<CollectClient>(this, "AddCollectComplated", CollectChanged);

            listview.ItemsSource = clist;
            listview.ItemSelected += (sender, e) =>
            {
                Collect ci = e.SelectedItem as Collect;
                // Resetting the selection lets the same row be tapped again, and it raises
                // ItemSelected a second time with a null item.
                listview.SelectedItem = null;
                // Stops the second event raised by the reset from opening a page.
                if (ci == null)
                    return;
                CollectionDetails(ci);
            };

            listview.ItemTemplate = new CollentCellDataTemplateSelector();
            BindingContextChanged += Collent_BindingContextChanged;

            search.TextChanged += (sender, e) =>
            {
                try
                {
                    if (string.IsNullOrEmpty(e.NewTextValue))
                    {
                    }
                }
                catch (Exception ex)
                {

                }
            };
		}
        private void CollectChanged(CollectClient obj)
        {
            FreshEnable = true;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            this.search.Focus();
            if (FreshEnable)
            {
                // An empty box skips the fetch, but the flag is still cleared below.
                if (!string.IsNullOrEmpty(search.Text))
                {
                    InitListData(search.Text, 0);
                }
                FreshEnable = false;
            }
        }
        public async void CollectionDetails(Collect ci)
        {
            // Picks the page from the numeric type: text chat, voice, image album, or a default
            // article page for any other value.
            if (ci.type == (int)NewsClass.word)
            {
                //文字聊天记录
                ChatTxt chatPage = new ChatTxt();
                chatPage.BindingContext = ci.content;
                Navigation.PushAsync(chatPage);
            }
            else if (ci.type == (int)NewsClass.voice)
            {
                // The voice player gets a whole playlist plus a start index, so the cached voice
                // list is searched for the item's linkid.
                List<NewsListItem> ls = new NewsDataCache().GetVoiceOrTujiClass("voice");
                int position = -1;
                if (ls != null && ls.Count > 0)
                {
                    for (int i = 0; i < ls.Count; i++)
                    {
                        if (ls[i].id == ci.linkid)
                        {
                            position = i;
                            break;
                        }
                    }
                }
                // If the item is not cached (or there is no cache), a one-item entry is put at the
                // front and played from index 0; for example, a match at the third cached entry
                // gives position 2 instead.
                if (position == -1)
                {
                    if (ls == null)
                        ls = new List<NewsListItem>();
                    NewsListItem it = new NewsListItem();
                    it.id = ci.linkid;
                    it.title = ci.name;
                    it.source = ci.content;
                    ls.Insert(0, it);
                    position = 0;
                }
                News.NewsPage.VoiceDetailPage vedetail = new News.NewsPage.VoiceDetailPage();
                ViocePlayList sl = new ViocePlayList();
                sl.position = position;
                sl.list = ls;
                vedetail.BindingContext = sl;
                Navigation.PushAsync(vedetail);
            }
            else if (ci.type == (int)NewsClass.tuji)
            {
                //图集收藏
                News.NewsPage.NewsImgs imgpage = new News.NewsPage.NewsImgs();
                NewsBindContentModel model = new NewsBindContentModel();
                NewsListItem it = new NewsListItem();
                it.id = ci.linkid;
                it.title = ci.name;
                it.source = ci.content;
                model.item = it;
                imgpage.BindingContext = model;
                Navigation.PushAsync(imgpage);
            }
            else
            {
                News.NewsPage.DefaultPage dpage = new News.NewsPage.DefaultPage();
                NewsBindContentModel model = new NewsBindContentModel();
                NewsListItem it = new NewsListItem();
                it.id = ci.linkid;
                it.title = ci.name;
                it.source = ci.content;
                it.img = ci.img;
                model.item = it;
                model.tid = 0;
                dpage.BindingContext = model;
                Navigation.PushAsync(dpage);
            }
        }

        public async void DelCollection(Collect ci)
        {
            // Nothing is deleted unless the user confirms in the dialog.
            if (await DisplayAlert("", "是否删除收藏", "删除", "取消"))
            {
                System.Collections.Generic.Dictionary<string, string> param = new System.Collections.Generic.Dictionary<string, string>();
                param.Add("id", ci.id.ToString());
                DelCollect del = await new CollectClient().DelCollect(param);
                // The row is removed locally only when the server reports status 1; otherwise the
                // server's error text is shown and the list is left as it is.
                if (del.status == 1)
                {
                    clist.Remove(ci);
                    UserDialogs.Instance.Toast("删除收藏成功");
                    NewsDataCache cache = new NewsDataCache();
                    // Also drops the cached article detail stored under the item's linkid.
                    cache.DelNewsDetailCache(ci.linkid);
                }
                else
                {
                    UserDialogs.Instance.Toast(del.error);
                }
            }
        }

        /// <summary>
        /// Fetches collects that match searchText, passing page as "maxid"; page 0 means a fresh
        /// search, so the list is emptied first.
        /// </summary>
        async Task InitListData(string searchText, int page)
        {
            if (page == 0)
                clist.Clear();
            System.Collections.Generic.Dictionary<string, string> p = new System.Collections.Generic.Dictionary<string, string>();
            p.Add("search", searchText);
            p.Add("maxid", page.ToString());
            List<Collect> cl = await new CollectClient().GetAllCollect(p);
            if (cl != null && cl.Count() > 0)
            {
                for (int i = 0; i < cl.Count; i++)
                {
                    DateTime dt = System.TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1)); // 当地时区
                    // ctime arrives as seconds since the Unix epoch; multiplying by 10,000,000
                    // turns seconds into TimeSpan ticks, so "86400" gives one day and a date of
                    // 1970-01-02.
                    long lTime = Convert.ToInt32(cl[i].ctime) * 10000000L;
                    TimeSpan toNow = new TimeSpan(lTime);
                    DateTime dtnew = dt.Add(toNow);
                    // Overwrites ctime with a display date, so the raw timestamp is gone once the
                    // item is in the list.
                    cl[i].ctime = dtnew.ToString("yyyy-MM-dd");
                    clist.Add(cl[i]);
                }
            }
            else
            {
                // A null or empty result only shows a brief one-second toast; after a page 0
                // search the list stays empty.
                UserDialogs.Instance.Toast("没有相关收藏数据！", TimeSpan.FromSeconds(1));
            }
        }
        private async void Collent_BindingContextChanged(object sender, EventArgs e)
        {

        }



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
        /// Runs the search with the box's text, or warns and returns when the box is empty.
        /// </summary>
        private void onClearTapped(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(search.Text))
            {
                UserDialogs.Instance.Toast("请输入关键词");
                return;
            }
            InitListData(search.Text, 0);
        }

        /// <summary>
        /// Clears the box and the shown results together, so stale rows never stay under an empty
        /// query.
        /// </summary>
        private void contentclear(object sender, EventArgs e)
        {
            search.Text = "";
            clist.Clear();
        }
    }
}

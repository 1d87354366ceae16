/*
 * Shows a list of fast-news items that reloads from the first page on pull-to-refresh and pages
 * forward when the last loaded item scrolls into view. A binding-context change triggers the first
 * load. Every load goes through one article client call keyed by the page counter, and Lastid
 * marks the id of the newest tail item that triggers the next page. While a request runs, the
 * ItemAppearing handler is detached so scrolling cannot start a second load, then it is
 * reattached. The first successful first-load result is saved to the news cache, which is read
 * back only when the server fails and the list is empty.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using ellavio.Logic;
using ellavio.Pages;
using ellavio.Logic.Api;
using ellavio.Model.View;
using Acr.UserDialogs;
using System.Linq;
using ellavio.Logic.news;
using ellavio.Logic.Utility;
using ellavio.DS.DSHelper;
using FormsControls.Base;

namespace ellavio.Pages.News
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsFast : ContentView,IAnimationPage
    {
        public NewsFast()
        {
            InitializeComponent();
            // The list is bound once here, so every later load changes this same collection rather
            // than replacing the source.
            listView.ItemsSource = list;
            listView.ItemTemplate = new Template.NewsFastDataTemplateSelector();
            listView.Refreshing += ListView_Refreshing;
            // The first network load starts here rather than in the constructor, and
            // pull-to-refresh stays off until it finishes.
            this.BindingContextChanged += NewsFast_BindingContextChanged;

            listView.ItemSelected += (sender, e) => {
                listView.SelectedItem = null;

            };


            // Not awaited: the stored size is read synchronously and only replaces the default of
            // 14 when it is positive.
            GetFontSize();

            UmengAnalytics.PageStart("行情快讯页");
            var PageAni = new PushPageAnimation();
            PageAni.Duration = AnimationDuration.Short;
            PageAni.Subtype = AnimationSubtype.FromRight;
            PageAnimation = PageAni;
        }

        public IPageAnimation PageAnimation { get; }


        private void NewsFast_BindingContextChanged(object sender, EventArgs e)
        {
            listView.IsPullToRefreshEnabled = false;
            GetCMSContented();             //在主页获得数据
        }


        #region 全局变量
        ArticleClient articleClient = new ArticleClient();

        private ObservableCollection<object> list = new ObservableCollection<object>();     //显示在详情页面的数据集

        /// <summary>
        /// Id of the last FastMessage in the latest successful page; 0 means the next successful
        /// load clears the list first.
        /// </summary>
        private int Lastid = 0;

        /// <summary>
        /// True while a request is running; checked by ItemAppearing together with detaching the
        /// handler.
        /// </summary>
        private bool IsLoadData = false;

        private int page = 1;

        /// <summary>
        /// Limits saving to the cache to one save per instance of this view.
        /// </summary>
        private bool IsCache = false;

        private string ShareContent = "";

        /// <summary>
        /// Static, so every instance shares one value.
        /// </summary>
        public static int Fontsize = 14;

        #endregion

        /// <summary>
        /// 获得本地字体大小的设置,本地如果没有,默认设置为14
        /// </summary>
        private async Task GetFontSize()
        {
            int fontsize = new NewsDataCache().GetFontSize();
            if (fontsize > 0)
            {
                Fontsize = fontsize;
            }
        }

        /// <summary>
        /// 下拉刷新
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ListView_Refreshing(object sender, EventArgs e)
        {
            // Refreshes at most once per 2000 ms under this key; a rejected call only stops the
            // spinner.
            if (PageUtility.DelayOperate("NewsFastDelay", 2000))
            {
                // Resetting both values makes the next success clear the list and start again from
                // page 1.
                page = 1;
                Lastid = 0;
                GetCMSContented();

            }
            else
            {
                listView.IsRefreshing = false;
                return;
            }
        }



        /// <summary>
        /// 上拉加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void ListView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (IsLoadData || e.Item == null || list.Count == 0)
            {
                IsLoadData = false;
                return;
            }
            // Example: if page 1 ends with id 500, Lastid is 500, and when the item with id 500
            // appears, page goes from 1 to 2.
            if (e.Item is FastMessage && Lastid == (e.Item as FastMessage).id)
            {
                page++;
                footerLable.IsVisible = true;
                await GetCMSContented2();
                
            }
        }

        private async Task GetCMSContented()  //初始化界面完成后，网络获取数据
        {
            IsLoadData = true;
            // Detaching first and reattaching later keeps exactly one subscription, even across
            // repeated loads.
            listView.ItemAppearing -= ListView_ItemAppearing;           //Issue 监控的单项停止监听 
            FastNewsLoad load = await articleClient.GetCMSContent1(page);
            if (load.status == 1)
            {

                if (Lastid == 0)            //延迟操作时是否要Clear集合，设置Lastid为0时要清空
                {
                    list.Clear();
                }

                foreach (var dm in load.FastnewsList)
                {
                    list.Add(dm);
                }

                // Lastid moves only when the page ends in a FastMessage; otherwise the old value
                // is kept.
                if (load.FastnewsList.LastOrDefault() is FastMessage)
                {
                    Lastid = (load.FastnewsList.Last() as FastMessage).id;
                }

                if (!IsCache)
                {
                    new NewsDataCache().SaveNewsFast(list);
                    IsCache = true;
                }

                footerLable.IsVisible = false;
                IsLoadData = false;
            }
            else   //网络，服务端出错错误拿留存的数据
            {
                // When items are already shown, a failed refresh keeps them and returns early
                // without turning pull-to-refresh back on.
                if (list.Count > 0)
                {
                    IsLoadData = false;
                    listView.ItemAppearing += ListView_ItemAppearing;
                    listView.IsRefreshing = false;
                    return;
                }
                IsLoadData = false;
                // With an empty list, the cached copy is shown. A null cache returns without
                // reattaching ItemAppearing or enabling refresh.
                var cache_list = new NewsDataCache().GetNewsFast();

                if (cache_list == null)
                {
                    return;
                }
                foreach (var dm in cache_list)
                {
                    list.Add(dm);
                }
            }

            // Runs after a success or after a cache fill.
            listView.IsPullToRefreshEnabled = true;
            listView.ItemAppearing += ListView_ItemAppearing;       //Issue 监控的单项恢复监听
            listView.IsRefreshing = false;
            footerLable.IsVisible = false;
        }

        private async Task GetCMSContented2()  //初始化界面完成后，网络获取数据
        {
            IsLoadData = true;
            // Same flow as the first-load method, but it never writes to the cache.
            listView.ItemAppearing -= ListView_ItemAppearing;           //Issue 监控的单项停止监听 
            FastNewsLoad load = await articleClient.GetCMSContent1(page);
            if (load.status == 1)
            {

                if (Lastid == 0)            //延迟操作时是否要Clear集合，设置Lastid为0时要清空
                {
                    list.Clear();
                }

                foreach (var dm in load.FastnewsList)
                {
                    list.Add(dm);
                }

                if (load.FastnewsList.LastOrDefault() is FastMessage)
                {
                    Lastid = (load.FastnewsList.Last() as FastMessage).id;
                }


                footerLable.IsVisible = false;
                IsLoadData = false;
            }
            else
            {
                // Stepping the counter back makes the next tail appearance request the same page
                // again.
                page--;
            }
            listView.ItemAppearing += ListView_ItemAppearing;       //Issue 监控的单项恢复监听
            listView.IsRefreshing = false;
            footerLable.IsVisible = false;
        }

        private async Task CloseLoading()        //三秒后自动关闭等待圈
        {
            // Hides the shared loading dialog after a fixed 3 seconds, whatever state the request
            // is in.
            await Task.Delay(TimeSpan.FromSeconds(3));
            UserDialogs.Instance.HideLoading();
        }

        public void OnAnimationStarted(bool isPopAnimation)
        {
           
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
           
        }

        void ann(System.Object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            // Clearing the selection lets the same row be tapped again.
            listView.SelectedItem = null;

        }
    }
}

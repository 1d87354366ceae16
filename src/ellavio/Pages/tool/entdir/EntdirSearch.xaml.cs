/*
 * Searches a company directory by keyword and shows results in a paged list. A typed key goes
 * through a search tap to LoadDataByPage, which fetches 20-item pages and either replaces or
 * extends the shared list. Scrolling to the last row loads the next page, and pull-to-refresh
 * reloads page 1. Row taps favourite or unfavourite an entry, or dial its phone numbers. Each row
 * handler reads the row's ClassId as a 1-based position into the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using FormsControls.Base;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.DS;
using DSHelper = ellavio.DS.DSHelper;
using ellavio.Logic.Converter;
using ellavio.Logic.Tool;
using ellavio.Logic.Utility;
using ellavio.Model.Server;
using ellavio.Model.Tool;

namespace ellavio.Pages.tool.entdir
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EntdirSearch : ContentPage, IAnimationPage
    {
        #region 变量定义

        public const string pageName = "ellavio.Pages.tool.entdir.EntdirSearch";
        private EntdirClient entdirClient = new EntdirClient();
        /// <summary>
        /// Bound as the ListView source in the constructor, so adding, clearing or changing items
        /// here updates the visible rows directly.
        /// </summary>
        private ObservableCollection<Entdir> list = new ObservableCollection<Entdir>();
        /// <summary>
        /// Points to the icon of the row last tapped for favouriting; Added and Deled change its
        /// image once the server replies.
        /// </summary>
        private Image PertainImage;
        private int page = 1;
        /// <summary>
        /// Set just before a search request starts. The next ItemAppearing call resets it and
        /// returns without paging.
        /// </summary>
        private bool IsLaodData = false; // 判断是否加载了数据
        #endregion

        #region 实现基本方法
        public IPageAnimation PageAnimation { get; } = new PushPageAnimation
        {
            Duration = AnimationDuration.Normal,
            Subtype = AnimationSubtype.FromRight
        };
        #endregion

        #region 构造函数
        public EntdirSearch()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            listView.Refreshing += ListView_Refreshing;
            listView.ItemsSource = list;
            listView.ItemSelected += (sender, e) =>
            {
                var myListView = (ListView) sender;
                myListView.SelectedItem = null;
            };
          
            SearchKey.TextChanged += SearchKey_TextChanged;
            DSHelper.UmengAnalytics.PageStart("钢企名录搜索页");
            // Sets up the guard that onPhoneTapped checks before dialling.
            LockTools.Init();
        }
        #endregion

        #region 页面出现/离开

        protected override void OnAppearing()
        {
            base.OnAppearing();
            SearchKey.Focus();
        }
        #endregion

        #region 关键词输入框
        private void SearchKey_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only an empty string clears the results; a null Text leaves them as they are.
            if (SearchKey.Text != null && SearchKey.Text.Length == 0)
            {
                list.Clear();
            }
        }
        #endregion

        #region 加载数据
        // 加载数据 
        private void ListView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            Entdir item = e.Item as Entdir;
            // Lists under 10 items never page further, so one short result set does not ask for
            // more.
            if (IsLaodData || item == null || list.Count == 0 || list.Count < 10)
            {
                IsLaodData = false;
                return;
            }
            var last = list[list.Count - 1];
            if (last.id == item.id)
            {
                // Works out the next page from the row count. With 20 rows it gives ceil(1.0) + 1
                // = 2, and with 40 rows it gives 3.
                int index = Convert.ToInt32(Math.Ceiling(list.Count / 20.0) + 1);
                page = index;
                LoadDataByPage(page);
            }
        }


        // 下拉加载数据
        private void ListView_Refreshing(object sender, EventArgs e)
        {
            string key = SearchKey.Text;
            // A refresh with no key or no results stops the spinner at once and sends no request.
            if (key != null && key.Length > 0 && list != null && list.Count > 0)
            {
                LoadDataByPage(1);
            }
            else
            {
                listView.IsRefreshing = false;
            }
        }
        #endregion

        #region 搜索按钮
        private void onSearchTapped(object sender, EventArgs args)
        {
            LoadDataByPage(1);
        }

        #endregion

        #region 收藏数据
        private async void Added(int index)
        {
            // ClassId positions start at 1, so index - 1 is the list slot.
            ServerState result = await entdirClient.AddCard(list[index - 1].id);
            if (result.status == 1)
            {
                list[index - 1].pertain = 1;
                if (PertainImage != null)
                {
                    PertainImage.Source = "pertain.png";
                }
                UserDialogs.Instance.Toast("收藏成功!");
            }
            else
            {
                UserDialogs.Instance.Toast(result.error);
            }
        }

        private async void Deled(int index)
        {
            ServerState result = await entdirClient.DelCard(list[index - 1].id);
            if (result.status == 1)
            {
                list[index - 1].pertain = 0;
                if (PertainImage != null)
                {
                    PertainImage.Source = "pertain_gray.png";
                }
                UserDialogs.Instance.Toast("删除收藏成功!");
            }
            else
            {
                UserDialogs.Instance.Toast(result.error);
            }
        }
        #endregion

        #region 收藏按钮
        private void onPertainTapped(object sender, EventArgs args)
        {
            try
            {
                StackLayout layout = sender as StackLayout;
                // The tap target is a StackLayout whose first child is taken as the favourite
                // icon. An exception in this lookup or in parsing ClassId is swallowed by the
                // empty catch.
                PertainImage = (Image) layout.Children.First();
                int index = Convert.ToInt32(layout.ClassId);
                if (list[index - 1].pertain == 0)
                {
                    Added(index);
                }
                else
                {
                    Deled(index);
                }
                // This flag is set as soon as the request starts, before Added or Deled get a
                // server reply, whatever the reply turns out to be.
                EntdirMain.IsNeedRefresh = true;
            }
            catch
            {
            }
        }
        #endregion

        #region 长按收藏
        private void OnLongPressingPertain(object sender, MR.Gestures.LongPressEventArgs e)
        {
            try
            {
                StackLayout layout = sender as StackLayout;
                int index = Convert.ToInt32(layout.ClassId);
                // For a long press, the icon is found by going into the row's first child, then
                // its last child, then that child's first child.
                StackLayout layoutie = (StackLayout) ((StackLayout) layout.Children.First()).Children.Last();
                PertainImage = (Image) layoutie.Children.First();
                if (list[index - 1].pertain == 0)
                {
                    Added(index);
                }
                else
                {
                    Deled(index);
                }
                EntdirMain.IsNeedRefresh = true;
            }
            catch
            {
            }
        }
        #endregion

        #region 打电话
        private void onPhoneTapped(object sender, EventArgs args)
        {
            StackLayout layout = sender as StackLayout;
            int index = Convert.ToInt32(layout.ClassId);
            // The mobile field can hold several numbers separated by '/'. One number is dialled
            // directly, and more than one opens a popup that gets the string array as its
            // BindingContext.
            string[] mult = list[index - 1].mobile.Split('/');
            if (mult.Length == 1)
            {
                // Dialling goes ahead only while the lock is open. It closes before opening the
                // dialler and is released on a background task after 3 seconds, so repeated taps
                // cannot start several calls.
                if (LockTools.IsLock)
                {
                    LockTools.IsLock = false;
                    Device.OpenUri(new Uri($"tel:{mult[0]}"));
                    Task.Run(() => { LockTools.UnLock(TimeSpan.FromSeconds(3)); });
                }
            }
            else if (mult.Length > 1)
            {
                CallPopupPage popupPage = new CallPopupPage();
                popupPage.BindingContext = mult;
                Navigation.PushPopupAsync(popupPage);
            }
        }
        #endregion

        #region 加载数据
        private async void LoadDataByPage(int page)
        {
            this.page = page;
            Dictionary<string, string> param = new Dictionary<string, string>();
            string key = SearchKey.Text;
            if (key != null && key.Length > 0)
            {
                param.Add("search", key);
                param.Add("page", $"{page}");
                // Marks a load as in progress, so the ItemAppearing events that follow do not
                // start a second page request.
                IsLaodData = true;
                EntdirLoad result = await entdirClient.SearchCardList(param);
                if (result.status == 1)
                {
                    if (result.data != null && result.data.Count > 0)
                    {
                        // Adding items raises ItemAppearing. Detaching the handler during the
                        // append keeps the new rows from triggering more page loads, and the
                        // handler is attached again afterwards.
                        listView.ItemAppearing -= ListView_ItemAppearing; // 这样子才能做下拉刷新
                        // Page 1 replaces the results, and later pages are appended.
                        if (page == 1)
                        {
                            list.Clear();
                        }
                        int order = 1;
                        foreach (Entdir dir in result.data)
                        {
                            // Gives each row its 1-based position across pages. For example, the
                            // first item of page 2 gets (2 - 1) * 20 + 1 = 21, which the row
                            // handlers later turn back into a list slot.
                            dir.index = (page - 1) * 20 + order;
                            list.Add(dir);
                            order++;
                        }
                        listView.ItemAppearing += ListView_ItemAppearing;
                        listView.IsPullToRefreshEnabled = true;
                    }
                    else if (page > 1 && list.Count > 0)
                    {
                        UserDialogs.Instance.Toast("没有更多数据");
                    }
                    else
                    {
                        list.Clear();
                        listView.IsPullToRefreshEnabled = false;
                        UserDialogs.Instance.Toast("没有找到数据");
                    }
                }
                // This runs for any returned status, so a failed search still ends the refresh
                // spinner, but it shows no message.
                listView.IsRefreshing = false;
            }
            else
            {
                UserDialogs.Instance.Toast("请输入关键词");
            }
        }
        #endregion

        #region 返回按钮
        private void onBackTapped(object sender, EventArgs args)
        {
            // The page is popped and the analytics page-end recorded only when DelayOperate
            // returns true for this page's back key with 1000.
            if (PageUtility.DelayOperate(pageName + "back", 1000))
            {
                DSHelper.UmengAnalytics.PageEnd("钢企名录搜索页");
                Navigation.PopAsync();
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // The hardware back button records the same analytics page-end before the default back
            // behaviour.
            DSHelper.UmengAnalytics.PageEnd("钢企名录搜索页");
            return base.OnBackButtonPressed();
        }
        #endregion

        #region 实现IAnimationPage接口
        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }
        #endregion

        /// <summary>
        /// Clears the selection so the row does not stay highlighted, the same as the handler
        /// attached in the constructor.
        /// </summary>
        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }
    }
}

/*
 * Shows the user's saved company-directory entries in a list view, loaded from the server twenty
 * at a time, with pull-to-refresh, a further page when the last row appears, deletion and phone
 * dialing. LoadDataByPage fetches one page through the client, numbers each item by its overall
 * position and appends it to the observable list bound to the view. ListView_ItemAppearing
 * requests the next page once the final loaded item shows. Deleting and dialing read a 1-based
 * position from the tapped layout's ClassId, so the items' index values must stay contiguous from
 * 1.
 */
using FormsControls.Base;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ellavio.Pages.tool.entdir
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EntdirCollection : ContentPage, IAnimationPage
    {
        public IPageAnimation PageAnimation { get; } = new PushPageAnimation
        {
            Duration = AnimationDuration.Short,
            Subtype = AnimationSubtype.FromBottom
        };

        //跳转到次页
        public const string pageName = "ellavio.Pages.tool.entdir.EntdirCollection";

        ellavio.Logic.Tool.EntdirClient entdirClient;
        ObservableCollection<ellavio.Model.Tool.Entdir> list;

        /// <summary>
        /// The page most recently passed to LoadDataByPage.
        /// </summary>
        int page;
        /// <summary>
        /// Set when a load starts; while it is true, the next item-appearing event is ignored and
        /// clears it again.
        /// </summary>
        bool IsLaodData;

        public EntdirCollection()
        {
            entdirClient = new Logic.Tool.EntdirClient();
            this.list = new ObservableCollection<Model.Tool.Entdir>();
            page = 1;
            InitializeComponent();
            //隐藏导航栏
            NavigationPage.SetHasNavigationBar(this, false);

            //激活下拉刷新
            listView.IsPullToRefreshEnabled = true;
            listView.Refreshing += ListView_Refreshing;
            // The view is bound to the same collection that loading and deletion change, so edits
            // to the list show up directly.
            listView.ItemsSource = this.list;
            //N:加载底部数据
            LoadDataByPage(1);

            listView.ItemSelected += (sender, e) =>
            {
                //Android多次点击时，日志报错
                //SelectedItem的text是odp中未声明的属性，所以会报错
                //所以，把SelectedItem给指向空
                listView.SelectedItem = null;
            };

            //页面统计
            ellavio.DS.DSHelper.UmengAnalytics.PageStart("钢企名录收藏页");
            // Prepares the lock flag that onPhoneTapped checks before dialing.
            ellavio.Logic.Tool.LockTools.Init();
        }

        /// <summary>
        /// 翻页数据加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            ellavio.Model.Tool.Entdir temp = (ellavio.Model.Tool.Entdir)e.Item;
            if (IsLaodData || temp == null || list.Count == 0)
            {
                IsLaodData = false;
                return;
            }
            // Loads more only when the appearing item has the same id as the last loaded item.
            if (list[list.Count - 1].id == temp.id)
            {
                // The next page is the number of full or partial 20-item pages already held plus
                // one; for example, 40 items give ceiling(2.0) + 1 = 3.
                int currpage = (int)(Math.Ceiling(list.Count / 20.0) + 1);
                page = currpage;
                LoadDataByPage(page);
            }
        }

        //下拉刷新
        private void ListView_Refreshing(object sender, EventArgs e)
        {
            LoadDataByPage(1);
        }

        //点击删除收藏
        private void ondelTapped(Object sender, EventArgs args)
        {
            // ClassId holds the row's 1-based position, so the list is indexed with index - 1.
            int index = Convert.ToInt32((sender as StackLayout).ClassId);
            DelArter(index);
        }

        //删除收藏
        private async void DelArter(int index)
        {
            var a = await DisplayAlert("", "是否删除收藏", "删除", "取消");
            if (a)
            {
                //U:联网删除
                var del_result = await entdirClient.DelCard(list[index - 1].id);
                // Only a status of 1 removes the item locally; any other status shows the server's
                // error text as a toast.
                if (del_result.status == 1)
                {
                    //U:本地删除
                    list.RemoveAt(index - 1);
                    // Renumbers the remaining items to keep positions 1..n contiguous; deleting
                    // item 2 of 4 makes the old items 3 and 4 into 2 and 3. The list is cleared
                    // and refilled so the rows are rebuilt with the new numbers.
                    List<Model.Tool.Entdir> templist = list.ToList();
                    //清空
                    list.Clear();
                    //重排下
                    for (int i = 0; i < templist.Count; i++)
                    {
                        templist[i].index = i + 1;
                        list.Add(templist[i]);
                    }
                }
                else
                {
                    //提示错误
                    Acr.UserDialogs.UserDialogs.Instance.Toast(del_result.error);
                }
                //U:刷新标识
                ellavio.Pages.tool.entdir.EntdirMain.IsNeedRefresh = true;
            }
        }

        private void onPhoneTapped(Object sender, EventArgs args)
        {
            int index = Convert.ToInt32((sender as StackLayout).ClassId);
            // The mobile field can hold several numbers separated by '/'.
            string[] telphones = list[index - 1].mobile.Split('/');
            if (telphones.Length == 1)
            {
                // IsLock is cleared before dialing, and a three-second span is passed to UnLock on
                // a background task, so taps in between do not dial.
                if (Logic.Tool.LockTools.IsLock)
                {
                    Logic.Tool.LockTools.IsLock = false;
                    Device.OpenUri(new Uri(string.Format("tel:{0}", telphones[0])));
                    Task.Run(() =>
                    {
                        //防止连续点击造成的bug
                        Logic.Tool.LockTools.UnLock(TimeSpan.FromSeconds(3));
                    });
                }
            }
            else if (telphones.Length > 1)
            {
                //选择拨打电话
                Rg.Plugins.Popup.Pages.PopupPage k = new CallPopupPage();
                // With more than one number, the whole array becomes the popup's binding context
                // so the user can choose which to call.
                k.BindingContext = telphones;
                Navigation.PushPopupAsync(k);
            }
        }

        /// <summary>
        /// 返回
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onBackTapped(Object sender, EventArgs args)
        {
            // The back action runs only when DelayOperate, keyed by this type's name plus "back"
            // with 1000 ms, returns true.
            if (Logic.Utility.PageUtility.DelayOperate(typeof(ellavio.Pages.tool.entdir.EntdirCollection).FullName + "back", 1000L))
            {
                //页面统计
                ellavio.DS.DSHelper.UmengAnalytics.PageEnd("钢企名录收藏页");
                Navigation.PopAsync();
            }
        }

        //返回上页
        protected override bool OnBackButtonPressed()
        {
            //页面统计
            ellavio.DS.DSHelper.UmengAnalytics.PageEnd("钢企名录收藏页");
            return base.OnBackButtonPressed();
        }


        //加载数据
        private async void LoadDataByPage(int page)
        {
            Dictionary<string, string> parame = new Dictionary<string, string>();
            parame.Add("page", page + "");
            this.page = page;
            IsLaodData = true;
            ellavio.Model.Tool.EntdirLoad view_reuslt = await entdirClient.GetCollCardList(parame);
            if (view_reuslt.status == 1 && view_reuslt.data != null && view_reuslt.data.Count >= 0)
            {
                // The handler is detached while items are added, so rows appearing during the
                // update do not request further pages.
                this.listView.ItemAppearing -= ListView_ItemAppearing;
                //去除原数据的影响
                if (page == 1)
                {
                    // Page 1 replaces the list, which is how pull-to-refresh discards old rows.
                    this.list.Clear();
                }
                int n = 1;
                foreach (var item in view_reuslt.data)
                {
                    // Gives the overall position; for example, the third item of page 3 gets (3 -
                    // 1) * 20 + 3 = 43.
                    item.index = (page - 1) * 20 + n;
                    this.list.Add(item);
                    n++;
                }
                this.listView.ItemAppearing += ListView_ItemAppearing;
            }
            // Runs even when the request fails, so the pull-to-refresh spinner always stops.
            this.listView.IsRefreshing = false;
        }

        /// <summary>
        /// 开始动画(进入动画、弹出动画开始时触发)
        /// </summary>
        public void OnAnimationStarted(bool isPopAnimation) { }

        /// <summary>
        /// 结束动画(进入动画、弹出动画都结束后触发)
        /// </summary>
        public void OnAnimationFinished(bool isPopAnimation) { }

        #region
        /// <summary>
        /// Clears the selection in the same way as the ItemSelected handler in the constructor.
        /// </summary>
        private void aec(object sender, SelectedItemChangedEventArgs e)
        {
            // SelectedItem的text是odp中未声明的属性，所以会报错
            // 让其指向空，否则，会进行多次点击都有问题
            listView.SelectedItem = null; ;
        }
        #endregion
    }
}

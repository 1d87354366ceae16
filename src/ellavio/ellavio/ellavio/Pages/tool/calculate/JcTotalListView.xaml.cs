/*
 * Shows the saved calculation entries from a tool data cache, with their total count and total
 * weight, in a list the user can delete from or pass to an image page. The constructor loads the
 * cache once through GetDataCache and numbers each entry from 1, so an entry's number is its index
 * in the cached datas list plus one. Deleting an entry subtracts its num and weight from the
 * totals, saves the cache, sets a flag on JcMain and rebuilds the shown list with fresh numbers.
 * calculateDataCache is shared by every handler and stays null when the cache returns nothing.
 */
using System;
using System.Collections.ObjectModel;
using ellavio.Model.Tool;
using ellavio.Model.Server;
using ellavio.Logic.Tool;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using System.Threading.Tasks;
using FormsControls.Base;
using ellavio.Logic.Utility;
using ellavio.Logic;

namespace ellavio.Pages.tool.calculate
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JcTotalListView : ContentPage, IAnimationPage
    {
        public const string pageName = "ellavio.Pages.tool.calculate.JcTotalListView";

        OfferClient offerClient;
        ToolDataCache ToolCache;
        ellavio.Model.Tool.CalculateDataCache calculateDataCache;

        ObservableCollection<CalculateData> list;
        public JcTotalListView()
        {
            offerClient = new OfferClient();
            ToolCache = new ToolDataCache();
            list = new ObservableCollection<CalculateData>();
            // PageAnimation is get-only, so the constructor is the only place it can be assigned.
            PageAnimation = new PushPageAnimation() { Duration = AnimationDuration.Medium, Subtype = AnimationSubtype.FromBottom };
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            // Must run after InitializeComponent, because it writes to the currentCount and
            // currentTotalweight labels.
            GetDataCache();

            listView.ItemsSource = list;
            listView.ItemSelected += (sender, e) => {
                ((ListView)sender).SelectedItem = null;//禁应用中的ListView有触发选中事件发生
            };

            DS.DSHelper.UmengAnalytics.PageStart("建材计算器查看累计页");
        }

        void GetDataCache()
        {
            calculateDataCache = ToolCache.Get();


            if (calculateDataCache != null)
            {
                currentCount.Text = "" + calculateDataCache.totalnum;
                currentTotalweight.Text = "" + calculateDataCache.totalweight;

                //暂存数据
                if (calculateDataCache.datas != null && calculateDataCache.datas.Count > 0)
                {
                    // Numbering starts at 1, so three entries get no 1, 2 and 3. DelConform relies
                    // on this to map a tapped number back to index no - 1.
                    var i = 1;
                    foreach (var item in calculateDataCache.datas)
                    {
                        item.no = i++;
                        list.Add(item);
                    }
                }
            }
        }

        //返回键
        void onBackTapped(object sender, EventArgs args)
        {
            // The pop and the page-end event happen only when PageUtility.DelayOperate returns
            // true for this page-specific key.
            if (PageUtility.DelayOperate(pageName + "back", 1000))
            {
                DS.DSHelper.UmengAnalytics.PageEnd("建材计算器查看累计页");
                Navigation.PopAsync(true);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // The hardware back button records the same page-end event as onBackTapped before
            // leaving.
            DS.DSHelper.UmengAnalytics.PageEnd("建材计算器查看累计页");
            return base.OnBackButtonPressed();
        }

        //查看图片
        void onViewImageTapped(object sender, EventArgs args)
        {
            // Stops before the server call when there are no entries to show.
            if (list.Count == 0)
            {
                UserDialogs.Instance.Toast("当前理重数据为空");
                return;
            }
            LoadCumulativeImged();
        }

        async Task LoadCumulativeImged()
        {
            // The quotation state comes from the server first, then goes to the image page
            // together with the list and the current totals.
            var state = await offerClient.GetQuotationState();
            CumulativeImgedPage cumulativImgedPage = new CumulativeImgedPage(list, calculateDataCache.totalnum, calculateDataCache.totalweight, state);
            await Navigation.PushAsync(cumulativImgedPage, true);
        }

        void onDelItemTapped(object sender, EventArgs args)
        {
            // The flag is set before the confirmation, so it stays set even if the user cancels.
            JcMain.DataCacheIsChange = true;    //已修改数据缓存
            //删除
            var stack = sender as StackLayout;
            // The tapped row's ClassId holds the entry's 1-based number.
            var delid = Convert.ToInt32(stack.ClassId);
            DelConform(delid);
        }

        //是否确认删除
        async void DelConform(int delid)
        {
            var confirm = await DisplayAlert("", "是否删除该数据", "删除", "取消");
            if (confirm)
            {
                // Converts the 1-based number to an index, so deleting no 2 reads and removes
                // datas[1].
                var data = calculateDataCache.datas[delid - 1];
                //计算
                calculateDataCache.totalnum -= data.num;
                // Rounding to 4 places trims floating-point noise. For example, 0.3 - 0.1 gives
                // 0.19999999999999998, which becomes 0.2.
                calculateDataCache.totalweight = Math.Round(calculateDataCache.totalweight - data.weight, 4);

                // Clamps both totals at zero so the shown totals never go negative.
                if (calculateDataCache.totalnum < 0) { calculateDataCache.totalnum = 0; }
                if (calculateDataCache.totalweight < 0) { calculateDataCache.totalweight = 0; }

                currentCount.Text = "" + calculateDataCache.totalnum;
                currentTotalweight.Text = "" + calculateDataCache.totalweight;

                //显示
                calculateDataCache.datas.RemoveAt(delid - 1);

                //保存
                ToolCache.Save(calculateDataCache);

                if (calculateDataCache.datas != null && calculateDataCache.datas.Count >= 0)
                {
                    var i = 1;
                    // Rebuilding renumbers the entries so each no stays equal to its index plus
                    // one. After deleting no 2 of 3, the old no 3 becomes 2.
                    list.Clear(); //清空数据
                    foreach (var item in calculateDataCache.datas) //重新增加
                    {
                        item.no = i++;
                        list.Add(item);
                    }
                }

                //如果数据为0 ,重置为0
                if (list.Count == 0)
                {
                    // Sets both labels to zero explicitly once nothing is left.
                    currentCount.Text = "0";
                    currentTotalweight.Text = "0";
                }
            }
        }

        /// <summary>
        /// Required by IAnimationPage. Neither animation callback does anything here.
        /// </summary>
        public void OnAnimationStarted(bool isPopAnimation)
        {

        }

        public void OnAnimationFinished(bool isPopAnimation)
        {

        }

        public IPageAnimation PageAnimation { get; }
    }
}

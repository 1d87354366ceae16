/*
 * Shows a list of saved plate, profile and tube calculator results, with a total count and a total
 * weight, and lets the user delete rows or request an image of the whole list. GetDataCache reads
 * the stored JArray from ToolDataCache, rebuilds the shared ObservableCollection and the two
 * running totals, and refreshes the total labels. A deletion removes the row from both the JArray
 * and the list, saves the JArray, and then reloads everything. The image request turns the current
 * rows and totals into JSON and sends it through OfferClient.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using Xamarin.Forms;

using AsNum.XFControls;
using FormsControls.Base;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using ellavio.Model.Tool;
using ellavio.Logic.Tool;
using ellavio.Logic.Utility;
using ellavio.Logic.Converter;

using FFImageLoading.Forms;

using Acr.UserDialogs;
using Rg.Plugins.Popup.Extensions;

namespace ellavio.Pages.tool.calculate
{
    public partial class OtherTotalListView : ContentPage,IAnimationPage
    {
        public const string pageName = "ellavio.Pages.tool.calculate.OtherTotalListView";

        /// <summary>
        /// The JArray and the list hold the same rows in the same order, so an index into one is
        /// valid for the other.
        /// </summary>
        ToolDataCache ToolCache = new ToolDataCache();
        JArray JDataCache = new JArray();
        ObservableCollection<OtherDataCache> list = new ObservableCollection<OtherDataCache>();
        OfferClient offerClient = new OfferClient();
        int AddTotalNum = 0;
        double AddTotalWeight = 0;

        public IPageAnimation PageAnimation
        {
            get;
        }
        public OtherTotalListView()
        {
            // The page slides in from the bottom.
            this.PageAnimation = new PushPageAnimation()
            {
                Duration = AnimationDuration.Medium,
                Subtype = AnimationSubtype.FromBottom,
            };
            InitializeComponent ();
            //隐藏nav bar
            NavigationPage.SetHasNavigationBar(this, false);

            // This runs before ItemsSource is set. The same list instance is cleared and refilled
            // on each reload, so the binding stays valid.
            GetDataCache();

            listView.ItemsSource = list;

            listView.ItemSelected += (object sender, SelectedItemChangedEventArgs e) =>
            {
                // Clearing the selection leaves no row highlighted and lets the same row be tapped
                // again.
                listView.SelectedItem = null;
            };

            ellavio.DS.DSHelper.UmengAnalytics.PageStart("板材型材管材计算器查看累计页");
        }

        //返回点击
        void onBackTapped(object sender, EventArgs args)
        {
            ellavio.DS.DSHelper.UmengAnalytics.PageEnd("板材型材管材计算器查看累计页");
            Navigation.PopAsync();
        }
        protected override bool OnBackButtonPressed()
        {
            ellavio.DS.DSHelper.UmengAnalytics.PageEnd("板材型材管材计算器查看累计页");
            return base.OnBackButtonPressed();
        }
        //查看累计图片点击
        void onViewImageTapped(object sender, EventArgs args)
        {
            string json = "";
            string jsondatas = "";
            if (list.Count <= 0)
            {
                UserDialogs.Instance.Toast("当前理重数据为空!");
                return;
            }
            // A comma goes after every item except the last, so two rows give "[{...},{...}]".
            for (var i = 0; i < list.Count;i++)
            {
                jsondatas += "{\"no\":" + list[i].no + ",\"trade\":\"" + list[i].trade + "\",\"standard\":\"" + list[i].standardvalueFormat() + "\",\"num\":" + list[i].num + ",\"weight\":" +  list[i].weight + "}";
                if (i != list.Count-1)
                {
                    jsondatas += ",";
                }
            }
            jsondatas = "[" + jsondatas + "]";

            // Totals come from the fields that GetDataCache filled, not from a new sum over the
            // list.
            json = "{\"lasttime\":" + TimeUtility.GetTimeStamp() + ",\"totalnum\":" + AddTotalNum + ",\"totalweight\":" + AddTotalWeight + ",\"datas\":" + jsondatas+"}";

            // The call is not awaited, so the tap handler returns before the request finishes.
            LoadCumulativeImged(json);
        }
        async Task LoadCumulativeImged(String json)
        {
            var state = await offerClient.LoadCumulativeImg(json);

            // A status of 1 means success, and state.data is passed to a popup page. Any other
            // status shows a toast and waits one second.
            if (state.status == 1)
            {
                var p = new ImgsViewPage(state.data);
                await Navigation.PushPopupAsync(p);
            }
            else
            { //提交失败
                UserDialogs.Instance.Toast("生成图片失败!");
                await Task.Delay(1000);
            }
        }

        void onDelItemTapped(object sender, EventArgs args)
        {
            // The calculator page's change flag is set as soon as delete is tapped, before the
            // user confirms.
            BCCalculatePage.DataCacheIsChange = true;
            var data = sender as StackLayout;
            var id = Convert.ToInt32(data.ClassId);
            DelConform(id);
        }

        async void DelConform(int delid)
        {
            var r = await DisplayAlert("", "是否删除该数据", "删除", "取消");
            if (r)
            {
                // Row numbers start at 1, so row 3 maps to index 2. The JArray is changed before
                // it is saved.
                JDataCache.RemoveAt(delid - 1);
                list.RemoveAt(delid - 1);

                ToolCache.SaveOther(JDataCache);

                // The reload renumbers the remaining rows and recomputes both totals.
                GetDataCache();
            }
        }

        //获取本地数据
        void GetDataCache()
        {
            JDataCache = ToolCache.GetOther();

            list.Clear();

            // The totals are reset here so that a reload does not add to the old sums.
            AddTotalNum = 0;
            AddTotalWeight = 0;

            // With no stored data the list stays empty. The labels keep their previous text.
            if (JDataCache == null)
            {
                return;
            }

            int index = 1;
            foreach (JObject item in JDataCache)
            {
                OtherDataCache d = new OtherDataCache();
                d.no = index;

                String standard = "";
                // Keys are handled in the stored order. Every key other than trade, num and weight
                // counts as part of the spec.
                foreach (var obj0 in item)
                {
                    if (obj0.Key == "trade")
                    {
                        d.trade = obj0.Value.ToString();
                    }
                    else if (obj0.Key == "num")
                    {
                        try
                        {
                            int num = Convert.ToInt32(obj0.Value.ToString());
                            d.num = num;
                            AddTotalNum += num;
                        }
                        catch
                        {
                            // If parsing fails, the loop moves on to the next key and this row's
                            // num keeps its default.
                            continue;
                        }
                    }
                    else if (obj0.Key == "weight")
                    {
                        try
                        {
                            double weight = Convert.ToDouble(obj0.Value.ToString());
                            d.weight = weight;
                            // The total is rounded to 4 decimals after each addition, so 1.23456
                            // plus 2 gives 3.2346.
                            AddTotalWeight = Math.Round(AddTotalWeight + weight, 4);
                        }
                        catch
                        {
                            continue;
                        }
                    }
                    else
                    {
                        // Each spec entry is shown as "key:value" followed by five tabs. The raw
                        // values are also kept in order for standardvalueFormat.
                        standard = standard + obj0.Key + ":"+obj0.Value+"\t\t\t\t\t";
                        d.standardvalue.Add(obj0.Value.ToString());
                    }   
                }
                d.standard = standard;

                list.Add(d);

                index++;
            }

            currentCount.Text = AddTotalNum.ToString();
            String totalweight = AddTotalWeight.ToString();
            // Very small totals such as 1E-05 print in scientific notation. The mantissa comes
            // before "E-", so the index is above 0 and the converter produces decimal text.
            if (totalweight.IndexOf("E-")> 0)
            {
                currentTotalweight.Text = CalculateDecimalConverter.DoubleTodecimal(totalweight);
            }
            else
            {
                currentTotalweight.Text = AddTotalWeight.ToString();
            }

            // An empty list forces both labels to show "0".
            if (list.Count == 0)
            {
                currentCount.Text = "0";
                currentTotalweight.Text = "0";
            }
        }

        /// <summary>
        /// This method and OnAnimationFinished are empty. They exist only to satisfy
        /// IAnimationPage.
        /// </summary>
        public void OnAnimationStarted(bool isPopAnimation)
        {
              
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
                
        }
    }
}

/*
 * Runs a steel building-material calculator page that converts between a piece count and a total
 * weight using a per-piece unit weight. The user picks a steel mill, then a product, then a
 * specification on MulSelectPage, which reports each choice back over MessagingCenter. Picking an
 * earlier item clears the later ones, so the choices must be made in that order. Once a
 * specification is chosen, the unit weight is fetched through ToolClient and the selection is
 * saved through ToolDataCache, so the next construction restores it. The add action merges each
 * count and weight into a persisted list of up to 40 rows. Other pages can set the static
 * DataCacheIsChange flag so that the running totals are reloaded when this page reappears.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using ellavio.Logic.Tool;
using ellavio.Model.Tool;
using ellavio.Pages.tool.mulselect;
using ellavio.Logic.Utility;
using Acr.UserDialogs;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json.Linq;
using ellavio.DS.DSHelper;
using FormsControls.Base;


namespace ellavio.Pages.tool.calculate 
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JcMain : ContentPage, IAnimationPage
    {
        /// <summary>
        /// Used as the prefix of the debounce key in onBackTapped.
        /// </summary>
        public const string pageName = "ellavio.Pages.tool.calculate.JcMain";
        private ToolClient toolClient;
        /// <summary>
        /// The selection chain: SelectSteel clears trade and standard, and SelectTrade clears
        /// standard, so a later field never belongs to an earlier, different choice.
        /// </summary>
        private Steel steel;
        private Trade trade;
        private Standard standard;
        /// <summary>
        /// Holds the unit weight, either fetched in lizhongValsLoaded or rebuilt in GetLastData;
        /// both conversion handlers do nothing until it is non-null.
        /// </summary>
        private LizhongVals lizhongVals;

        //理重缓存
        private ToolDataCache ToolCache ;
        /// <summary>
        /// Running list of added rows and their totals; null until GetDataCache finds stored data
        /// or the first add creates it.
        /// </summary>
        private CalculateDataCache calculateDataCache;
        /// <summary>
        /// Static so another page can flag a change to the stored list; OnAppearing reloads it and
        /// resets the flag.
        /// </summary>
        public static bool DataCacheIsChange = false;

        /// <summary>
        /// Milliseconds: either the server uptime times 1000 or the local timestamp; saved as
        /// lastUpdate and shown as the last-update time.
        /// </summary>
        private long SaveLongtime;
        public IPageAnimation PageAnimation
        {
            get;
        }
        /// <summary>
        /// InitializeComponent must run before any handler is attached or control is touched;
        /// GetLastData and GetDataCache then fill the controls from storage.
        /// </summary>
        public JcMain()
        {
            toolClient = new ToolClient();
            ToolCache = new ToolDataCache();

            // PageAnimation is a get-only auto property, so it can only be assigned here in the
            // constructor.
            PageAnimation = new FormsControls.Base.PushPageAnimation
            {
                Duration = FormsControls.Base.AnimationDuration.Short,
                Subtype = FormsControls.Base.AnimationSubtype.FromRight
            };
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            //选择钢厂以后的回掉方法
            MessagingCenter.Subscribe<MulSelectPage, Steel>(this, "SendSelectSteel", SelectSteel);
            //选择品名以后的回调方法
            MessagingCenter.Subscribe<MulSelectPage, Trade>(this, "SendSelectTrade", SelectTrade);
            //选择规格以后的回调方法
            MessagingCenter.Subscribe<MulSelectPage, Standard>(this, "SendSelectStandard", SelectStandard);
            // Each entry gets text, focus and unfocus handlers; the text handlers for count and
            // weight detach each other while writing, so they do not loop.
            InputCount.TextChanged += InputCountTextChanged;
            InputCount.Focused += InputCount_Focused;
            InputCount.Unfocused += InputCount_Unfocused;
            TotalWeight.TextChanged += TotalWeight_TextChanged;
            TotalWeight.Focused += TotalWeight_Focused;
            TotalWeight.Unfocused += TotalWeight_Unfocused;
            lizhongVal.TextChanged += LizhongVal_TextChanged;
            lizhongVal.Focused += LizhongVal_Focused;
            lizhongVal.Unfocused += LizhongVal_Unfocused;
            GetLastData();
            GetDataCache();
            UmengAnalytics.PageStart("建材计算器主页");
        }

        /// <summary>
        /// 选择钢厂以后的回掉方法
        /// </summary>
        /// <param name="steel">Steel.</param>
        private void SelectSteel(MulSelectPage sender, Steel steel)
        {
            // A new mill makes the old product and specification meaningless, so both are cleared
            // along with their labels.
            this.steel = steel;
            steelname.Text = steel.name;
            trade = null;
            standard = null;
            tradename.Text = "";
            standardcontent.Text = "";
        }

        /// <summary>
        /// 选择品名的回调方法
        /// </summary>
        /// <param name="trade">Trade.</param>
        private void SelectTrade(MulSelectPage sender, Trade trade)
        {
            this.trade = trade;
            tradename.Text = trade.name;
            // The weight unit label always follows the chosen product.
            WeightUnit.Text = trade.weightunit;
            standard = null;
            standardcontent.Text = "";
        }

        /// <summary>
        /// 选择规格以后的回调方法
        /// </summary>
        /// <param name="standard">Standard.</param>
        private void SelectStandard(MulSelectPage sender, Standard standard)
        {
            this.standard = standard;
            standardcontent.Text = standard.content;
            // Started without await, so the two entries below are cleared at once and the unit
            // weight appears when the request finishes.
            lizhongValsLoaded();
            InputCount.Text = "";
            TotalWeight.Text = "";
        }

        private async Task lizhongValsLoaded()
        {
            // Ids are turned into strings by concatenating with an empty string.
            BaseListResult<LizhongVals> result =  await toolClient.GetLizhongVals(steel.id+"", trade.id+"", standard.id+"");
            // Takes the first record, or null when data is null or empty.
            lizhongVals = result.data?.FirstOrDefault();
            lizhongVal.Text = lizhongVals != null ? lizhongVals.lizhong+"" : "";
            # pragma warning disable 0219
            double lzval = lizhongVals != null ? lizhongVals.lizhong : 0;
            if (lizhongVals != null)
            {
                long uptime = lizhongVals.uptime;
                // uptime is treated as seconds and scaled to milliseconds for the formatter, e.g.
                // 60 becomes 60000.
                UpdateTime.Text = "最后更新 "+ TimeUtility.FormatUnixTime(lizhongVals.uptime*1000);
                SaveLongtime = lizhongVals.uptime*1000;
            }
            else
            {
                // With no record, the current timestamp is used and formatted the same way as the
                // scaled value above.
                SaveLongtime = TimeUtility.GetTimeStamp();
                UpdateTime.Text = "最后更新 " + TimeUtility.FormatUnixTime(SaveLongtime);
            }
            // Persists the full selection and unit weight, so GetLastData can restore them on the
            // next construction.
            SaveLastData();
        }
        private void onBackTapped(object sender, EventArgs args)
        {
            // Returns without doing anything when PageUtility.DelayOperate returns false for this
            // page's back key.
            if (!PageUtility.DelayOperate(pageName + "back", 1000))
            {
                return;
            }
            {
                // Drops the three selection subscriptions before leaving; OnBackButtonPressed
                // repeats the same cleanup for the hardware back path.
                MessagingCenter.Unsubscribe<MulSelectPage, Steel>(this, "SendSelectSteel");
                MessagingCenter.Unsubscribe<MulSelectPage, Trade>(this, "SendSelectTrade");
                MessagingCenter.Unsubscribe<MulSelectPage, Standard>(this, "SendSelectStandard");

                UmengAnalytics.PageEnd("建材计算器主页");
                Navigation.PopAsync(true);
            }
        }

        /// <summary>
        /// Same unsubscribe and analytics end as onBackTapped, then lets the base class handle the
        /// back action.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            MessagingCenter.Unsubscribe<MulSelectPage, Steel>(this, "SendSelectSteel");
            MessagingCenter.Unsubscribe<MulSelectPage, Trade>(this, "SendSelectTrade");
            MessagingCenter.Unsubscribe<MulSelectPage, Standard>(this, "SendSelectStandard");
            UmengAnalytics.PageEnd("建材计算器主页");
            return base.OnBackButtonPressed();

        }
        private void onSelectSteelTapped(object sender, EventArgs args)
        {
            // The picker is pushed only when PageUtility.OpenPageVerification allows the named
            // page to open.
            if (PageUtility.OpenPageVerification("ellavio.Pages.tool.mulselect.MulSelectPage"))
            {
                // MulSelectPage reads the title and the current selection from its BindingContext
                // and returns the pick through the SendSelectSteel message.
                SelectModel selectModel = new SelectModel{ title = "钢厂", steel = this.steel };
                MulSelectPage mulSelectPage = new MulSelectPage();
                mulSelectPage.BindingContext = selectModel;
                Navigation.PushAsync(mulSelectPage);
            }
        }
        private void onSelectTradeTapped(object sender, EventArgs args)
        {
            // Products depend on the mill, so picking a product is blocked until a mill is chosen.
            if (steel == null)
            {
                UserDialogs.Instance.Toast("请选择钢厂!");
                return;
            }
            else
            {
                if (PageUtility.OpenPageVerification("ellavio.Pages.tool.mulselect.MulSelectPage"))
                {
                    SelectModel selectModel = new SelectModel { title = "品名", steel = this.steel,trade = this.trade };
                    MulSelectPage mulSelectPage = new MulSelectPage();
                    mulSelectPage.BindingContext = selectModel;
                    Navigation.PushAsync(mulSelectPage);
                }
            }
        }
        private void onSelectStandarTapped(object sender, EventArgs args)
        {
            // Specifications depend on both mill and product, so each is checked in chain order.
            if (steel == null) {
                UserDialogs.Instance.Toast("请选择钢厂!");
                return;
            }
            if (trade == null)
            {
                UserDialogs.Instance.Toast("请选择品名!");
                return;
            }
            else
            {
                if (PageUtility.OpenPageVerification("ellavio.Pages.tool.mulselect.MulSelectPage"))
                {
                    SelectModel selectModel = new SelectModel { title = "规格", steel = this.steel,trade = this.trade,standard = this.standard};
                    MulSelectPage mulSelectPage = new MulSelectPage();
                    mulSelectPage.BindingContext = selectModel;
                    Navigation.PushAsync(mulSelectPage);
                }
            }
        }

        /*********************文本框事件处理***************/

        private void LizhongVal_TextChanged(object sender, TextChangedEventArgs e)
        {
            Entry entry = (Entry)sender;
            // Shows the clear button only while the entry is focused and non-empty.
            if (entry.Text.Length > 0 && entry.IsFocused)
            {
                lizhongValClear.IsVisible = true;
                string tmpstr = entry.Text;
                // Keeps at most four digits after a dot that is not the first character. For
                // example, "12.345678" has its dot at 2 and length 9, so 9-2=7>5 and it becomes
                // "12.3456". Setting Text fires this handler again, and then 7-2=5 passes.
                if (tmpstr.IndexOf('.') > 0 && (tmpstr.Length - tmpstr.IndexOf('.') > 5))
                {                    
                    lizhongVal.Text = tmpstr.Substring(0, tmpstr.IndexOf('.') + 5);
                }
                return;
            }
            else
            {
                lizhongValClear.IsVisible = false;
            }

        }

        private void LizhongVal_Unfocused(object sender, FocusEventArgs e)
        {
            lizhongValClear.IsVisible = false;
        }

        private void LizhongVal_Focused(object sender, FocusEventArgs e)
        {
            // Restores the clear button when focus returns to a non-empty entry.
            if (lizhongVal.Text.Length > 0)
            {
                lizhongValClear.IsVisible = true;
            }
        }

        private void TotalWeight_Unfocused(object sender, FocusEventArgs e)
        {
            TotalWeightClear.IsVisible = false;
        }

        private void TotalWeight_Focused(object sender, FocusEventArgs e)
        {
            // Focusing the weight swaps the direction icon and moves the accent colour from count
            // to weight, showing which side drives the conversion.
            DirectionLabel.Source = "cup.png";
            InputCount.TextColor = Color.FromRgb(92, 92, 92);
            TotalWeight.TextColor = Color.FromRgb(75, 193, 210);
            if (TotalWeight.Text.Length > 0)
            {
                TotalWeightClear.IsVisible = true;
            }            
        }

        private void InputCount_Unfocused(object sender, FocusEventArgs e)
        {
            InputCountClear.IsVisible = false;
        }

        private void InputCount_Focused(object sender, FocusEventArgs e)
        {
            // Mirror of TotalWeight_Focused: the count is highlighted and the icon points the
            // other way.
            DirectionLabel.Source = "cdown.png";
            TotalWeight.TextColor = Color.FromRgb(92, 92, 92);
            InputCount.TextColor = Color.FromRgb(75, 193, 210);
            if (InputCount.Text.Length > 0)
            {
                InputCountClear.IsVisible = true;
            }
        }

        /// <summary>
        /// 件数文本框改变，理重不变，重量改变
        /// </summary>
        private void InputCountTextChanged(object sender, TextChangedEventArgs e)
        {
            // Detaches the weight handler so writing TotalWeight.Text below does not start the
            // reverse conversion; every exit path, including the early return, attaches it again.
            TotalWeight.TextChanged -= TotalWeight_TextChanged;
            string tmpstr = ((Entry)sender).Text;
            // Converts only when a unit weight is loaded, the text is non-empty and the count
            // entry's Focus() call returns true; otherwise both entries are emptied.
            if (lizhongVals != null && tmpstr != "" && InputCount.Focus())
            {
                double theVal;
                Int32 val;
                try
                {
                    // Reads the unit weight from the entry text rather than lizhongVals.lizhong,
                    // so a value the user typed is used. If the text does not parse, it returns
                    // and leaves the weight unchanged.
                    theVal = Convert.ToDouble(lizhongVal.Text);
                }
                catch (Exception) {
                    TotalWeight.TextChanged += TotalWeight_TextChanged;
                    return;
                }
                try
                {
                    // The count must parse as Int32. For example, "3" with unit weight 2.5 writes
                    // "7.5". A parse failure leaves the weight as it was, but the clear button
                    // still shows.
                    val = Convert.ToInt32(tmpstr);
                    TotalWeight.Text = (val * theVal) + "";
                }
                catch (Exception) { }
                InputCountClear.IsVisible = true;
            }
            else {
                InputCountClear.IsVisible = false;
                InputCount.Text = "";
                TotalWeight.Text = "";
            }
            TotalWeight.TextChanged += TotalWeight_TextChanged;
        }

        /// <summary>
        /// 重量文本框改变，理重不变，件数改变
        /// </summary>
        private void TotalWeight_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Mirror of InputCountTextChanged: the count handler is detached while the count is
            // written and attached again on every exit.
            InputCount.TextChanged -= InputCountTextChanged;
            string tmpstr = ((Entry)sender).Text;
            if (lizhongVals != null && tmpstr != "" && TotalWeight.Focus())
            {
                double theVal;
                try
                {
                    theVal = Convert.ToDouble(lizhongVal.Text);
                }
                catch (Exception)
                {
                    InputCount.TextChanged += InputCountTextChanged;
                    return;
                }
                // Applies the same four-decimal limit as the unit weight entry. Setting Text here
                // re-enters this handler, while tmpstr below still holds the text read before the
                // cut.
                if (tmpstr.IndexOf('.') > 0 && (tmpstr.Length - tmpstr.IndexOf('.') > 5))
                {
                    TotalWeight.Text = tmpstr.Substring(0, tmpstr.IndexOf('.') + 5);
                }
                try
                {
                    double val = Convert.ToDouble(tmpstr);
                    // The count is the quotient cut toward zero: weight 10 with unit weight 2.466
                    // gives 4.055…, shown as "4".
                    InputCount.Text = ((int)(val / theVal)) + "";
                }
                catch (Exception) { }
                TotalWeightClear.IsVisible = true;
            }
            else
            {
                TotalWeightClear.IsVisible = false;
                InputCount.Text = "";
                TotalWeight.Text = "";
            }
            InputCount.TextChanged += InputCountTextChanged;
        }        

        private void onlizhongValClearTapped(object sender, EventArgs args)
        {
            // The derived count and weight lose their basis once the unit weight is removed, so
            // they are cleared too.
            lizhongVal.Text = "";
            InputCount.Text = "";
            TotalWeight.Text = "";
        }

        private void onInputCountClearTapped(object sender, EventArgs args)
        {
            InputCount.Text = "";
            TotalWeight.Text = "";
        }

        private void onTotalWeightClearTapped(object sender, EventArgs args)
        {
            InputCount.Text = "";
            TotalWeight.Text = "";
        }

        private void onAddTapped(object sender, EventArgs args)
        {
            SaveDataCache();
        }

        private void onViewAddTapped(object sender, EventArgs args)
        {
            // Opens the list of added rows; OnAppearing reloads the totals if DataCacheIsChange
            // was set meanwhile.
            if (PageUtility.OpenPageVerification("ellavio.Pages.tool.calculate.JcTotalListView"))
            {
                JcTotalListView jcTotalListView = new JcTotalListView();
                Navigation.PushAsync(jcTotalListView);
            }
        }

        protected override void OnAppearing()
        {
            // Reloads from storage only when flagged, then resets the flag so the next appearance
            // skips the reload.
            if (DataCacheIsChange) {
                GetDataCache();
                DataCacheIsChange = false;
            }
            base.OnAppearing();          
        }

        private void SaveDataCache()
        {
            Int32 inputCount = 0;
            Double inputWeight = 0;
            // Checks are made in order: mill, product, specification, then the unit weight, then
            // count and weight.
            if (steel == null)
            {
                UserDialogs.Instance.Toast("请选择钢厂!");
                return;
            }
            if (trade == null)
            {
                UserDialogs.Instance.Toast("请选择品名!");
                return;
            }
            if (standard == null)
            {
                UserDialogs.Instance.Toast("请选择规格!");
                return;
            }
            # pragma warning disable 0219
            double lzval = lizhongVals != null ? lizhongVals.lizhong : 0;
            try
            {
                // This parse only checks that the unit weight text is numeric; the value is
                // discarded.
                double lzvl = Convert.ToDouble(lizhongVal.Text);
            }
            catch (Exception) {
                UserDialogs.Instance.Toast("请输入正确的理重值!");
                return;
            }
            int iserr = 0;
            string errstr = "请输入正确的";
            try
            {
                // A count of zero or less returns at once with its own message, before the weight
                // is checked.
                inputCount = Convert.ToInt32(InputCount.Text);
                if (inputCount <= 0) {
                    UserDialogs.Instance.Toast("请输入件数大于0!");
                    return;
                }
                    
            }
            catch (Exception) {
                // iserr 1 marks a bad count. A bad weight then either replaces the message or
                // extends it, so one toast names both fields.
                iserr = 1;
                errstr += "件数";
            }
            try
            {
                // The weight is rounded to four decimals, e.g. "12.345678" is stored as 12.3457.
                inputWeight = Math.Round(Double.Parse(TotalWeight.Text),4);
            }
            catch (Exception) {
                if (iserr == 0) {
                    errstr = "请输入正确的总重量";
                }
                else
                {
                    errstr += "和总重量";
                }
                iserr = 2;
            }
            if (iserr > 0) {
                UserDialogs.Instance.Toast(errstr);
                return;
            }

            // The first add creates the cache with this item as row 1, and its totals equal the
            // item's count and weight.
            if (calculateDataCache == null)
            {
                calculateDataCache = new CalculateDataCache();
                calculateDataCache.lasttime = SaveLongtime;
                calculateDataCache.totalnum = inputCount;
                calculateDataCache.totalweight = inputWeight;

                CalculateData calculateData = new CalculateData();
                calculateData.no = 1;
                calculateData.steelv = steelname.Text;
                calculateData.trade = tradename.Text;
                calculateData.standard = standardcontent.Text;
                calculateData.num = inputCount;
                calculateData.weight = inputWeight;
                // The tag joins the three ids, e.g. "3_12_45", and later adds compare it to merge
                // repeated combinations.
                calculateData.tag = steel.id + "_" + trade.id + "_" + standard.id;
                
                calculateDataCache.datas.Add(calculateData);
                ToolCache.Save(calculateDataCache);

                currentCount.Text = calculateDataCache.totalnum + "";
                currentTotalweight.Text = calculateDataCache.totalweight + "";
            }
            else {
                // The 40-row cap is checked before any total changes. It also blocks merging into
                // an existing row once 40 rows exist.
                if (calculateDataCache.datas.Count >= 40)
                {
                    UserDialogs.Instance.Toast("最多能添加40条数据!");
                    return;
                }
                calculateDataCache.lasttime = SaveLongtime;
                calculateDataCache.totalnum += inputCount;
                // Rounding the sum to four decimals keeps floating-point noise out of the total,
                // e.g. 0.1+0.2 is shown as 0.3.
                calculateDataCache.totalweight = Math.Round(calculateDataCache.totalweight+ inputWeight,4);

                currentCount.Text = calculateDataCache.totalnum + "";
                currentTotalweight.Text = calculateDataCache.totalweight + "";

                // When a row with the same tag exists, its count and weight grow instead of a new
                // row being added; the loop stops at the first match.
                Boolean ismatch = false;
                for (int i = 0; i < calculateDataCache.datas.Count; i++)
                {
                    if (calculateDataCache.datas[i].tag == steel.id + "_" + trade.id + "_" + standard.id)
                    {
                        calculateDataCache.datas[i].num += inputCount;
                        calculateDataCache.datas[i].weight = Math.Round(calculateDataCache.datas[i].weight + inputWeight, 4);
                        ismatch = true;
                        break;
                    }
                }
                if (!ismatch)
                {
                    CalculateData calculateData = new CalculateData();
                    // New rows get the next number after the existing rows.
                    calculateData.no = calculateDataCache.datas.Count + 1;
                    calculateData.steelv = steelname.Text;
                    calculateData.trade = tradename.Text;
                    calculateData.standard = standardcontent.Text;
                    calculateData.num = inputCount;
                    calculateData.weight = inputWeight;
                    calculateData.tag = steel.id + "_" + trade.id + "_" + standard.id;


                    calculateDataCache.datas.Add(calculateData);
                }
                // Saved after every successful add, whether it merged or appended.
                ToolCache.Save(calculateDataCache);
            }
        }

        private void GetDataCache()
        {
            // ToolCache.Get gives null when nothing is stored, and then both totals show zero.
            calculateDataCache = ToolCache.Get();
            if (calculateDataCache != null)
            {
                currentCount.Text = calculateDataCache.totalnum+"";
                currentTotalweight.Text = calculateDataCache.totalweight + "";
            }
            else {
                currentCount.Text = "0";
                currentTotalweight.Text = "0";
            }
        }

        private void SaveLastData()
        {
            // Saves only when a specification is set; the unit weight is stored as the entry's
            // text, not as lizhongVals.lizhong.
            if (standard != null) {
                JObject obj = new JObject();
                obj.Add("steelid", steel.id);
                obj.Add("steelname", steel.name);
                obj.Add("tradeid", trade.id);
                obj.Add("tradename", trade.name);
                obj.Add("tradeweightunit", trade.weightunit);
                obj.Add("standardid", standard.id);
                obj.Add("standardcontent", standard.content);
                obj.Add("lzvalue", lizhongVal.Text);
                obj.Add("lastUpdate",SaveLongtime);
                ToolCache.SaveLastdata(obj);
            }
            
        }

        private void GetLastData()
        {
            // Rebuilds the saved selection and a LizhongVals holding only the unit weight, so
            // conversions work before anything is fetched again.
            JObject obj = ToolCache.GetLastdata();
            if (obj != null)
            {
                steel = new Steel();
                steel.id = obj.Value<int>("steelid");
                steel.name = obj.Value<string>("steelname");
                trade = new Trade();
                trade.id = obj.Value<int>("tradeid");
                trade.name = obj.Value<string>("tradename");
                trade.weightunit = obj.Value<string>("tradeweightunit");
                standard = new Standard();
                standard.id = obj.Value<int>("standardid");
                standard.content = obj.Value<string>("standardcontent");

                lizhongVals = new LizhongVals();
                // The value saved as text is read back as a double here.
                lizhongVals.lizhong = obj.Value<double>("lzvalue");
                SaveLongtime = obj.Value<long>("lastUpdate");

                // lastUpdate is already in milliseconds, so it is not scaled again as it is in
                // lizhongValsLoaded.
                UpdateTime.Text = "最后更新" + TimeUtility.FormatUnixTime(SaveLongtime);
                lizhongVal.Text = lizhongVals.lizhong+"";
                steelname.Text = steel.name;
                tradename.Text = trade.name;
                WeightUnit.Text = trade.weightunit;
                standardcontent.Text = standard.content;
            }
        }
        /// <summary>
        /// 动画开始事件
        /// </summary>
        /// <param name="isPopAnimation"></param>
        public void OnAnimationStarted(bool isPopAnimation)
        {
            
        }

        /// <summary>
        /// 动画结束事件
        /// </summary>
        /// <param name="isPopAnimation"></param>
        public void OnAnimationFinished(bool isPopAnimation)
        {
            
        }

       
    }
}

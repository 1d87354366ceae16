/*
 * Builds one quote entry from a steel mill, trade and storehouse picked on a selection page, plus
 * typed standard and price text, then appends it to the locally cached quote list and returns.
 * Each select tap pushes a QuoteMulSelect page carrying the current id and subscribes through
 * MessagingCenter to a message that hands the chosen item back to a setter here. Picking a new
 * steel clears the trade, so the trade has to be chosen after the steel. SaveData validates every
 * field, writes through ToolDataCache, flags QuoteMain for refresh and unsubscribes the three
 * messages before popping; both back paths unsubscribe as well.
 */
using FormsControls.Base;
using Newtonsoft.Json;
using System;
using Xamarin.Forms;
using ellavio.DS.DSHelper;
using ellavio.Logic.Utility;
using ellavio.Model;
using ellavio.Model.Local;
using ellavio.Model.Server;
using ellavio.Model.Tool;
using SelectModel = ellavio.Model.Tool.SelectModel;

namespace ellavio.Pages.tool.quote
{
    public partial class QuoteAdd : ContentPage, IAnimationPage
    {
        /// <summary>
        /// The nameof chain yields the dotted full type name, which serves as the key prefix for
        /// the DelayOperate tap throttling in the save and back handlers.
        /// </summary>
        public const string pageName = (nameof(ellavio) + "." + nameof(Pages) + "." + nameof(tool) + "." + nameof(quote) + "." + nameof(QuoteAdd));
        Steel steel = null;
        Trade trade = null;
        StoreHouse storeHouse = null;
        /// <summary>
        /// Loaded once by GetData in the constructor; SaveData appends to it and creates an empty
        /// cache if the load gave null.
        /// </summary>
        QuoteDataCache quoteDataCache = null;
        Logic.Tool.ToolDataCache toolDataCache = null;
        ServerUser user = null;
        public IPageAnimation PageAnimation { get; } = new PushPageAnimation() { Duration = AnimationDuration.Normal, Subtype = AnimationSubtype.FromBottom };
        public QuoteAdd()
        {
            toolDataCache = new Logic.Tool.ToolDataCache();
            user = new ServerUser();

            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            GetData();
            this.standardcontent.TextChanged += Standardcontent_TextChanged;
            this.standardcontent.Focused += Standardcontent_Focused;
            this.standardcontent.Unfocused += Standardcontent_Unfocused;
            this.price.TextChanged += price_TextChanged;
            this.price.Focused += price_Focused;
            this.price.Unfocused += price_Unfocused;
            UmengAnalytics.PageStart("报价单添加页");

        }
        void Standardcontent_Unfocused(object sender, FocusEventArgs e)
        {
            this.StandardClear.IsVisible = false;
        }
        void Standardcontent_Focused(object sender, FocusEventArgs e)
        {
            // The clear button only appears on focus when the entry already holds text.
            if (this.standardcontent.Text.Length > 0)
            {
                this.StandardClear.IsVisible = true;
            }
        }
        void Standardcontent_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Requiring focus means the clear button hides whenever the text is emptied or the
            // entry is not focused. Text over 15 characters is cut to the first 15; e.g. a pasted
            // 20-character string keeps its first 15, and that assignment raises TextChanged
            // again, which then passes.
            if (this.standardcontent.Text.Length > 0 && this.standardcontent.IsFocused)
            {
                this.StandardClear.IsVisible = true;
                var strInfo = this.standardcontent.Text;
                if (strInfo.Length > 15)
                {
                    this.standardcontent.Text = strInfo.Substring(0, 15);
                }
            }
            else
            {
                this.StandardClear.IsVisible = false;
            }
        }
        void price_Unfocused(object sender, FocusEventArgs e)
        {
            this.PriceClear.IsVisible = false;
        }
        void price_Focused(object sender, FocusEventArgs e)
        {
            if (this.price.Text.Length > 0)
            {
                this.PriceClear.IsVisible = true;
            }
        }
        void price_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.price.Text.Length > 0 && this.price.IsFocused)
            {
                this.PriceClear.IsVisible = true;
                // Keeps at most two digits after the decimal point: for "12.345" the point is at
                // index 2 and 6 - 2 = 4 > 3, so the text becomes Substring(0, 5) = "12.34".
                var pointIndex = this.price.Text.IndexOf('.');
                if (pointIndex >= 0)
                {
                    if ((this.price.Text.Length - pointIndex) > 3)
                    {
                        this.price.Text = this.price.Text.Substring(0, pointIndex + 3);
                    }
                }
                // Reads the text again after the decimal cut, so the 10-character cap applies to
                // the already trimmed value.
                var strInfo = this.price.Text;
                if (strInfo.Length > 10)
                {
                    this.price.Text = strInfo.Substring(0, 10);
                }
            }
            else
            {
                this.PriceClear.IsVisible = false;
            }
        }

        void onStandardClearTapped(object sender, EventArgs args)
        {
            standardcontent.Text = "";
        }
        void onPriceClearTapped(object sender, EventArgs args)
        {
            price.Text = "";
        }
        void onSelectSteelTapped(object sender, EventArgs args)
        {
            // The subscription and push happen only when OpenPageVerification, keyed by the target
            // page's full type name, allows opening the page.
            if (PageUtility.OpenPageVerification(typeof(Pages.tool.quote.QuoteMulSelect).FullName))
            {
                MessagingCenter.Subscribe<QuoteMulSelect, Model.Tool.Steel>(this, "SendSelectSteel", this.SelectSteeled);
                // -1 stands for no current choice; the id travels in the SelectModel so the
                // selection page receives the existing pick.
                int id = -1;
                if (steel != null)
                {
                    id = steel.id;
                }
                QuoteMulSelect select = new QuoteMulSelect() { BindingContext = new SelectModel() { title = "钢厂", id = id } };
                Navigation.PushAsync(select);
            }
        }
        void onSelectTradeTapped(object sender, EventArgs args)
        {
            // This subscription is made before the steel check, so it is registered even when the
            // toast returns early.
            MessagingCenter.Subscribe<QuoteMulSelect, Model.Tool.Trade>(this, "SendSelectTrade", this.SelectTraded);
            if (steel == null)
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast("请选择钢厂!");
                return;
            }
            if (PageUtility.OpenPageVerification(typeof(Pages.tool.quote.QuoteMulSelect).FullName))
            {
                int id = -1;
                if (trade != null)
                {
                    id = trade.id;
                }
                QuoteMulSelect select = new QuoteMulSelect() { BindingContext = new SelectModel() { title = "品名", id = id } };
                Navigation.PushAsync(select);
            }
        }

        void onSelectHouseTapped(object sender, EventArgs args)
        {
            if (PageUtility.OpenPageVerification(typeof(Pages.tool.quote.QuoteMulSelect).FullName))
            {
                MessagingCenter.Subscribe<QuoteMulSelect, Model.Tool.StoreHouse>(this, "SendStoreHouse", this.SelectStoreHoused);
                int id = -1;
                if (storeHouse != null)
                {
                    id = storeHouse.id;
                }
                QuoteMulSelect select = new QuoteMulSelect() { BindingContext = new SelectModel() { title = "库房", id = id } };
                Navigation.PushAsync(select);
            }
        }
        void SelectSteeled(QuoteMulSelect sender, Steel steel)
        {
            this.steel = steel;
            steelname.Text = steel.name;
            // A trade picked under the previous steel is discarded, so SaveData rejects the quote
            // until a trade is chosen again.
            this.trade = null;
            tradename.Text = "";
        }
        void SelectTraded(QuoteMulSelect sender, Trade trade)
        {
            this.trade = trade;
            tradename.Text = trade.name;
        }
        void SelectStoreHoused(QuoteMulSelect sender, StoreHouse storeHouse)
        {
            this.storeHouse = storeHouse;
            storeHousename.Text = storeHouse.name;
        }
        void OnCompleteTaped(object sender, EventArgs args)
        {
            // DelayOperate with 1000 throttles repeated taps under this key; the save runs only
            // when it returns true.
            if (PageUtility.DelayOperate(pageName + "save", 1000))
            {
                this.SaveData();
            }
        }
        void onBackTapped(object sender, EventArgs args)
        {
            if (PageUtility.DelayOperate(pageName + "back", 1000))
            {
                // Removing the three subscriptions before popping stops selection messages from
                // reaching this page after it leaves.
                MessagingCenter.Unsubscribe<QuoteMulSelect, Model.Tool.Steel>(this, "SendSelectSteel");
                MessagingCenter.Unsubscribe<QuoteMulSelect, Model.Tool.Trade>(this, "SendSelectTrade");
                MessagingCenter.Unsubscribe<QuoteMulSelect, Model.Tool.StoreHouse>(this, "SendStoreHouse");
                UmengAnalytics.PageEnd("报价单添加页");
                Navigation.PopAsync(true);
            }
        }
        /// <summary>
        /// The hardware back button performs the same cleanup as onBackTapped, without the
        /// throttle, and leaves navigation to the base implementation.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            MessagingCenter.Unsubscribe<QuoteMulSelect, Model.Tool.Steel>(this, "SendSelectSteel");
            MessagingCenter.Unsubscribe<QuoteMulSelect, Model.Tool.Trade>(this, "SendSelectTrade");
            MessagingCenter.Unsubscribe<QuoteMulSelect, Model.Tool.StoreHouse>(this, "SendStoreHouse");
            UmengAnalytics.PageEnd("报价单添加页");
            return base.OnBackButtonPressed();
        }

        void GetData()
        {
            quoteDataCache = toolDataCache.GetQuote();
        }
        void SaveData()
        {
            if (steel == null)
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast("请选择钢厂");
                return;
            }
            if (trade == null)
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast("请选择品名");
                return;
            }
            if (storeHouse == null)
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast("请选择库房");
                return;
            }
            // Null or empty standard text is rejected.
            if (standardcontent.Text == null || (standardcontent.Text != null && standardcontent.Text.Length == 0))
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast("请输入规格");
                return;
            }
            // Length is checked again here because TextChanged trims only while the entry is
            // focused.
            if (standardcontent.Text != null && standardcontent.Text.Length > 15)
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast("规格名称限定15字符");
                return;
            }
            var priceValue = 0.0;
            if (price.Text != null)
            {
                try { priceValue = System.Convert.ToDouble(price.Text); }
                catch
                {
                }
            }

            if (quoteDataCache == null)
            {
                quoteDataCache = new QuoteDataCache();
            }

            var quote = new Quotedata();
            quote.steelv = steel.name;
            quote.stid = steel.id;

            quote.trade = trade.name;
            quote.tid = trade.id;

            quote.standard = standardcontent.Text;
            // A zero or negative value stores a fixed text instead of a number; e.g. "abc" parses
            // to 0 and gets that text, while "12.50" parses to 12.5 and is stored as "12.5".
            if (priceValue <= 0)
            {
                quote.price = "电议";
            }
            else
            {
                quote.price = priceValue.ToString();
            }


            quote.storehouse = storeHouse.name;
            quote.sid = storeHouse.id;

            // The new entry goes to the end of the list, and SaveQuote persists the whole cache,
            // not just this item.
            quoteDataCache.datas.Add(quote);
            toolDataCache.SaveQuote(quoteDataCache);

            // Static flag read by QuoteMain so it reloads the list after this page pops.
            QuoteMain.isNeedUpdate = true;
            MessagingCenter.Unsubscribe<QuoteMulSelect, Model.Tool.Steel>(this, "SendSelectSteel");
            MessagingCenter.Unsubscribe<QuoteMulSelect, Model.Tool.Trade>(this, "SendSelectTrade");
            MessagingCenter.Unsubscribe<QuoteMulSelect, Model.Tool.StoreHouse>(this, "SendStoreHouse");
            Navigation.PopAsync(true);
            return;
        }
          

        /// <summary>
        /// Empty IAnimationPage callbacks; the page uses PageAnimation as declared and takes no
        /// action at animation start or end.
        /// </summary>
        public void OnAnimationStarted(bool isPopAnimation)
        {

        }

        public void OnAnimationFinished(bool isPopAnimation)
        {

        }
    }
}

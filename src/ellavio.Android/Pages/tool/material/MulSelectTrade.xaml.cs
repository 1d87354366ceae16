/*
 * Shows a list of trades fetched for the type and steel id in the bound SelectModel, filters it as
 * the search text changes, and marks the tapped trade as chosen. Setting the binding context
 * triggers the load. Typing switches the list view between the full list and a filtered copy, and
 * isSearch records which one is shown. Tapping stores the trade in the model and pushes either
 * MaterialPage or MulSelectStandard with that same model. A static flag lets another page ask this
 * one to pop itself the next time it appears.
 */
using FormsControls.Base;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.DS;
using DSHelper = ellavio.DS.DSHelper;
using ellavio.Logic.Tool;
using ellavio.Logic.Utility;
using ellavio.Model.Tool;
using ellavio.Template;

namespace ellavio.Pages.tool.material
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MulSelectTrade : ContentPage, IAnimationPage
    {
        /// <summary>
        /// Page key combined with "back" to form the DelayOperate key in onBackTapped.
        /// </summary>
        public const string pageName = "ellavio.Pages.tool.material.MulSelectTrade";
        SelectModel model;
        MaterialClient materialClient;
        ObservableCollection<Trade> list;
        /// <summary>
        /// Filtered subset of list, rebuilt on each non-empty search text; it holds the same Trade
        /// objects as list.
        /// </summary>
        ObservableCollection<Trade> Searchlist;
        /// <summary>
        /// True while the list view shows Searchlist instead of list; the tap handler uses it to
        /// decide which collection to rebuild.
        /// </summary>
        bool isSearch;
        /// <summary>
        /// Static, so another page can set it before navigating back; OnAppearing reads it and
        /// resets it.
        /// </summary>
        public static bool isTradeRemove;
        public IPageAnimation PageAnimation { get; }
        public MulSelectTrade()
        {
            materialClient = new MaterialClient();
            list = new ObservableCollection<Trade>();
            Searchlist = new ObservableCollection<Trade>();

            PageAnimation = new PushPageAnimation()
            {
                Duration = AnimationDuration.Short,
                Subtype = AnimationSubtype.FromTop
            };

            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);


            this.BindingContextChanged += MulSelectTrade_BindingContextChanged;
            listView.ItemTapped += listViewItemTapped;
            SearchEntry.TextChanged += SearchEntry_TextChanged;
            listView.SeparatorColor = Color.FromRgb(243, 243, 243);
            // Starts the analytics page record that the back handlers end.
            DS.DSHelper.UmengAnalytics.PageStart("材质书品名选择页");
        }

        private void MulSelectTrade_BindingContextChanged(object sender, EventArgs e)
        {
            // The cast throws if the context is set to anything other than a SelectModel; a null
            // context is ignored below.
            model = (SelectModel)BindingContext;

            if (model == null)
            {
                return;
            }
            if (model.steel != null)
            {
                // The returned task is not awaited, so the list fills after this handler has
                // returned.
                tradeLoaded(model.type, model.steel.id);
            }

     
        }

        private void SearchEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            string s = e.NewTextValue;
            if (s.Length > 0)
            {
                Searchlist.Clear();
                foreach (Trade item in list)
                {
                    // Substring match on either the display name or the pinyin field, so typing
                    // "g" keeps every trade whose name or pinyin contains "g".
                    if(item.name.IndexOf(s) >= 0 || item.pinyin.IndexOf(s) >= 0)
                    {
                        Searchlist.Add(item);
                    }
                }
                listView.ItemsSource = Searchlist;
                isSearch = true;
            }
            else
            {
                // Clearing the text shows the full list again; Searchlist keeps its last contents
                // until the next search.
                listView.ItemsSource = list;
                isSearch = false;
            }


        }


        private async Task tradeLoaded(int type, int stid)
        {
            TradeLoad tradeLoad = await materialClient.GetOfferTradeByType(type, stid);
            // Any status other than 1 leaves the list unchanged and no template set.
            if (tradeLoad.status == 1)
            {
                List<Trade> tradeList = tradeLoad.data;
                if (tradeList != null && tradeList.Count >= 0)
                {
                    foreach (var item in tradeList)
                    {
                        // Items are appended, not replaced, so list keeps whatever it already
                        // held.
                        list.Add(item);
                    }

                    listView.ItemsSource = list;

                    listView.ItemTemplate = new ToolListCellDataTemplateSelector("");
                }
                
            }
   

        }

        private void listViewItemTapped(object sender, ItemTappedEventArgs e)
        {

            // Reads SelectedItem rather than the event's item.
            Trade selectTrade = (Trade)listView.SelectedItem;

        
            ObservableCollection<Trade> slist = new ObservableCollection<Trade>();
            if (!isSearch)
            {
                foreach (Trade item in list)
                {
                    if (item.id == selectTrade.id)
                    {
                        // Only the tapped trade's id gets "true"; every other row is set to
                        // "false", so one trade is marked at a time.
                        item.visible = "true";
                    }
                    else
                    {
                        item.visible = "false";
                    }
                    slist.Add(item);
                }
                list.Clear();
                // The list view is given a new collection holding the same items, and list then
                // points to it.
                listView.ItemsSource = slist;
                list = slist;
            }
            else
            {
                // During a search the flags are also set on the full list, so the mark stays right
                // once the search text is cleared.
                foreach (Trade item in list)
                {
                    if (item.id == selectTrade.id)
                    {
                        item.visible = "true";
                    }
                    else
                    {
                        item.visible = "false";
                    }
                }

                foreach (Trade item in Searchlist)
                {
                    if (item.id == selectTrade.id)
                    {
                        item.visible = "true";
                    }
                    else
                    {
                        item.visible = "false";
                    }
                    slist.Add(item);
                }
                Searchlist.Clear();
                listView.ItemsSource = slist;
                Searchlist = slist;
            }
           

            // Type 2 goes to MaterialPage; any other type goes to MulSelectStandard. Both get the
            // same model with trade set.
            if (model != null && model.type == 2)
            {
                if (PageUtility.OpenPageVerification(MaterialPage.pageName))
                {
                    MaterialPage materialPage = new MaterialPage();
                    model.trade = selectTrade;
                    materialPage.BindingContext = model;
                    Navigation.PushAsync(materialPage);
                }
            }
            else
            {
                if (PageUtility.OpenPageVerification(MulSelectStandard.pageName))
                {
                    MulSelectStandard mulSelectStandard = new MulSelectStandard();
                    model.trade = selectTrade;
                    mulSelectStandard.BindingContext = model;
                    Navigation.PushAsync(mulSelectStandard);
                }
            }
         

        }

        void onBackTapped(object sender, EventArgs args)
        {
            // DelayOperate, keyed by this page's name and given 1000, decides whether this tap may
            // act; when it returns false, nothing happens.
            if (PageUtility.DelayOperate(pageName + "back", 1000))
            {
                DSHelper.UmengAnalytics.PageEnd("材质书品名选择页");
                Navigation.PopAsync(true);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // The hardware back button also ends the analytics record before the default handling.
            DSHelper.UmengAnalytics.PageEnd("材质书品名选择页");
            return base.OnBackButtonPressed();
        }

        protected override void OnAppearing()
        {
            if (isTradeRemove)
            {
                // The flag is reset before popping so the page removes itself only once for each
                // request.
                isTradeRemove = false;
                Navigation.PopAsync(false);
            }
            base.OnAppearing();
        }

        public void OnAnimationStarted(bool isPopAnimation)
        { }

        public void OnAnimationFinished(bool isPopAnimation)
        { }
    }
}

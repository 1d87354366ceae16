/*
 * Shows the trades of one product type, lets the user filter them and opens the calculator page
 * for the trade that is tapped. Setting the page's BindingContext to a type code sets the title
 * and starts an asynchronous load that fills the full list. Typing in the search box switches the
 * list view between the full list and a filtered copy, and isSearch records which one is shown. A
 * tap marks the chosen trade as the only visible one in the affected collections, then pushes
 * BCCalculatePage with that trade.
 */
using FormsControls.Base;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.DS.DSHelper;
using ellavio.Logic.Tool;
using ellavio.Logic.Utility;
using ellavio.Model.Tool;
using ellavio.Pages.tool.calculate;

namespace ellavio.Pages.tool.mulselect
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OtherMulSelectPage : ContentPage, IAnimationPage
    {
        public const string pageName = "ellavio.Pages.tool.mulselect.OtherMulSelectPage";

        /// <summary>
        /// Holds the full set of loaded trades; a tap made outside search mode replaces it with a
        /// rebuilt collection.
        /// </summary>
        private ObservableCollection<Trade> list;
        /// <summary>
        /// Holds the filtered subset of list, rebuilt for each non-empty search text; it shares the
        /// same Trade objects as list.
        /// </summary>
        private ObservableCollection<Trade> Searchlist;
        /// <summary>
        /// True while the list view shows Searchlist; it decides which collection a tap rebuilds.
        /// </summary>
        bool isSearch;
        public OtherMulSelectPage()
        {
            list = new ObservableCollection<Trade>();
            Searchlist = new ObservableCollection<Trade>();

            PushPageAnimation animation = new PushPageAnimation();
            animation.Duration = AnimationDuration.Medium;
            animation.Subtype = AnimationSubtype.FromRight;
            PageAnimation = animation;
            // The listView and SearchEntry handlers are attached after this call because the
            // controls are created by it.
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            listView.ItemTapped += listViewItemTapped;
            SearchEntry.TextChanged += SearchEntry_TextChanged;
            listView.SeparatorColor = Color.FromRgb(243, 243, 243);

            this.BindingContextChanged += OtherMulSelectPage_BindingContextChanged;

            UmengAnalytics.PageStart("板材型材管材品名选择页");
        }

        private async void OtherMulSelectPage_BindingContextChanged(object sender, EventArgs e)
        {
            var type = (string)this.BindingContext;
            if (type != null)
            {
                // Codes 2, 3 and 4 each set a title, and any other non-null code keeps the current
                // title but still loads trades.
                if (type == "2")
                {
                    Ltitle.Text = "型材";
                }
                else if (type == "3")
                {
                    Ltitle.Text = "板材";
                }
                else if (type == "4")
                {
                    Ltitle.Text = "管材";
                }

                // The load is started without awaiting, so this handler returns before the list is
                // filled.
                tradeLoaded(type);
            }
        }

        private void SearchEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            string tmp = e.NewTextValue;
            // For example, typing "a" collects every trade whose name or pinyin contains "a", and
            // clearing the box shows list again.
            if (tmp.Length > 0)
            {

                Searchlist.Clear();
                foreach (Trade trade in list)
                {
                    if (trade.name.IndexOf(tmp) >= 0 || trade.pinyin.IndexOf(tmp) >= 0)
                    {
                        Searchlist.Add(trade);
                    }
                }

                listView.ItemsSource = Searchlist;
                isSearch = true;
            }
            else
            {
                listView.ItemsSource = list;
                isSearch = false;
            }

        }

        private void listViewItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Goes on only when OpenPageVerification accepts the calculator page name and the
            // selected item's runtime type is exactly Trade.
            if (PageUtility.OpenPageVerification("ellavio.Pages.tool.calculate.BCCalculatePage") && listView.SelectedItem.GetType().ToString() == "ellavio.Model.Tool.Trade")
            {
                var tmp2 = (Trade)listView.SelectedItem;

                // The flagged items are copied into this fresh collection, which becomes both the
                // ItemsSource and the stored field.
                ObservableCollection<Trade> newTrades = new ObservableCollection<Trade>();
                if (!isSearch)
                {
                    foreach (Trade trade in list)
                    {
                        if (trade.id == tmp2.id)
                        {
                            trade.visible = "true";
                        }
                        else
                        {
                            trade.visible = "false";
                        }
                        newTrades.Add(trade);
                    }
                    // The old collection is emptied only after its items are in newTrades, so no
                    // trade is dropped.
                    list.Clear();
                    listView.ItemsSource = newTrades;
                    list = newTrades;
                }
                else
                {
                    // In search mode the full list is flagged too, so the choice still holds when
                    // the search is cleared and list is shown.
                    foreach (Trade trade in list)
                    {
                        if (trade.id == tmp2.id)
                        {
                            trade.visible = "true";
                        }
                        else
                        {
                            trade.visible = "false";
                        }
                    }

                    foreach (Trade trade in Searchlist)
                    {
                        if (trade.id == tmp2.id)
                        {
                            trade.visible = "true";
                        }
                        else
                        {
                            trade.visible = "false";
                        }
                        newTrades.Add(trade);
                    }
                    Searchlist.Clear();
                    listView.ItemsSource = newTrades;
                    Searchlist = newTrades;
                }

                // Records the analytics page end before this page is left for the calculator.
                UmengAnalytics.PageEnd("板材型材管材品名选择页");
                BCCalculatePage page = new BCCalculatePage();
                // The calculator gets the tapped Trade as its BindingContext.
                page.BindingContext = tmp2;
                Navigation.PushAsync(page);
            }
        }

        private async Task tradeLoaded(string type)
        {

            TradeLoad tradeLoad = await new ToolClient().GetAllTradeByType(type);
            // Trades are added only when the response status is 1; otherwise the list stays as it
            // was.
            if (tradeLoad.status == 1)
            {
                List<Trade> tmp = tradeLoad.data;
                if (tmp != null && tmp.Count >= 0)
                {
                    foreach (Trade trade in tmp)
                    {
                        // Items are appended, not replacing earlier ones, so a second context
                        // change adds to the existing list.
                        list.Add(trade);
                    }
                    listView.ItemsSource = list;
                    listView.ItemTemplate = new Template.ToolListCellDataTemplateSelector("");
                }
            }
        }

        private void onBackTapped(object sender, EventArgs args)
        {
            // Records the page end, then pops this page with animation.
            UmengAnalytics.PageEnd("板材型材管材品名选择页");
            Navigation.PopAsync(true);
        }

        protected override bool OnBackButtonPressed()
        {
            // The hardware back button also records the page end before the default back handling
            // runs.
            UmengAnalytics.PageEnd("板材型材管材品名选择页");
            return base.OnBackButtonPressed();
        }

        #region IAnimationPage

        public IPageAnimation PageAnimation { get; }

        public void OnAnimationStarted(bool isPopAnimation)
        {

        }

        public void OnAnimationFinished(bool isPopAnimation)
        {

        }

        #endregion
    }
}

/*
 * Shows a list of steel mills, trade names or storehouses for a quote and sends the tapped item
 * back to the calling page. Setting the BindingContext to a SelectModel starts everything: its
 * title picks which client call loads the data, and its id marks the item to highlight and scroll
 * near. All loaders add to the shared list, which the list view shows until search text is typed.
 * While text is present the view shows the filtered Searchlist instead. A tap sends the item over
 * MessagingCenter under a type-specific message name, then pops the page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.Logic.Tool;
using ellavio.Model.Tool;
using FormsControls.Base;
using AsNum.XFControls;
using ellavio.Logic.Utility;
using ellavio.DS.DSHelper;
using ellavio.Template;

namespace ellavio.Pages.tool.quote
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuoteMulSelect : ContentPage, IAnimationPage
    {
        public const string pageName = "ellavio.Pages.tool.quote.QuoteMulSelect";
        /// <summary>
        /// Holds every item loaded for the current title; Searchlist holds only the subset matching
        /// the search text, and the list view is pointed at one or the other.
        /// </summary>
        ObservableCollection<Object> list = new ObservableCollection<Object>();
        ObservableCollection<Object> Searchlist = new ObservableCollection<Object>();
        /// <summary>
        /// Index within list of the item whose id equals VisibleId; it stays 0 when nothing
        /// matches, so the loaders then scroll to the first row.
        /// </summary>
        private int Visibleindex;

        public QuoteMulSelect()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            // Loading runs only from this handler, so a caller has to set BindingContext to a
            // SelectModel after constructing the page.
            BindingContextChanged += QuoteMulSelect_BindingContextChanged;
            listView.ItemTapped += listViewItemTapped;
            SearchEntry.TextChanged += SearchEntry_TextChanged;
            UmengAnalytics.PageStart("报价单钢厂品名库房选择页");
        }
        private string title;
        private int VisibleId;
        /// <summary>
        /// The title string chooses both the loader and, later, the cast used by the search filter.
        /// A title matching none of the three loads nothing and leaves the list empty.
        /// </summary>
        private void QuoteMulSelect_BindingContextChanged(object sender, EventArgs e)
        {
            var data = (SelectModel)BindingContext;
            if (data != null)
            {
                Ltitle.Text = "选择" + data.title;
                this.title = data.title;
                VisibleId = data.id;
                if ("钢厂" == this.title)
                {
                    SteelLoaded();
                }
                else if ("品名" == this.title)
                {
                    TradeLoaded();
                }
                else if ("库房" == this.title)
                {
                    getStoreHoused();
                }
            }
        }
        /// <summary>
        /// An item is kept when the keyword occurs anywhere in its name or pinyin. Each item is
        /// cast to the type implied by the title, so list must only hold items of that type.
        /// Clearing the text switches the view back to the full list without rebuilding it.
        /// </summary>
        private void SearchEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            var keyword = e.NewTextValue;
            if (keyword.Length > 0)
            {
                // The same Searchlist instance is emptied and refilled on every text change, so
                // results never pile up across keystrokes.
                Searchlist.Clear();
                foreach (var item in list)
                {
                    if ("钢厂" == this.title)
                    {
                        if (((Steel)item).name.IndexOf(keyword) >= 0 || ((Steel)item).pinyin.IndexOf(keyword) >= 0)
                        {
                            Searchlist.Add(item);
                        }
                    }
                    else if ("品名" == this.title)
                    {
                        if (((Trade)item).name.IndexOf(keyword) >= 0 || ((Trade)item).pinyin.IndexOf(keyword) >= 0)
                        {
                            Searchlist.Add(item);
                        }
                    }
                    else if ("库房" == this.title)
                    {
                        if (((StoreHouse)item).name.IndexOf(keyword) >= 0 || ((StoreHouse)item).pinyin.IndexOf(keyword) >= 0)
                        {
                            Searchlist.Add(item);
                        }
                    }

                }
                listView.ItemsSource = Searchlist;
            }
            else
            {
                listView.ItemsSource = list;
            }

        }
        /// <summary>
        /// Branches on the runtime type of the selected item, and each type has its own message
        /// name for subscribers to listen on. A selected item of any other type sends nothing and
        /// leaves the page open.
        /// </summary>
        private void listViewItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (listView.SelectedItem is Steel)
            {
                Steel data = (Steel)listView.SelectedItem;
                Xamarin.Forms.MessagingCenter.Send(this, "SendSelectSteel", data);
                Navigation.PopAsync();
            }
            else if (listView.SelectedItem is Trade)
            {
                Trade data = (Trade)listView.SelectedItem;
                Xamarin.Forms.MessagingCenter.Send(this, "SendSelectTrade", data);
                Navigation.PopAsync();
            }
            else if (listView.SelectedItem is StoreHouse)
            {
                StoreHouse data = (StoreHouse)listView.SelectedItem;
                Xamarin.Forms.MessagingCenter.Send(this, "SendStoreHouse", data);
                Navigation.PopAsync();
            }
        }

        #region
        ToolClient toolClient = new ToolClient();
        private async Task SteelLoaded()
        {
            SteelLoad load = await toolClient.GetAllSteel();
            // Only status 1 counts as success. Any other status, null data or an empty list leaves
            // the view unset and skips the scroll.
            if (load.status == 1)
            {
                List<Steel> data = load.data;
                if (data != null && data.Count > 0)
                {
                    int index = 0;
                    foreach (var item in data)
                    {
                        // A VisibleId of 0 or less means nothing is preselected. A matching item
                        // is flagged with the string "true" and its position is recorded for the
                        // scroll below.
                        if (VisibleId > 0 && item.id == VisibleId)
                        {
                            item.visible = "true";
                            Visibleindex = index;
                        }
                        list.Add(item);
                        index++;
                    }
                    listView.ItemsSource = list;
                    listView.ItemTemplate = new ToolListCellDataTemplateSelector("");
                    // Scrolls to three rows before the marked item so it appears with some context
                    // above it. For example, Visibleindex 10 scrolls to list[7], while
                    // Visibleindex 2 gives -1, which is clamped to 0.
                    index = Visibleindex - 3 > 0 ? Visibleindex - 3 : 0;
                    listView.ScrollTo(list[index], ScrollToPosition.MakeVisible, false);
                }
            }
        }

        /// <summary>
        /// Follows the same load, mark and scroll steps as SteelLoaded, but for trade names and
        /// GetAllTrade.
        /// </summary>
        private async Task TradeLoaded()
        {
            TradeLoad load = await toolClient.GetAllTrade();
            if (load.status == 1)
            {
                List<Trade> data = load.data;
                if (data != null && data.Count > 0)
                {
                    int index = 0;
                    foreach (Trade item in data)
                    {
                        if (VisibleId > 0 && item.id == VisibleId)
                        {
                            item.visible = "true";
                            Visibleindex = index;
                        }
                        list.Add(item);
                        index++;
                    }
                    listView.ItemsSource = list;
                    listView.ItemTemplate = new ToolListCellDataTemplateSelector("");
                    index = Visibleindex - 3 > 0 ? Visibleindex - 3 : 0;
                    listView.ScrollTo(list[index], ScrollToPosition.MakeVisible, false);
                }
            }
        }
        #endregion
        StoreHouseClient storeHouseClient = new StoreHouseClient();
        private async Task getStoreHoused()
        {
            StoreHouseLoad load = await storeHouseClient.GetStoreHouse();
            // Folds the status, null and empty checks into one condition before the same mark and
            // scroll steps the other loaders use.
            if (load.status == 1 && load.data != null && load.data.Count > 0)
            {
                int index = 0;
                foreach (var item in load.data)
                {
                    if (VisibleId > 0 && item.id == VisibleId)
                    {
                        item.visible = "true";
                        Visibleindex = index;
                    }
                    list.Add(item);
                    index++;
                }
                listView.ItemsSource = list;
                listView.ItemTemplate = new ToolListCellDataTemplateSelector("");
                index = Visibleindex - 3 > 0 ? Visibleindex - 3 : 0;
                listView.ScrollTo(list[index], ScrollToPosition.MakeVisible, false);
            }
        }
        private void onBackTapped(object sender, EventArgs args)
        {
            // The page-end analytics call and the pop run only when DelayOperate returns true for
            // this page's back key; otherwise the tap does nothing.
            if (PageUtility.DelayOperate(pageName + "back"))
            {
                UmengAnalytics.PageEnd("报价单钢厂品名库房选择页");
                Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Ends the page analytics on the hardware back button too, then leaves the actual back
        /// handling to the base page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            UmengAnalytics.PageEnd("报价单钢厂品名库房选择页");
            return base.OnBackButtonPressed();
        }

        #region 界面动画


        /// <summary>
        /// Pushes the page in from the right at normal duration; the two animation callbacks below
        /// are required by IAnimationPage and do nothing.
        /// </summary>
        public IPageAnimation PageAnimation { get; } = new PushPageAnimation()
        {
            Duration = AnimationDuration.Normal,
            Subtype = AnimationSubtype.FromRight,
        };
        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }
        #endregion
    }
}

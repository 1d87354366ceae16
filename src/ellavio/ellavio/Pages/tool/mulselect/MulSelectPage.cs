/*
 * Shows a picker list of steel mills, trade names or specifications fetched through ToolClient,
 * and sends the tapped item back through MessagingCenter before popping itself. Loading starts
 * when a SelectModel becomes the binding context. Its title chooses one of three loaders, and the
 * ids of earlier selections are passed into the trade and specification requests. Each loader
 * appends to the shared list, flags the item whose id matches the current selection, and scrolls
 * so that item shows with up to three rows above it. Search text filters that same list into
 * Searchlist. Analytics page timing starts in the constructor and ends on tap or back.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.Model.Tool;
using System.Collections.ObjectModel;
using ellavio.Logic.Tool;

using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using Plugin.Media;
using ellavio.DS.DSHelper;
using ellavio.Logic.Utility;
using ellavio.Model;
using FormsControls.Base;
using ellavio.Template;

namespace ellavio.Pages.tool.mulselect
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MulSelectPage : ContentPage, IAnimationPage
	{
        public const string pageName = "ellavio.Pages.tool.mulselect.MulSelectPage";
        /// <summary>
        /// Holds every loaded item. Searchlist holds the filtered subset, and the list view
        /// switches its ItemsSource between the two.
        /// </summary>
        ObservableCollection<object> list = new ObservableCollection<object>();
        ObservableCollection<object> Searchlist = new ObservableCollection<object>();
        /// <summary>
        /// Position in list of the item matching VisibleId; it stays 0 when nothing matches, so the
        /// scroll falls back to the first row.
        /// </summary>
        int Visibleindex;
        string title;
        /// <summary>
        /// Id of the current selection taken from the binding context; 0 means none, because the
        /// loaders only flag items when it is above 0.
        /// </summary>
        int VisibleId;

        ToolClient toolClient = new ToolClient();

        public IPageAnimation PageAnimation { get; } = new PushPageAnimation
        {
            Duration = AnimationDuration.Short,
            Subtype = AnimationSubtype.FromBottom
        };

        public MulSelectPage ()
		{
			InitializeComponent ();
            NavigationPage.SetHasNavigationBar(this, false);

            // Nothing loads in the constructor; the caller must set BindingContext afterwards for
            // this handler to fetch data.
            BindingContextChanged += MulSelectPage_BindingContextChanged;
            listView.ItemTapped += listViewItemTapped;
            listView.SeparatorColor = Color.FromRgb(243, 243, 243);
            SearchEntry.TextChanged += SearchEntry_TextChanged;

            UmengAnalytics.PageStart("建材计算器选择页");
        }

        private void MulSelectPage_BindingContextChanged(object sender, EventArgs e)
        {
            // A null context, for example when it is cleared, returns before any label or list
            // changes.
            SelectModel select = (SelectModel)this.BindingContext;
            if (select == null)
                return;
            Ltitle.Text = "选择"+select.title;
            title = select.title;

            if ("钢厂" == title)
            {
                if (select.steel != null)
                {
                    VisibleId = select.steel.id;
                }
                // The loader is not awaited, so this handler returns at once and the list fills in
                // when the request completes.
                SteelLoaded();
            }
            else if ("品名" == title)
            {
                if (select.trade != null)
                {
                    VisibleId = select.trade.id;
                }
                // The trade request needs select.steel to be set, and passes its id as a string.
                TradeLoaded(select.steel.id.ToString());
            }
            else if ("规格" == title)
            {
                SearchEntry.Placeholder = "请输入规格";
                if (select.standard != null)
                {
                    VisibleId = select.standard.id;
                }
                // The specification request needs both the steel and trade selections.
                StandardLoaded(select.steel.id.ToString(),select.trade.id.ToString());
            }
        }

        private void SearchEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            string insertText = e.NewTextValue;
            // Clearing the entry restores the full list without filtering.
            if (insertText.Length > 0)
            {
                // The same Searchlist instance is emptied and refilled on every keystroke, in the
                // original list order.
                Searchlist.Clear();
                foreach (object p in list)
                {
                    if ("钢厂" == title)
                    {
                        // IndexOf(string) is case-sensitive, so a match needs the typed text to
                        // appear exactly in the name or the pinyin field.
                        if ((((Steel)p).name.IndexOf(insertText) >= 0)||(((Steel)p).pinyin.IndexOf(insertText) >= 0))
                            Searchlist.Add(p);
                    }
                    else if ("品名" == title)
                    {
                        if ((((Trade)p).name.IndexOf(insertText) >= 0)|| (((Trade)p).pinyin.IndexOf(insertText) >= 0))
                            Searchlist.Add(p);
                    }
                    else if ("规格" == title)
                    {
                        // Specifications are matched on their content text only, with no pinyin
                        // field.
                        if (((Standard)p).content.IndexOf(insertText) >= 0)
                            Searchlist.Add(p);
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
        /// The runtime type of the selected item picks the message key, so each subscriber only
        /// receives its own kind of selection, with this page as sender.
        /// </summary>
        private void listViewItemTapped(object sender, ItemTappedEventArgs e)
        {
            if(listView.SelectedItem is Steel)
            {
                Steel selectData = (Steel)listView.SelectedItem;
                MessagingCenter.Send(this, "SendSelectSteel", selectData);
                Navigation.PopAsync(true);
            }
            else if (listView.SelectedItem is Trade)
            {
                Trade selectData = (Trade)listView.SelectedItem;
                MessagingCenter.Send(this, "SendSelectTrade", selectData);
                Navigation.PopAsync(true);
            }
            else if (listView.SelectedItem is Standard)
            {
                Standard selectData = (Standard)listView.SelectedItem;
                MessagingCenter.Send(this, "SendSelectStandard", selectData);
                Navigation.PopAsync(true);
            }

            // Timing ends on every tap, even if the selected item is none of the three types and
            // the page stays open.
            UmengAnalytics.PageEnd("建材计算器选择页");
        }

        private async Task SteelLoaded()
        {
            SteelLoad req = await toolClient.GetCumulativeSteel();
            // Only status 1 fills the list; any other status or an empty data list leaves the page
            // blank.
            if (req.status == 1)
            {
                List<Steel> steellist = req.data;
                if (steellist != null && steellist.Count > 0)
                {
                    int index = 0;
                    foreach (Steel str in steellist)
                    {
                        if (VisibleId >0 && str.id == VisibleId)
                        {
                            // The flag is the string "true", set on the fetched object itself
                            // before it is added.
                            str.visible = "true";
                            Visibleindex = index;
                        }
                        list.Add(str);
                        index++;
                    }
                    listView.ItemsSource = list;

                    // Steel and trade lists use the selector with an empty key, while
                    // specifications pass their own title.
                    listView.ItemTemplate = new ToolListCellDataTemplateSelector("");

                    // Keeps three rows above the selection when possible. For example,
                    // Visibleindex 10 scrolls to item 7, and Visibleindex 2 scrolls to item 0.
                    int scrollindex = Visibleindex - 3 > 0 ? Visibleindex - 3 : 0;
                    listView.ScrollTo(list[scrollindex], ScrollToPosition.MakeVisible, false);
                }
            }
        }
        /// <summary>
        /// Same steps as SteelLoaded, but for trade names filtered by the chosen steel id.
        /// </summary>
        private async Task TradeLoaded(string id)
        {
            TradeLoad req = await toolClient.GetCumulativeTrade(id);
            if (req.status == 1)
            {
                List<Trade> tradelist = req.data;
                if (tradelist != null && tradelist.Count > 0)
                {
                    int index = 0;
                    foreach (Trade str in tradelist)
                    {
                        if (VisibleId > 0 && str.id == VisibleId)
                        {
                            str.visible = "true";
                            Visibleindex = index;
                        }
                        list.Add(str);
                        index++;
                    }
                    listView.ItemsSource = list;
                    listView.ItemTemplate = new ToolListCellDataTemplateSelector("");

                    int scrollindex = Visibleindex - 3 > 0 ? Visibleindex - 3 : 0;
                    listView.ScrollTo(list[scrollindex], ScrollToPosition.MakeVisible, false);
                }
            }
        }
        /// <summary>
        /// Same steps again for specifications, filtered by both the steel id and the trade id.
        /// </summary>
        private async Task StandardLoaded(string stid, string tid)
        {
            StandardLoad req = await toolClient.GetCumulativeStandard(stid,tid);
            if (req.status == 1)
            {
                List<Standard> standardlist = req.data;
                if (standardlist != null && standardlist.Count > 0)
                {
                    int index = 0;
                    foreach (Standard str in standardlist)
                    {
                        if (VisibleId > 0 && str.id == VisibleId)
                        {
                            str.visible = "true";
                            Visibleindex = index;
                        }
                        list.Add(str);
                        index++;
                    }
                    listView.ItemsSource = list;
                    listView.ItemTemplate = new ToolListCellDataTemplateSelector("规格");

                    int scrollindex = Visibleindex - 3 > 0 ? Visibleindex - 3 : 0;
                    listView.ScrollTo(list[scrollindex], ScrollToPosition.MakeVisible, false);
                }
            }
        }

        

        void onBackTapped(object sender, EventArgs args)
        {
            // Pops only when DelayOperate returns true for this key and a 1000 ms interval.
            if (PageUtility.DelayOperate("ellavio.Pages.tool.mulselect.MulSelectPageback", 1000L))
            {
                UmengAnalytics.PageEnd("建材计算器选择页");
                Navigation.PopAsync(true);
            }
        }


        /// <summary>
        /// The hardware back button also ends the analytics timing, then keeps the default back
        /// behaviour.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            UmengAnalytics.PageEnd("建材计算器选择页");
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// IAnimationPage requires both animation callbacks, and this page needs no work in either.
        /// </summary>
        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }
    }
}

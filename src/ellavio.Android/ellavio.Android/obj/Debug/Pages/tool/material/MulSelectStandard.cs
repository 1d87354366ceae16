/*
 * Shows a selectable list of standards for a steel and trade chosen earlier, and passes the user's
 * pick on to the material page. Setting the binding context to a SelectModel starts the load from
 * MaterialClient into the full list. Typing in the search box swaps the list view between that
 * list and a filtered copy, and isSearch records which one is showing. A tap marks the chosen
 * item, stores it on the same model and pushes MaterialPage with that model. The static
 * isStandardRemove flag lets this page remove itself when it next appears.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.Logic.Utility;
using ellavio.Logic.Tool;
using ellavio.Model.Tool;
using ellavio.Template;
using FormsControls.Base;

namespace ellavio.Pages.tool.material
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class MulSelectStandard : ContentPage, IAnimationPage
    {

        public const string pageName = "ellavio.Pages.tool.material.MulSelectStandard";
        SelectModel model;
        /// <summary>
        /// When another part of the app sets this to true, OnAppearing clears it and pops this
        /// page.
        /// </summary>
        public static bool isStandardRemove = false;

        MaterialClient materialClient = new MaterialClient();
        ObservableCollection<Standard> list = new ObservableCollection<Standard>();
        ObservableCollection<Standard> Searchlist = new ObservableCollection<Standard>();
        /// <summary>
        /// True while the list view shows Searchlist rather than list; the tap handler reads it to
        /// know which collection to update.
        /// </summary>
        bool isSearch = false;

        public IPageAnimation PageAnimation { get; } = new PushPageAnimation
        {
            Duration = AnimationDuration.Normal,
            Subtype = AnimationSubtype.FromBottom
        };

        public MulSelectStandard()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            BindingContextChanged += MulSelectStandard_BindingContextChanged;
            listView.ItemTapped += listViewItemTapped;
            SearchEntry.TextChanged += SearchEntry_TextChanged;
			listView.SeparatorColor = Color.FromRgb(243, 243, 243);

            ellavio.DS.DSHelper.UmengAnalytics.PageStart("材质书规格选择页");
        }

        private void MulSelectStandard_BindingContextChanged(object sender, EventArgs e)
        {
            model = (SelectModel)BindingContext;
            // Loading needs steel.id and trade.id, so it waits until the context carries both.
            if (model != null && model.steel != null && model.trade != null)
            {
                standardLoaded();
            }
        }

        private void SearchEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            string NewText = e.NewTextValue;
            if (NewText.Length > 0)
            {
                Searchlist.Clear();
                foreach (Standard item in list)
                {
                    // The match is a case-sensitive substring test, so typing "GB" matches "GB/T
                    // 700" but not "gb 700".
                    if (item.content.IndexOf(NewText) >= 0)
                    {
                        Searchlist.Add(item);
                    }
                }
                this.listView.ItemsSource = Searchlist;
                isSearch = true;
            }
            else
            {
                // Clearing the search box shows the full list again, including any selection marks
                // set while filtering.
                this.listView.ItemsSource = list;
                isSearch = false;
            }
        }

        private async Task standardLoaded()
        {
            StandardLoad standardLoad = await materialClient.GetTextureStandardByType(model.type, model.steel.id, model.trade.id);
            // Items are added only when the response status is 1; any other status leaves the list
            // empty.
            if (standardLoad.status == 1)
            {
                List<Standard> datas = standardLoad.data;

                if (datas != null && datas.Count >= 0)
                {
                    foreach (Standard data in datas)
                    {
                        list.Add(data);
                    }
                    this.listView.ItemsSource = list;
                    // The template selector is set only once data has loaded, so the list view
                    // stays blank until then.
                    this.listView.ItemTemplate = new ToolListCellDataTemplateSelector("规格");
                }
            }
        }

        private void listViewItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Continues only when this check for the material page name returns true.
            if (PageUtility.OpenPageVerification("ellavio.Pages.tool.material.MaterialPage"))
            {

                // The tapped item is read from SelectedItem, and its id decides which entries are
                // marked.
                Standard selectstandard = (Standard)listView.SelectedItem;
                ObservableCollection<Standard> datas = new ObservableCollection<Standard>();
                // When no search is active, each item in list gets visible "true" only if its id
                // matches the tapped one.
                if (!isSearch)
                {
                    foreach (Standard item in list)
                    {
                        if (item.id == selectstandard.id)
                        {
                            item.visible = "true";
                        }
                        else
                        {
                            item.visible = "false";
                        }

                        datas.Add(item);
                    }
                    // The same items are moved into a new collection, which becomes the
                    // ItemsSource, so the list view rebinds every cell with the new visible
                    // values.
                    list.Clear();
                    this.listView.ItemsSource = datas;
                    list = datas;
                }
                else
                {
                    // During a search the marks are updated on the full list as well, so the
                    // selection still shows after the search box is cleared.
                    foreach (Standard item in list)
                    {
                        if (item.id == selectstandard.id)
                        {
                            item.visible = "true";
                        }
                        else
                        {
                            item.visible = "false";
                        }
                    }
                    foreach (Standard item in Searchlist)
                    {
                        if (item.id == selectstandard.id)
                        {
                            item.visible = "true";
                        }
                        else
                        {
                            item.visible = "false";
                        }

                        datas.Add(item);
                    }
                    Searchlist.Clear();
                    this.listView.ItemsSource = datas;
                    Searchlist = datas;
                }

                MaterialPage materialPage = new MaterialPage();
                // MaterialPage gets the same SelectModel with the chosen standard added.
                model.standard = selectstandard;
                materialPage.BindingContext = model;
                this.Navigation.PushAsync(materialPage);
            }
        }

        void onBackTapped(object sender, EventArgs args)
        {
			// Pops only when DelayOperate returns true for this page's name plus "back" with 1000,
			// and logs the page end first.
			if (PageUtility.DelayOperate(ellavio.Pages.tool.material.MulSelectStandard.pageName + "back", 1000))
			{
				ellavio.DS.DSHelper.UmengAnalytics.PageEnd("材质书规格选择页");
				Navigation.PopAsync();
			}
        }

        protected override bool OnBackButtonPressed()
        {
            // Logs the page end before the default back handling runs.
            ellavio.DS.DSHelper.UmengAnalytics.PageEnd("材质书规格选择页");
            return base.OnBackButtonPressed();
        }

        protected override void OnAppearing()
        {
            if (isStandardRemove)
            {
                // The flag is cleared before popping, so the self-removal happens once.
                isStandardRemove = false;
                this.Navigation.PopAsync(false);
            }
            base.OnAppearing();
        }

        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }

    }
}

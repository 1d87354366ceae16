/*
 * Shows a searchable list of steel items for one numeric type, lets the user pick one, and then
 * opens MulSelectTrade with that choice. Setting BindingContext to an int starts the load:
 * SteelLoaded fetches items through MaterialClient, appends them to list and binds them to
 * listView. Each keystroke in SearchEntry re-filters list into Searchlist and switches ItemsSource
 * between the two, with isSearch recording which one is on screen. A tap reads isSearch to decide
 * which collection to rebuild with the chosen item flagged, then pushes the next page.
 */
namespace ellavio.Pages.tool.material {
    using System;
    using System.Collections.ObjectModel;
    using System.Collections.Generic;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Pages\\tool\\material\\MulSelectSteel.xaml")]
    [global::Xamarin.Forms.Xaml.XamlCompilation(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public class MulSelectSteel : global::Xamarin.Forms.ContentPage, global::FormsControls.Base.IAnimationPage {
        /// <summary>
        /// Passed with 1000 to DelayOperate in onBackTapped, which decides whether the back tap may
        /// pop the page.
        /// </summary>
        public const string pageName = "ellavio.Pages.tool.material.MulSelectSteel";
        
        /// <summary>
        /// Copied from BindingContext; passed to the fetch and again in the SelectModel for the
        /// next page.
        /// </summary>
        private int type;
        
        private global::ellavio.Logic.Tool.MaterialClient materialClient;
        
        private global::System.Collections.ObjectModel.ObservableCollection<global::ellavio.Model.Tool.Steel> list;
        
        /// <summary>
        /// Filtered subset of list, rebuilt from scratch on each non-empty search text.
        /// </summary>
        private global::System.Collections.ObjectModel.ObservableCollection<global::ellavio.Model.Tool.Steel> Searchlist;
        
        /// <summary>
        /// True while Searchlist is bound, so the tap handler knows which collection the selected
        /// row came from.
        /// </summary>
        private bool isSearch;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private global::Xamarin.Forms.Label title;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private global::Xamarin.Forms.Entry SearchEntry;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private global::Xamarin.Forms.ListView listView;
        
        public global::FormsControls.Base.IPageAnimation PageAnimation {
            get;
        }
        
        public MulSelectSteel() {
            this.materialClient = new global::ellavio.Logic.Tool.MaterialClient();
            this.list = new global::System.Collections.ObjectModel.ObservableCollection<global::ellavio.Model.Tool.Steel>();
            this.Searchlist = new global::System.Collections.ObjectModel.ObservableCollection<global::ellavio.Model.Tool.Steel>();
            global::FormsControls.Base.PushPageAnimation _tmp = new global::FormsControls.Base.PushPageAnimation();
            ((global::FormsControls.Base.PageAnimation)(_tmp)).Duration = global::FormsControls.Base.AnimationDuration.Medium;
            ((global::FormsControls.Base.PageAnimation)(_tmp)).Subtype = global::FormsControls.Base.AnimationSubtype.FromBottom;
            this.PageAnimation = _tmp;
            // Handlers are attached only after this call because listView and SearchEntry are
            // assigned inside it.
            this.InitializeComponent();
            global::Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            this.BindingContextChanged += new global::System.EventHandler(this.MulSelectSteel_BindingContextChanged);
            this.listView.ItemTapped += new global::System.EventHandler<global::Xamarin.Forms.ItemTappedEventArgs>(this.listViewItemTapped);
            this.SearchEntry.TextChanged += new global::System.EventHandler<global::Xamarin.Forms.TextChangedEventArgs>(this.SearchEntry_TextChanged);
            this.listView.SeparatorColor = global::Xamarin.Forms.Color.FromRgb(243, 243, 243);
            ellavio.DS.DSHelper.UmengAnalytics.PageStart("材质书钢厂选择页");
        }
        
        private void MulSelectSteel_BindingContextChanged(object sender, global::System.EventArgs e) {
			// BindingContext must be a boxed int; a null or another type makes this cast throw. A
			// type of zero or below loads nothing.
			type = (int)this.BindingContext;
			if(type>0)
			{
               SteelLoaded(type);
			}
        }
        
        private void SearchEntry_TextChanged(object sender, global::Xamarin.Forms.TextChangedEventArgs e) {
		    string text = e.NewTextValue;
			if(text.Length>0)
			{
				
				// Cleared first so each keystroke filters the full list again instead of narrowing
				// the previous result.
				this.Searchlist.Clear();
				foreach(ellavio.Model.Tool.Steel steel in list)
				{
                   // Plain substring match on either field, so an item whose pinyin contains the
                   // text is kept even when its name does not.
                   if(steel.name.IndexOf(text)>=0||steel.pinyin.IndexOf(text)>=0)
                   {
					   this.Searchlist.Add(steel);
				   }
		        }
				this.listView.ItemsSource = Searchlist;
				isSearch = true;
			}
			else{
                // Empty text restores the full list.
                this.listView.ItemsSource = list;
				isSearch = false;
			}
        }
        
        /// <summary>
        /// Runs only when status is 1; items are appended without clearing list, so a second
        /// positive BindingContext adds them again.
        /// </summary>
        private async global::System.Threading.Tasks.Task SteelLoaded(int type) {
            ellavio.Model.Tool.SteelLoad result = await this.materialClient.GetOfferSteelByType(type);
			if(result.status == 1)
			{
				System.Collections.Generic.List<ellavio.Model.Tool.Steel> source = result.data;
				if(source != null && source.Count >= 0)
				{
					
					foreach(ellavio.Model.Tool.Steel steel in source)
					{
						this.list.Add(steel);
					}
					this.listView.ItemsSource = list;
					this.listView.ItemTemplate =  new ellavio.Template.ToolListCellDataTemplateSelector("");
				}
			}
        }
        
        private void listViewItemTapped(object sender, global::Xamarin.Forms.ItemTappedEventArgs e) {
			// When this check fails, the tap does nothing: no item is flagged and no page opens.
			if(ellavio.Logic.Utility.PageUtility.OpenPageVerification("ellavio.Pages.tool.material.MulSelectTrade"))
			{
				ellavio.Model.Tool.Steel steel = (ellavio.Model.Tool.Steel) listView.SelectedItem;
				ObservableCollection<ellavio.Model.Tool.Steel> newlist = new ObservableCollection<ellavio.Model.Tool.Steel>();
				// Each item's visible flag is set, "true" only for ids equal to the tapped one,
				// and the items are copied into a new collection. Binding that new collection
				// makes the ListView rebuild its rows.
				if(isSearch == false)
				{
				   foreach(ellavio.Model.Tool.Steel temp in list)
				   {
					   if(temp.id == steel.id)
					   {
						    temp.visible = "true"; 
					   }
					   else{
						   temp.visible = "false"; 
					   }
					   newlist.Add(temp);
				   }
				   // Empties the old collection object only; the items live on in newlist, which
				   // then becomes list.
				   list.Clear();
				   this.listView.ItemsSource = newlist;
				   list = newlist;
				}
				else{
					// list is flagged too, so clearing the search later shows the same single item
					// marked; only Searchlist is copied and rebound.
					foreach(ellavio.Model.Tool.Steel temp in list)
				    {
					   if(temp.id == steel.id)
					   {
						    temp.visible = "true"; 
					   }
					   else{
						   temp.visible = "false"; 
					   }
				    }
					foreach(ellavio.Model.Tool.Steel temp in Searchlist)
				    {
					   if(temp.id == steel.id)
					   {
						    temp.visible = "true"; 
					   }
					   else{
						   temp.visible = "false"; 
					   }
					   newlist.Add(temp);
				    }
				   Searchlist.Clear();
				   this.listView.ItemsSource = newlist;
				   Searchlist = newlist;
				}
				// The next page gets the type and the chosen steel through its BindingContext;
				// this page stays on the navigation stack.
				ellavio.Model.Tool.SelectModel data = new ellavio.Model.Tool.SelectModel();
				data.type=type;
				data.steel = steel;
				var page = new MulSelectTrade();
				page.BindingContext = data;
				this.Navigation.PushAsync(page);
				
			}
		 }
        
        /// <summary>
        /// Bound to the tap recognizer on the back-image container built in InitializeComponent.
        /// </summary>
        private void onBackTapped(object sender, global::System.EventArgs args) {
            if(ellavio.Logic.Utility.PageUtility.DelayOperate(pageName, 1000))
			{
				ellavio.DS.DSHelper.UmengAnalytics.PageEnd("材质书钢厂选择页");
				this.Navigation.PopAsync(true);
			}
        }
        
        /// <summary>
        /// Hardware back records the page end with no delay check.
        /// </summary>
        protected override bool OnBackButtonPressed() {
			ellavio.DS.DSHelper.UmengAnalytics.PageEnd("材质书钢厂选择页");
            return base.OnBackButtonPressed();
        }
        
        public void OnAnimationStarted(bool isPopAnimation) {
        }
        
        public void OnAnimationFinished(bool isPopAnimation) {
        }
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private void InitializeComponent() {
            if (global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider != null && global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider(this.GetType()) != null )
            {
                this.__InitComponentRuntime();
                return;
            }
            global::Xamarin.Forms.OnPlatform<global::Xamarin.Forms.Thickness> w_0 = new global::Xamarin.Forms.OnPlatform<global::Xamarin.Forms.Thickness>();
            global::Xamarin.Forms.TapGestureRecognizer w_1 = new global::Xamarin.Forms.TapGestureRecognizer();
            global::Xamarin.Forms.Image w_2 = new global::Xamarin.Forms.Image();
            global::Xamarin.Forms.StackLayout w_3 = new global::Xamarin.Forms.StackLayout();
            global::Xamarin.Forms.Label w_4 = new global::Xamarin.Forms.Label();
            global::Xamarin.Forms.StackLayout w_5 = new global::Xamarin.Forms.StackLayout();
            global::Xamarin.Forms.AbsoluteLayout w_6 = new global::Xamarin.Forms.AbsoluteLayout();
            global::Xamarin.Forms.StackLayout w_7 = new global::Xamarin.Forms.StackLayout();
            global::Xamarin.Forms.Image w_8 = new global::Xamarin.Forms.Image();
            global::Xamarin.Forms.StackLayout w_9 = new global::Xamarin.Forms.StackLayout();
            global::Xamarin.Forms.Entry w_10 = new global::Xamarin.Forms.Entry();
            global::Xamarin.Forms.StackLayout w_11 = new global::Xamarin.Forms.StackLayout();
            global::Xamarin.Forms.StackLayout w_12 = new global::Xamarin.Forms.StackLayout();
            global::Xamarin.Forms.ListView w_13 = new global::Xamarin.Forms.ListView();
            global::Xamarin.Forms.StackLayout w_14 = new global::Xamarin.Forms.StackLayout();
            global::ellavio.Pages.tool.material.MulSelectSteel w_15 = this;
            global::Xamarin.Forms.Internals.NameScope nameScope = new global::Xamarin.Forms.Internals.NameScope();
            global::Xamarin.Forms.Internals.NameScope.SetNameScope (w_15, nameScope);
            global::Xamarin.Forms.Internals.NameScope.SetNameScope (w_14, nameScope);
            global::Xamarin.Forms.Internals.NameScope.SetNameScope (w_7, nameScope);
            global::Xamarin.Forms.Internals.NameScope.SetNameScope (w_6, nameScope);
            global::Xamarin.Forms.Internals.NameScope.SetNameScope (w_3, nameScope);
            global::Xamarin.Forms.Internals.NameScope.SetNameScope (w_1, nameScope);
            global::Xamarin.Forms.Internals.NameScope.SetNameScope (w_2, nameScope);
            global::Xamarin.Forms.Internals.NameScope.SetNameScope (w_5, nameScope);
            global::Xamarin.Forms.Internals.NameScope.SetNameScope (w_4, nameScope); nameScope.RegisterName ("title", w_4);
            global::Xamarin.Forms.Internals.NameScope.SetNameScope (w_12, nameScope);
            global::Xamarin.Forms.Internals.NameScope.SetNameScope (w_11, nameScope);
            global::Xamarin.Forms.Internals.NameScope.SetNameScope (w_9, nameScope);
            global::Xamarin.Forms.Internals.NameScope.SetNameScope (w_8, nameScope);
            global::Xamarin.Forms.Internals.NameScope.SetNameScope (w_10, nameScope); nameScope.RegisterName ("SearchEntry", w_10);
            global::Xamarin.Forms.Internals.NameScope.SetNameScope (w_13, nameScope); nameScope.RegisterName ("listView", w_13);
            this.title = w_4;
            this.SearchEntry = w_10;
            this.listView = w_13;
            this.SetValue(global::Xamarin.Forms.VisualElement.BackgroundColorProperty, new global::Xamarin.Forms.Color(0.9725490212440491, 0.9725490212440491, 0.9725490212440491, 1.0));
            w_0.iOS = new global::Xamarin.Forms.Thickness(0.0, 20, 0.0, 0.0);
            w_0.Android = new global::Xamarin.Forms.Thickness(0.0, 0.0, 0.0, 0.0);
            this.SetValue(global::Xamarin.Forms.Page.PaddingProperty, (global::Xamarin.Forms.Thickness)w_0);
            w_14.SetValue(global::Xamarin.Forms.StackLayout.OrientationProperty, global::Xamarin.Forms.StackOrientation.Vertical);
            w_14.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.FillAndExpand);
            w_14.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.FillAndExpand);
            w_14.SetValue(global::Xamarin.Forms.StackLayout.SpacingProperty, 0.0);
            w_7.SetValue(global::Xamarin.Forms.VisualElement.BackgroundColorProperty, new global::Xamarin.Forms.Color(0.29411765933036804, 0.7568627595901489, 0.8235294222831726, 1.0));
            w_7.SetValue(global::Xamarin.Forms.StackLayout.SpacingProperty, 0.0);
            w_3.SetValue(global::Xamarin.Forms.Layout.PaddingProperty, new global::Xamarin.Forms.Thickness(10.0, 7.0));
            w_3.SetValue(global::Xamarin.Forms.AbsoluteLayout.LayoutFlagsProperty, global::Xamarin.Forms.AbsoluteLayoutFlags.PositionProportional);
            w_3.SetValue(global::Xamarin.Forms.AbsoluteLayout.LayoutBoundsProperty, new global::Xamarin.Forms.Rectangle(0.0, 0.5, -1.0, -1.0));
            w_1.Tapped += new global::System.EventHandler(this.onBackTapped);
            ((global::Xamarin.Forms.View)(w_3)).GestureRecognizers.Add(w_1);
            w_2.SetValue(global::Xamarin.Forms.Image.SourceProperty, new global::Xamarin.Forms.ImageSourceConverter().ConvertFromInvariantString("back.png"));
            w_2.SetValue(global::Xamarin.Forms.VisualElement.WidthRequestProperty, 18.0);
            ((global::Xamarin.Forms.Layout<global::Xamarin.Forms.View>)(w_3)).Children.Add (w_2);
            ((global::Xamarin.Forms.Layout<global::Xamarin.Forms.View>)(w_6)).Children.Add (w_3);
            w_5.SetValue(global::Xamarin.Forms.Layout.PaddingProperty, new global::Xamarin.Forms.Thickness(10.0, 7.0));
            w_5.SetValue(global::Xamarin.Forms.AbsoluteLayout.LayoutBoundsProperty, new global::Xamarin.Forms.Rectangle(0.5, 0.5, 0.5, 1.0));
            w_5.SetValue(global::Xamarin.Forms.AbsoluteLayout.LayoutFlagsProperty, global::Xamarin.Forms.AbsoluteLayoutFlags.All);
            w_4.SetValue(global::Xamarin.Forms.Label.TextProperty, "选择钢厂");
            w_4.SetValue(global::Xamarin.Forms.Label.TextColorProperty, global::Xamarin.Forms.Color.White);
            w_4.SetValue(global::Xamarin.Forms.Label.FontSizeProperty, new global::Xamarin.Forms.FontSizeConverter().ConvertFromInvariantString("Medium"));
            w_4.SetValue(global::Xamarin.Forms.Label.XAlignProperty, global::Xamarin.Forms.TextAlignment.Center);
            ((global::Xamarin.Forms.Layout<global::Xamarin.Forms.View>)(w_5)).Children.Add (w_4);
            ((global::Xamarin.Forms.Layout<global::Xamarin.Forms.View>)(w_6)).Children.Add (w_5);
            ((global::Xamarin.Forms.Layout<global::Xamarin.Forms.View>)(w_7)).Children.Add (w_6);
            ((global::Xamarin.Forms.Layout<global::Xamarin.Forms.View>)(w_14)).Children.Add (w_7);
            w_12.SetValue(global::Xamarin.Forms.StackLayout.SpacingProperty, 0.0);
            w_12.SetValue(global::Xamarin.Forms.Layout.PaddingProperty, new global::Xamarin.Forms.Thickness(10.0, 0.0));
            w_12.SetValue(global::Xamarin.Forms.VisualElement.BackgroundColorProperty, new global::Xamarin.Forms.Color(0.9529411792755127, 0.9529411792755127, 0.9529411792755127, 1.0));
            w_12.SetValue(global::Xamarin.Forms.StackLayout.OrientationProperty, global::Xamarin.Forms.StackOrientation.Horizontal);
            w_11.SetValue(global::Xamarin.Forms.VisualElement.BackgroundColorProperty, global::Xamarin.Forms.Color.White);
            w_11.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.FillAndExpand);
            w_11.SetValue(global::Xamarin.Forms.StackLayout.OrientationProperty, global::Xamarin.Forms.StackOrientation.Horizontal);
            w_11.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(0.0, 4.0));
            w_11.SetValue(global::Xamarin.Forms.StackLayout.SpacingProperty, 0.0);
            w_9.SetValue(global::Xamarin.Forms.VisualElement.BackgroundColorProperty, global::Xamarin.Forms.Color.White);
            w_9.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.End);
            w_9.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.CenterAndExpand);
            w_9.SetValue(global::Xamarin.Forms.Layout.PaddingProperty, new global::Xamarin.Forms.Thickness(10.0));
            w_8.SetValue(global::Xamarin.Forms.Image.SourceProperty, new global::Xamarin.Forms.ImageSourceConverter().ConvertFromInvariantString("search.png"));
            w_8.SetValue(global::Xamarin.Forms.VisualElement.WidthRequestProperty, 16.0);
            ((global::Xamarin.Forms.Layout<global::Xamarin.Forms.View>)(w_9)).Children.Add (w_8);
            ((global::Xamarin.Forms.Layout<global::Xamarin.Forms.View>)(w_11)).Children.Add (w_9);
            w_10.SetValue(global::Xamarin.Forms.Entry.PlaceholderColorProperty, new global::Xamarin.Forms.Color(0.501960813999176, 0.501960813999176, 0.501960813999176, 1.0));
            w_10.SetValue(global::Xamarin.Forms.Entry.PlaceholderProperty, "输入中文名称或拼音");
            w_10.SetValue(global::Xamarin.Forms.Entry.FontSizeProperty, new global::Xamarin.Forms.FontSizeConverter().ConvertFromInvariantString("12"));
            w_10.SetValue(global::Xamarin.Forms.Entry.TextColorProperty, new global::Xamarin.Forms.Color(0.3607843220233917, 0.3607843220233917, 0.3607843220233917, 1.0));
            w_10.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.FillAndExpand);
            ((global::Xamarin.Forms.Layout<global::Xamarin.Forms.View>)(w_11)).Children.Add (w_10);
            ((global::Xamarin.Forms.Layout<global::Xamarin.Forms.View>)(w_12)).Children.Add (w_11);
            ((global::Xamarin.Forms.Layout<global::Xamarin.Forms.View>)(w_14)).Children.Add (w_12);
            w_13.SetValue(global::Xamarin.Forms.ListView.SeparatorVisibilityProperty, global::Xamarin.Forms.SeparatorVisibility.None);
            ((global::Xamarin.Forms.Layout<global::Xamarin.Forms.View>)(w_14)).Children.Add (w_13);
            this.SetValue(global::Xamarin.Forms.ContentPage.ContentProperty, w_14);
        }
        
        /// <summary>
        /// On this path the three named fields are found by name, since the in-code path that
        /// assigns them directly is skipped.
        /// </summary>
        private void __InitComponentRuntime() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::ellavio.Pages.tool.material.MulSelectSteel));
            this.title = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "title");
            this.SearchEntry = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "SearchEntry");
            this.listView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ListView>(this, "listView");
        }
    }
}

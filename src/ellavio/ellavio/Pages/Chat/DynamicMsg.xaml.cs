/*
 * Shows a list of dynamic messages passed in as the binding context, opens each tapped one in a
 * detail page, and closes itself once every item has been opened. The constructor sets a push
 * animation from the bottom and hides the navigation bar. Setting BindingContext copies its items
 * into an observable collection that backs the list view. Tapping an item removes it and sets a
 * flag, so that OnAppearing, run on return from the detail page, pops this page once the list is
 * empty.
 */
namespace ellavio.Pages.Chat {
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class DynamicMsg : global::Xamarin.Forms.ContentPage, global::FormsControls.Base.IAnimationPage {
        
        public const string pageName = "ellavio.Pages.Chat.DynamicMsg";
        
        private global::System.Collections.ObjectModel.ObservableCollection<ellavio.Model.Dynamic.DynamicInfo> list;
        
        /// <summary>
        /// Set only after an item has been opened, so that a list that starts out empty does not
        /// close the page the first time it appears.
        /// </summary>
        private bool IsCloseEnable;

        public FormsControls.Base.IPageAnimation PageAnimation { get; }

        public DynamicMsg() {
            list = new global::System.Collections.ObjectModel.ObservableCollection<ellavio.Model.Dynamic.DynamicInfo>();
            var animation = new FormsControls.Base.PushPageAnimation();
            animation.Duration = FormsControls.Base.AnimationDuration.Medium;
            animation.Subtype = FormsControls.Base.AnimationSubtype.FromBottom;
            PageAnimation = animation;
            
            InitializeComponent();
            
            global::Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            
            this.BindingContextChanged += DynamicMsg_BindingContextChanged;
            ellavio.DS.DSHelper.UmengAnalytics.PageStart("动态消息页");
        }
        
        private void DynamicMsg_BindingContextChanged(object sender, System.EventArgs e)
        {
            // BindingContext must be a List of DynamicInfo or null; a value of any other type
            // makes this cast throw.
            System.Collections.Generic.List<ellavio.Model.Dynamic.DynamicInfo> mList = ((System.Collections.Generic.List<ellavio.Model.Dynamic.DynamicInfo>)BindingContext);
            if (mList == null)
            {
                return;
            }
            foreach (var item in mList)
            {
                list.Add(item);
            }
            listView.ItemsSource = list;
            listView.ItemTemplate = new global::Xamarin.Forms.DataTemplate(() => { 
                return new ellavio.Pages.Dynamic.Listcell.InteractMsgCell();
            });
            listView.ItemTapped += ListView_ItemTapped;
        }
        
        void ListView_ItemTapped(object sender, global::Xamarin.Forms.ItemTappedEventArgs e)
        {
            if (ellavio.Logic.Utility.PageUtility.OpenPageVerification("ellavio.Pages.Dynamic.DynamicMsgDetail"))
            {
                // The item is read before the selection is cleared, and clearing it lets the same
                // row be tapped again later.
                var mInfo = ((ellavio.Model.Dynamic.DynamicInfo)listView.SelectedItem);
                listView.SelectedItem = null;
                ellavio.Pages.Dynamic.DynamicMsgDetail page = new ellavio.Pages.Dynamic.DynamicMsgDetail();
                page.BindingContext = mInfo;
                Navigation.PushAsync(page);
                // The item is removed right after the detail page is pushed, so the list is
                // already shorter when this page reappears.
                list.Remove(mInfo);
                IsCloseEnable = true;
            }
        }

        /// <summary>
        /// Maps each public property name to the string form of its value, so an object with Id = 5
        /// becomes {"Id":"5"}.
        /// </summary>
        Newtonsoft.Json.Linq.JObject ObjectToJson(object obj)
        {
            Newtonsoft.Json.Linq.JObject jsonObj = new Newtonsoft.Json.Linq.JObject();
            var pros = obj.GetType().GetProperties();
            foreach (var item in pros)
            {
                jsonObj.Add(item.Name, item.GetValue(obj).ToString());
            }
            return jsonObj;
        }
        
        protected override void OnAppearing() {
            base.OnAppearing();
            // With two items, opening both leaves the list empty, so returning from the second
            // detail page pops this page without animation.
            if (IsCloseEnable && list.Count == 0)
            {
                ellavio.DS.DSHelper.UmengAnalytics.PageEnd("动态消息页");
                Navigation.PopAsync(false);
            }
        }
        
        void onBackTapped(object sender, System.EventArgs args)
        {
            ellavio.DS.DSHelper.UmengAnalytics.PageEnd("动态消息页");
            Navigation.PopAsync(true);
        }
        
        void onClearTapped(object sender, System.EventArgs args)
        {
            if (list != null)
            {
                // Clearing does not close the page at once, but if an item was already opened, the
                // next OnAppearing pops it.
                list.Clear();
            }
        }
        
        protected override bool OnBackButtonPressed()
        {
            ellavio.DS.DSHelper.UmengAnalytics.PageEnd("动态消息页");
            // Ends the analytics page record before the base class handles the hardware back
            // button.
            return base.OnBackButtonPressed();
        }

        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }
    }
}

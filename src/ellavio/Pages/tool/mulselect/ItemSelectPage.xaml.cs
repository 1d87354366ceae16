/*
 * Shows a list of choices passed in through the binding context and sends the tapped item back
 * through MessagingCenter, then pops the page. When the binding context is set, the header, list
 * source and cell template are filled in and the list scrolls to near the preselected index. The
 * stored title then decides which message name the tap uses. Page-end analytics are recorded on
 * each way of leaving the page.
 */
using System;
using FormsControls.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.DS.DSHelper;
using ellavio.Logic.Utility;
using ellavio.Template;
using ellavio.Model.Tool;

namespace ellavio.Pages.tool.mulselect
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemSelectPage : ContentPage, IAnimationPage
    {
        public const string pageName = "ellavio.Pages.tool.mulselect.ItemSelectPage";
        private string title;
        private int VisibleIndex;

        public IPageAnimation PageAnimation { get; }

        /// <summary>
        /// Subscribers must listen for these message names with this page as the sender type.
        /// </summary>
        public const string SendItemSelect = "SendItemSelect";

        public const string SendKValueSelect = "SendKValueSelect";

        public ItemSelectPage()
        {
            PageAnimation = new PushPageAnimation()
            {
                Duration = AnimationDuration.Medium,
                Subtype = AnimationSubtype.FromBottom
            };

            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            this.BindingContextChanged += ItemSelectPage_BindingContextChanged;
            UmengAnalytics.PageStart("板材型材管材属性选择页");
        }

        private void ItemSelectPage_BindingContextChanged(object sender, EventArgs e)
        {
            var context = (ItemSelectModel)BindingContext;
            if (context != null)
            {
                Ltitle.Text = "选择" + context.title;
                // Kept so the tap handler can choose the message without reading the binding
                // context again.
                title = context.title;
                //添加itemTapped事件 
                listView.ItemTapped += listViewItemTapped;
                listView.SeparatorColor = Color.FromRgb(243, 243, 243);
                listView.ItemsSource = context.list;
                listView.ItemTemplate = new ToolListCellDataTemplateSelector("");
                // Scrolls to three rows above the preselected index, clamped at 0: index 5 scrolls
                // to item 2, and index 2 scrolls to item 0. The list must hold at least
                // visibleIndex + 1 items.
                int visibleIndex = context.index - 3 > 0 ? context.index - 3 : 0;
                listView.ScrollTo(context.list[visibleIndex], ScrollToPosition.MakeVisible, false);
            }
        }

        private void listViewItemTapped(object sender, ItemTappedEventArgs e)
        {
            var info = (ItemSelect)listView.SelectedItem;

            // Only a title equal to this literal sends the K-value message; any other title sends
            // the general one.
            if (title == "K值")
            {
                //发送K值选中值消息
                MessagingCenter.Send(this, SendKValueSelect, info);
            }
            else
            {
                //发送选中值消息
                MessagingCenter.Send(this, SendItemSelect, info);
            }

            UmengAnalytics.PageEnd("板材型材管材属性选择页");
            Navigation.PopAsync();
        }

        void onBackTapped(object sender, EventArgs args)
        {
            // Pops only when the delay check for this key and 1000 returns true.
            if (PageUtility.DelayOperate("ellavio.Pages.tool.mulselect.ItemSelectPageback", 1000))
            {
                UmengAnalytics.PageEnd("板材型材管材属性选择页");
                this.Navigation.PopAsync();
            }
        }

        protected override bool OnBackButtonPressed()
        {
            UmengAnalytics.PageEnd("板材型材管材属性选择页");
            // The base call performs the actual back navigation.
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

/*
 * A searchable picker page for circles. The constructor subscribes to two MessagingCenter
 * messages, shows a loading dialog and binds the list view to circleList. A
 * "GetCircleListComplated" message with status 1 stores the full set in allCircleList, and typing
 * then filters that set into circleList by substring match. An "AddCircleComplated" message, the
 * back tap or the hardware back button each end the analytics page span, remove both subscriptions
 * and pop the page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ellavio.Logic;
using ellavio.Logic.Api;
using ellavio.Model.Server;
using ellavio.Model;
using System.Collections.ObjectModel;
using FormsControls.Base;
using ellavio.Pages.My.ListCell;

namespace ellavio.Pages.My
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyCoterieSearch : ContentPage, IAnimationPage
    {
        //这句话当新建页面时一定要修改
        public const string pageName = "ellavio.Pages.My.MyCoterieSearch";
        /// <summary>
        /// 圈子数据
        /// </summary>
        ObservableCollection<ServerCircle> circleList;
        /// <summary>
        /// 全部数据
        /// </summary>
        ObservableCollection<ServerCircle> allCircleList;
        /// <summary>
        /// Guards back_Tapped so repeated taps end the page and pop it only once; it is never reset
        /// to false.
        /// </summary>
        bool flag;
        public IPageAnimation PageAnimation { get; }
        public MyCoterieSearch()
        {
            circleList = new ObservableCollection<ServerCircle>();
            allCircleList = new ObservableCollection<ServerCircle>();
            PageAnimation = new FadePageAnimation
            {
                Duration = AnimationDuration.Medium
            };
            InitializeComponent();


            NavigationPage.SetHasNavigationBar(this, false);


            MessagingCenter.Subscribe<CircleClient, ellavio.Model.Server.SearchCircle>(this, "GetCircleListComplated", this.GetCircleListed);

            MessagingCenter.Subscribe<DefaultCell, ServerCircle>(this, "AddCircleComplated", this.AddCircleed);

            flag = false;

            // The list view shows circleList, which starts empty and is refilled in place by
            // searchText_TextChanged.
            circlelist.ItemsSource = circleList;
            circlelist.ItemTemplate = new Template.CircleListCellDataTemplateSelector();



            // Hidden only in GetCircleListed, whatever status that message carries.
            Acr.UserDialogs.UserDialogs.Instance.ShowLoading("数据加载中", null);


            DS.DSHelper.UmengAnalytics.PageStart("圈子选择页");

            circlelist.ItemSelected += (object sender, SelectedItemChangedEventArgs e) =>
            {
                // Clearing the selection keeps the row from staying highlighted, so the same row
                // can be selected again.
                circlelist.SelectedItem = null;// 清除选中行item
            };
        }

        private void AddCircleed(DefaultCell arg1, ServerCircle arg2)
        {
            //已加圈子
            CancelListening();

            DS.DSHelper.UmengAnalytics.PageEnd("圈子选择页");

            Navigation.PopAsync();
        }

        private void GetCircleListed(CircleClient arg1, ellavio.Model.Server.SearchCircle arg2)
        {
            Acr.UserDialogs.UserDialogs.Instance.HideLoading();

            // Any other status leaves allCircleList as the empty collection from the constructor,
            // so every search shows only the not-found row.
            if (arg2.status == 1)
            {
                allCircleList = arg2.circleList;
            }
        }




        private void back_Tapped(object sender, EventArgs e)
        {
            if (flag)
            {
                return;
            }
            flag = true;
            DS.DSHelper.UmengAnalytics.PageEnd("圈子选择页");
            CancelListening();
            Navigation.PopAsync();
        }


        protected override bool OnBackButtonPressed()
        {

            // Unlike back_Tapped, this path does not check or set flag.
            DS.DSHelper.UmengAnalytics.PageEnd("圈子选择页");
            CancelListening();

            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// 移除事件监听
        /// </summary>
        private void CancelListening()
        {
            MessagingCenter.Unsubscribe<CircleClient, SearchCircle>(this, "GetCircleListComplated");
            MessagingCenter.Unsubscribe<DefaultCell, ServerCircle>(this, "AddCircleComplated");
        }





        private void searchText_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Empty or whitespace-only text empties the results and hides the clear button.
            if (string.IsNullOrEmpty(searchText.Text) || string.IsNullOrEmpty(searchText.Text.Trim()))
            {
                circleList.Clear();
                cclear.IsVisible = false;
                return;
            }
            else
            {
                cclear.IsVisible = true;
            }

            if (circleList != null)
            {
                circleList.Clear();
            }
            for (int i = 0; i < allCircleList.Count; i++)
            {
                // Matching uses the untrimmed text and a case-sensitive IndexOf on name, pinyin
                // and zimu. For example, "ab" matches a circle named "xaby", but "ab " with a
                // trailing space matches only fields that contain that space.
                if (allCircleList[i].name.IndexOf(searchText.Text) != -1 ||
                    allCircleList[i].pinyin.IndexOf(searchText.Text) != -1 ||
                    allCircleList[i].zimu.IndexOf(searchText.Text) != -1)
                {
                    circleList.Add(allCircleList[i]);
                }
            }
            // With no match, a placeholder circle with id 0 and a message as its name is added, so
            // the list shows that message rather than staying empty.
            if (circleList.Count == 0)
            {
                circleList.Add(
                    new ServerCircle()
                    {
                        name = "没有找到您要搜索的内容",
                        id = 0,
                    }
                    );
            }
            
        }

        private void searchText_Focused(object sender, FocusEventArgs e)
        {
            if (string.IsNullOrEmpty(searchText.Text) || string.IsNullOrEmpty(searchText.Text.Trim()))
            {
                cclear.IsVisible = false;
                return;
            }
            else
            {
                cclear.IsVisible = true;
            }
        }

        private void searchText_Unfocused(object sender, FocusEventArgs e)
        {
            // Hides the clear button whenever focus leaves, even if text remains.
            cclear.IsVisible = false;
        }


        private void circleclear_Tapped(object sender, EventArgs e)
        {
            // Setting the text raises TextChanged, which empties the results and hides the clear
            // button.
            searchText.Text = "";
        }

        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }
    }
}

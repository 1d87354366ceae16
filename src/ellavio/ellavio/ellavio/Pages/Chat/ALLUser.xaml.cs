/*
 * Shows a chat group's members and loads them a page at a time from the circle API. Setting the
 * binding context to a ChatGroup starts the first load. That load replaces the list and saves a
 * changed member count. When the last row appears, or the search text changes, the next page is
 * fetched and appended, with the trimmed search text as a filter. Leaving by the back tap, the
 * hardware back button or the close-group message ends page tracking and unsubscribes from that
 * message.
 */
using Acr.UserDialogs;
using FormsControls.Base;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.DS.DSHelper;
using ellavio.Logic.Api;
using ellavio.Logic.Chat;
using ellavio.Logic.Utility;
using ellavio.Model.Chat;
using ellavio.Model.DB;
using ellavio.Model.Server;

namespace ellavio.Pages.Chat
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ALLUser : ContentPage, IAnimationPage
    {
        public IPageAnimation PageAnimation { get; }
        public const string pageName = "ellavio.Pages.Chat.ALLUser";
        /// <summary>
        /// One-based page number sent as the "page" query value.
        /// </summary>
        private int pageindex = 1;
        /// <summary>
        /// Raised on every search text change so that responses to older requests can be recognised
        /// and dropped.
        /// </summary>
        private int searchVersion = 0;
        /// <summary>
        /// InitAsync replaces this collection and rebinds it, searchUserList appends to it, and a
        /// search change clears it.
        /// </summary>
        private ObservableCollection<ServerUser> ulist = new ObservableCollection<ServerUser>();
        private ChatGroup g;
        public ALLUser()
        {
            var pageAnimation = new PushPageAnimation();
            pageAnimation.Duration = AnimationDuration.Normal;
            pageAnimation.Subtype = AnimationSubtype.FromRight;
            PageAnimation = pageAnimation;
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            MessagingCenter.Subscribe<ChatOtherInfo>(this, "CloseGroupSetComplated", CloseGroupSeted);
            this.BindingContextChanged += ALLUser_BindingContextChanged;
            flag = false;
            ControlUtility.TextClear(search, cclear, contentclear);
            userlist.ItemAppearing += Userlist_ItemAppearing;
            UmengAnalytics.PageStart("圈子成员列表页");
        }

        private void ALLUser_BindingContextChanged(object sender, EventArgs e)
        {
            // The cast throws unless the binding context is a ChatGroup.
            g = (ChatGroup)this.BindingContext;
            name.Text = "全部成员(" + g.Number + ")";
            // Not awaited, so the handler returns before the data arrives.
            InitAsync();
        }

        private void CloseGroupSeted(ChatOtherInfo obj)
        {
            UmengAnalytics.PageEnd("圈子成员列表页");
            CancelListening();
            Navigation.PopAsync();
        }

        private void Userlist_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {

            // Only the last loaded row asks for more. For example, once the row for page 1's final
            // user appears, page 2 is requested.
            if (ulist != null && e.Item == ulist[ulist.Count - 1])
            {
                pageindex = ++pageindex;
                // Not awaited. Any current search text is sent again, so paging continues the
                // filtered results.
                searchUserList();
            }

        }


        private async Task InitAsync()
        {
            UserDialogs.Instance.ShowLoading("数据加载中");
            try
            {
                var s = new CircleClient();
                Dictionary<string, string> dicQuery = new Dictionary<string, string>();
                dicQuery.Add("page", pageindex.ToString());
                dicQuery.Add("cid", g.Id.ToString());
                SearchUser data = await s.GetCircleInUsers(dicQuery);
                if (data.status == 1)
                {
                    ulist = new ObservableCollection<ServerUser>(data.users);
                    userlist.ItemsSource = ulist;
                    // If the server's total differs from the cached group count, the title is
                    // updated and the group is saved again.
                    if (data.userscount != g.Number)
                    {
                        g.Number = data.userscount;
                        name.Text = "全部成员(" + g.Number + ")";
                     await   NewChatClient.SaveGroupInfo(g);
                    }
                }
            }
            finally
            {
                // Runs even if the request throws, so the loading indicator never stays up.
                UserDialogs.Instance.HideLoading();
            }


        }

        private async Task searchUserList()
        {
            var s = new CircleClient();
            Dictionary<string, string> dicQuery = new Dictionary<string, string>();
            dicQuery.Add("page", pageindex.ToString());
            dicQuery.Add("cid", g.Id.ToString());
            // Text that is only whitespace adds no filter.
            if (!string.IsNullOrEmpty(search.Text) && !string.IsNullOrEmpty(search.Text.Trim()))
            {
                dicQuery.Add("search", search.Text.Trim());
            }
            int version = searchVersion;
            SearchUser data = await s.GetCircleInUsers(dicQuery);
            // If the text changed while this request was out, searchVersion has moved on and this
            // stale page is ignored.
            if (version != searchVersion) return;
            if (data.status == 1)
            {
                if (data.users.Count > 0)
                {
                    for (int i = 0; i < data.users.Count; i++)
                    {
                        ulist.Add(data.users[i]);
                    }
                }
                else
                {
                    // An empty page marks the end of the list, and nothing is appended.
                    footerLable.Text = "客官你看的太快了.已经没有更多了.";
                }
            }
        }


        /// <summary>
        /// Makes the back tap pop the page only once, even if it is tapped repeatedly.
        /// </summary>
        bool flag = false;
        private void back_Tapped(object sender, EventArgs e)
        {
            if (flag) return;
            flag = true;
            UmengAnalytics.PageEnd("圈子成员列表页");
            CancelListening();
            Navigation.PopAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            UmengAnalytics.PageEnd("圈子成员列表页");
            CancelListening();
            // Returns the base result and does not check flag.
            return base.OnBackButtonPressed();
        }

        private void CancelListening()
        {
            MessagingCenter.Unsubscribe<ChatOtherInfo>(this, "CloseGroupSetComplated");
        }

        private void search_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Resets to page 1 and empties the list before the new filtered request, so results
            // from different search texts never mix.
            pageindex = 1;
            searchVersion++;
            ulist.Clear();
            searchUserList();
        }

        private void Userlist_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var selectedItem = e.SelectedItem as ServerUser;
            if (selectedItem == null) return;
            // Tapping your own entry shows an alert instead of opening a profile.
            if (ChatCache.user.id == selectedItem.id)
            {
                UserDialogs.Instance.Alert("这是你自己的资料！");
            }
            else if (PageUtility.OpenPageVerification("ellavio.Pages.Chat.ChatOtherInfo"))
            {
                var page = new ChatOtherInfo();
                // The profile page receives the user id as its binding context and is marked as
                // opened from a group.
                page.BindingContext = selectedItem.id;
                page.IsFromGroup = true;
                Navigation.PushAsync(page);
            }
            // Clearing the selection lets the same row be tapped again. The null selection this
            // raises exits at the check above.
            userlist.SelectedItem = null;
        }

        /// <summary>
        /// Empty handlers are kept to satisfy IAnimationPage.
        /// </summary>
        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }
    }
}

/*
 * Lets the user search for other users and open a chat with one of them. Each change to the search
 * text sends the trimmed text to UserClient.ReadUserInfoSearch. Results come back later through
 * the MessagingCenter message "ReadUserInfoSearchComplated", which replaces the list and switches
 * between the list and the tip. Tapping a result gets or creates a chat index for that user and
 * pushes a Chat page bound to it. The constructor subscribes to the message, and both the back
 * button and cancel end the analytics page and unsubscribe.
 */
using System;
using System.Collections.Generic;
using AsNum.XFControls;
using Newtonsoft.Json;
using ellavio.DS;
using DSHelper = ellavio.DS.DSHelper;
using ellavio.Logic.Api;
using ellavio.Logic.Chat;
using ellavio.Logic.Converter;
using ellavio.Logic.Utility;
using ellavio.Model.Chat;
using ellavio.Pages.tool.entdir;
using FormsControls.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using System.Collections.ObjectModel;
using ellavio.Model.DB;
using ellavio.Model.Server;

namespace ellavio.Pages.Chat
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatSearchUser : ContentPage , IAnimationPage
    {
        public const string pageName = "ellavio.Pages.Chat.ChatSearchUser";

        ObservableCollection<ServerUser> ulist = new ObservableCollection<ServerUser>();
        /// <summary>
        /// Makes canel_Tapped run its exit steps only once, so repeated taps pop the page and
        /// unsubscribe just once. Nothing resets it.
        /// </summary>
        bool flag;

		public ChatSearchUser ()
		{
            InitializeComponent ();


            NavigationPage.SetHasNavigationBar(this, false);

            flag = false;

            // This subscription belongs to this page instance and is removed in
            // OnBackButtonPressed and canel_Tapped.
            MessagingCenter.Subscribe<UserClient, SearchUser>(this, "ReadUserInfoSearchComplated", ReadUserInfoSearched);

            ControlUtility.TextClear(search, cclear, contentclear);

            DSHelper.UmengAnalytics.PageStart("查询用户信息页");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            search.Focus();
        }

        void ReadUserInfoSearched(UserClient arg1, SearchUser arg2)
        {
            // Only status 1 replaces the results. Any other status shows arg2.error as a toast and
            // leaves the current list as it is.
            if (arg2.status == 1)
            {
                // A new collection replaces ulist and becomes the ItemsSource, so a later
                // ulist.Clear() in search_TextChanged empties the list that is on screen.
                ulist = new ObservableCollection<ServerUser>(arg2.users);
                userlist.ItemsSource = ulist;

                if (ulist.Count > 0)
                {
                    userlist.IsVisible = true;
                    searchTip.IsVisible = false;
                }
                else
                {
                    userlist.IsVisible = false;
                    searchTip.IsVisible = true;
                }
            }
            else
            {
                UserDialogs.Instance.Toast(arg2.error);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            DSHelper.UmengAnalytics.PageEnd("查询用户信息页");

            MessagingCenter.Unsubscribe<UserClient,SearchUser>(this, "ReadUserInfoSearchComplated");

            return base.OnBackButtonPressed();
        }

        void search_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Text made only of spaces counts as empty. For example, "  " trims to "", so the list
            // is cleared and hidden and no request is sent.
            if (string.IsNullOrEmpty(search.Text) || string.IsNullOrEmpty(search.Text.Trim()))
            {
                ulist.Clear();
                userlist.IsVisible = false;
            }
            else
            {
                userlist.IsVisible = true;

                // A request goes out on every non-empty change. Each reply replaces the list, so
                // the list shows whichever reply handler runs last.
                UserClient api = new UserClient();
                var pars = new Dictionary<string, string>();
                pars.Add("search", search.Text.Trim());
                api.ReadUserInfoSearch(pars);
            }
        }

        void GoListOfSteels(object sender, MR.Gestures.TapEventArgs e)
        {
            if (PageUtility.OpenPageVerification("ellavio.Pages.tool.entdir.EntdirMain"))
            {
                EntdirMain pages = new EntdirMain();
                Navigation.PushAsync(pages);
            }
        }

        async void ViewCell_Tapped(object sender, EventArgs e)
        {
             // The tapped cell's BindingContext is cast to ServerUser, and its id is used to get
             // or create the chat index.
             ChatIndex index = await NewChatClient.CreateOrGetUserIndexData(((ServerUser)((ViewCell)sender).BindingContext).id);

            Chat chat = new Chat();

            chat.BindingContext = index;

            // The index is stored as NewChatClient.OpenChatData and its counter is cleared before
            // the Chat page is pushed.
            NewChatClient.OpenChatData = index;

            NewChatClient.ClearChatIndexNumber(index);

            Navigation.PushAsync(chat, true);
        }

        void clear_text_Tapped(object sender, EventArgs e)
        {
            searchTip.IsVisible = false;
        }

        void canel_Tapped(object sender, System.EventArgs e)
        {
            if (flag)
            {
                return;
            }

            flag = true;

            DSHelper.UmengAnalytics.PageEnd("查询用户信息页");

            MessagingCenter.Unsubscribe<UserClient, SearchUser>(this, "ReadUserInfoSearchComplated");

            Navigation.PopAsync();

            return;
        }

        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }

        /// <summary>
        /// IAnimationPage uses this short slide from the top when the page is pushed or popped.
        /// </summary>
        public IPageAnimation PageAnimation { get; } = new SlidePageAnimation { Duration = AnimationDuration.Short, Subtype = AnimationSubtype.FromTop };
    }
}

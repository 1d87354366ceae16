/*
 * Shows a list of the user's chats so that one chat message can be forwarded to a chosen
 * conversation. Loading waits until the binding context holds a ChatMessage. The conversation list
 * then comes from NewChatClient.GetIndexData into the collection that backs the list view. Tapping
 * a conversation asks for confirmation, sends the stored message's content to it, reports the
 * result and closes the page. Analytics timing for the page starts in the constructor and ends on
 * either back path.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using FormsControls.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.Logic.Chat;
using ellavio.Logic.Utility;
using ellavio.Model.DB;

namespace ellavio.Pages.Chat
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SendChatList : ContentPage, IAnimationPage
    {
        /// <summary>
        /// The list view is bound to this single instance, so it is cleared and refilled rather
        /// than replaced.
        /// </summary>
        ObservableCollection<ChatIndex> newchatlist = new ObservableCollection<ChatIndex>();

        public const string pageName = "ellavio.Pages.Chat.SendChatList";
        /// <summary>
        /// Holds the message to forward; it stays null until a ChatMessage arrives as the binding
        /// context.
        /// </summary>
        ChatMessage cm = null;

        public SendChatList()
        {
            PageAnimation = new PushPageAnimation()
            {
                Duration = AnimationDuration.Medium,
                Subtype = AnimationSubtype.FromBottom
            };
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            BindingContextChanged += SendChatList_BindingContextChanged;
            chatview.ItemsSource = newchatlist;
            ellavio.DS.DSHelper.UmengAnalytics.PageStart("软件内图片分享页");
        }

        /// <summary>
        /// A null context skips loading, and any other non-null type fails the cast.
        /// </summary>
        private async void SendChatList_BindingContextChanged(object sender, EventArgs e)
        {
            cm = (ChatMessage)BindingContext;
            if (cm == null) return;

            InitAsync();
        }

        public async Task InitAsync()
        {
            // Conversations load only when the cached user has at least one circleuser entry;
            // otherwise the list is just emptied.
            if (ChatCache.user != null && ChatCache.user.circleuser != null && ChatCache.user.circleuser.Count() != 0)
            {
                newchatlist.Clear();
                var res = await NewChatClient.GetIndexData();

                // Items are added one at a time, so the list view is notified of each addition.
                for (int i = 0; i < res.Count; i++)
                {
                    newchatlist.Add(res[i]);
                }
            }
            else
            {
                if (newchatlist != null) newchatlist.Clear();
            }
        }

        private async void chatview_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ChatIndex ci = (ChatIndex)e.Item;
            if (ci == null) return;

            UserDialogs.Instance.Confirm(new ConfirmConfig()
            {
                Title = "分享",
                Message = "发送给" + ci.Name + "?",
                OkText = "确认",
                CancelText = "取消",
                OnAction = new Action<bool>(async (ok) =>
                {
                    // Choosing cancel leaves the page open so another conversation can be picked.
                    if (!ok)
                    {
                        return;
                    }

                    // The conversation's numeric Type is cast to ChatMessageType, and the message
                    // content and content type are passed on unchanged. After success, or once the
                    // failure alert is dismissed, the page is popped.
                    var result = await NewChatClient.SendMessage((ChatMessageType)ci.Type, ci.Id, cm.Content, cm.ContentType);
                    if (result == SendResult.SendSuccess)
                    {
                        UserDialogs.Instance.Toast("分享成功");
                    }
                    else
                    {
                        await UserDialogs.Instance.AlertAsync("分享失败:" + NewChatClient.SendResultToString(result), null, "确定");
                    }

                    //回消息列表窗口
                    Navigation.PopAsync();
                })
            });
        }

        /// <summary>
        /// Set in the constructor so the page slides in from the bottom.
        /// </summary>
        public FormsControls.Base.IPageAnimation PageAnimation
        {
            get;
            private set;
        }

        /// <summary>
        /// Both exit paths end the analytics page timing before leaving.
        /// </summary>
        private void back_Tapped(object sender, EventArgs e)
        {
            CancelListening();
            ellavio.DS.DSHelper.UmengAnalytics.PageEnd("软件内图片分享页");
            Navigation.PopAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            CancelListening();
            ellavio.DS.DSHelper.UmengAnalytics.PageEnd("软件内图片分享页");
            return base.OnBackButtonPressed();
        }

        private void CancelListening()
        {
        }

        public void OnAnimationStarted(bool isPopAnimation)
        {
        }
        public void OnAnimationFinished(bool isPopAnimation)
        {
        }
    }
}

/*
 * A group-chat list cell that renders a text message from another member, showing send time, text,
 * avatar and display name, and routes gestures to other pages. OnBindingContextChanged fills the
 * views and stores the message in cm, which the tap and long-press handlers then read. Those
 * handlers do nothing until a message has been bound.
 */
using FFImageLoading.Transformations;
using MR.Gestures;
using System;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.Logic;
using ellavio.Logic.Converter;
using ellavio.Logic.Utility;
using ellavio.Model;
using ellavio.Model.DB;

namespace ellavio.Pages.Chat.ListCell
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatGroupLeftTextCell : Xamarin.Forms.ViewCell
    {
        private ChatMessage cm;

        public ChatGroupLeftTextCell()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext == null)
                return;

            ChatMessage cm = (ChatMessage)BindingContext;
            // Reference comparison: rebinding the same message instance returns early and leaves
            // the views as they are.
            if (cm == this.cm)
                return;
            else
                this.cm = cm;

            sendTime.Text = cm.SendDateTime.ToString("yyyy-MM-dd HH:mm:ss");
            // The time is set before this check, so a non-text message updates only the time and
            // keeps the earlier text, avatar and name.
            if (cm.ContentType != ContentType.Chat_Text) return;

            //文本内容
            textLabel.Text = cm.Content;

            //Cache里应该先有
            ChatUser user = Chat.GetUserCache(cm.Source);
            // Falls back to the user carried on the message when the cache has none.
            if (user == null)
                user = cm.User;

            //头像
            try
            {
                var asrc = (ImageSource)(new ChatMessageAvatarConverter().Convert(user, null, null, null));
                // A remote avatar gets a placeholder for loading and error states. Other sources
                // clear both placeholders so a reused cell drops the old ones.
                if(asrc is UriImageSource)
                {
                    var supportImg = (ImageSource)(new ChatListAvatarImgConverter().Convert(user, null, null, null));
                    avatarImg.LoadingPlaceholder = supportImg;
                    avatarImg.ErrorPlaceholder = supportImg;
                }
                else
                {
                    avatarImg.LoadingPlaceholder = null;
                    avatarImg.ErrorPlaceholder = null;
                }

                avatarImg.Source = asrc;
            }
            catch (System.Exception)
            {
            }

            //姓名
            name.Text = user.GetNickOrName();
        }

        private void avatar_Tapped(object sender, EventArgs e)
        {
            if (cm == null)
                return;

            Chat chat = (Chat)PageUtility.FindPage(this);
            // The profile page receives the message's Source value and is pushed only when
            // OpenPageVerification accepts that page name.
            if (PageUtility.OpenPageVerification("ellavio.Pages.Chat.ChatOtherInfo"))
            {
                var p = new ChatOtherInfo();
                p.BindingContext = cm.Source;
                p.IsFromGroup = true;//群聊点击头像进入
                chat.Navigation.PushAsync(p);
            }
        }

        private void Label_Tapped(object sender, TapEventArgs e)
        {
            if (cm == null)
                return;

            if (PageUtility.OpenPageVerification("ellavio.Pages.Chat.ChatTxt"))
            {
                var p = new ChatTxt();
                p.BindingContext = cm.Content;
                var chat = PageUtility.FindPage(this);
                chat.Navigation.PushAsync(p);
            }
        }

        private void Label_LongPressed(object sender, LongPressEventArgs e)
        {
            if (cm == null) return;

            var chat = (Chat)PageUtility.FindPage(this);
            // The whole message goes to the hosting Chat page's menu, and the returned task is not
            // awaited.
            chat.MenuAsync(cm);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}

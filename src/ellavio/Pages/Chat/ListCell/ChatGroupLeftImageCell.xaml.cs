/*
 * Renders one received group-chat image message as a list cell. When a new ChatMessage is bound,
 * it fills in the send time and, for image content only, the sender's avatar, the image and the
 * sender's name. Tapping the avatar opens the sender's info page. Taps and long presses on the
 * image call back into the hosting Chat page with the message cached in cm.
 */
using System;
using System.Text;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ellavio.Model.DB;
using ellavio.Logic.Utility;

namespace ellavio.Pages.Chat.ListCell
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatGroupLeftImageCell : ViewCell
    {
        /// <summary>
        /// Last bound message: lets a rebind to the same instance skip re-rendering, and supplies
        /// the image tap handlers.
        /// </summary>
        ChatMessage cm;

        public ChatGroupLeftImageCell()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext == null) { return; }

            ChatMessage tmp = (ChatMessage)BindingContext;
            // Reference comparison, so only a different message object triggers a refresh.
            if (tmp == cm) { return; }
            cm = tmp;

            sendTime.Text = cm.SendDateTime.ToString("yyyy-MM-dd HH:mm:ss");
            // Other content types get only the timestamp; avatar, image and name keep whatever an
            // earlier binding set.
            if (cm.ContentType != ContentType.Chat_Image) { return; }

            ChatUser user = Chat.GetUserCache(cm.Source);
            // Falls back to the user object carried on the message when the chat's user cache has
            // no entry for the source.
            if (user == null) { user = cm.User; }

            try
            {
                ImageSource source = (ImageSource)new ellavio.Logic.Converter.ChatMessageAvatarConverter().Convert(user, null, null, null);
                // A URI avatar gets the other converter's image as both loading and error
                // placeholder; other sources clear placeholders left by an earlier binding.
                if (source is UriImageSource)
                {
                    ImageSource defSource = (ImageSource)new ellavio.Logic.Converter.ChatListAvatarImgConverter().Convert(user, null, null, null);
                    avatarImg.LoadingPlaceholder = defSource;
                    avatarImg.ErrorPlaceholder = defSource;
                }
                else
                {
                    avatarImg.LoadingPlaceholder = null;
                    avatarImg.ErrorPlaceholder = null;
                }
                avatarImg.Source = source;
            }
            catch (Exception) { }

            // Kept in its own try so an avatar failure doesn't stop the image from being set.
            try
            {
                image.Source = (ImageSource)new ellavio.Logic.Converter.ChatMessageAvatarConverter().Convert(cm.Content, null, null, null);
            }
            catch (Exception) { }

            name.Text = user.GetNickOrName();
        }

        private void avatar_Tapped(object sender, EventArgs e)
        {
            // This local shadows the field and reads BindingContext again at tap time.
            ChatMessage cm = (ChatMessage)BindingContext;
            if (cm == null) { return; }

            Chat page = (Chat)PageUtility.FindPage(this);

            if (PageUtility.OpenPageVerification("ellavio.Pages.Chat.ChatOtherInfo"))
            {
                ChatOtherInfo gfi = new ChatOtherInfo();
                gfi.BindingContext = cm.Source;   // 发送者的信息
                gfi.IsFromGroup = true;         // 是否打开群名片
                page.Navigation.PushAsync(gfi);

            }
        }

        private void imgLayout_Tapped(object sender, MR.Gestures.TapEventArgs e)
        {
            if (cm == null) { return; }
            Chat page = (Chat)PageUtility.FindPage(this);
            page.OpenImagesWindow(cm.Id);
        }

        private void imgLayout_LongPressed(object sender, MR.Gestures.LongPressEventArgs e)
        {
            if (cm == null) { return; }
            Chat page = (Chat)PageUtility.FindPage(this);
            page.MenuAsync(cm);
        }
    }
}

/*
 * Displays an incoming image chat message in a list cell. When the binding context changes to a
 * different message, it fills in the send time, the sender's avatar and the image. The bound
 * message is kept in cm, which the tap and long-press handlers read, so they do nothing until a
 * message has been bound.
 */
using ellavio.Logic.Converter;
using ellavio.Logic.Utility;
using ellavio.Model.DB;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ellavio.Pages.Chat.ListCell
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatLeftImageCell : ViewCell
    {
        /// <summary>
        /// Last bound message; used to skip re-rendering the same object and by the gesture
        /// handlers.
        /// </summary>
        ChatMessage cm = null;

        public ChatLeftImageCell()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext == null)
            {
                return;
            }
            ChatMessage newCm = (ChatMessage)BindingContext;
            // Reference comparison: rebinding the same message instance returns early without
            // touching the views.
            if (newCm == cm) return;
            cm = newCm;
            // The time is set for every message; the content-type check below only gates the
            // avatar and the image.
            sendTime.Text = cm.SendDateTime.ToString("yyyy-MM-dd HH:mm:ss");
            if (cm.ContentType != ContentType.Chat_Image)
            {
                return;
            }

            // Prefer the cached user for the sender id, falling back to the user stored on the
            // message.
            var chatUser = Pages.Chat.Chat.GetUserCache(cm.Source);
            if (chatUser == null) 
            {
                chatUser = cm.User;
            }
            
            try
            {
                ImageSource src = (ImageSource)new ChatMessageAvatarConverter().Convert(chatUser, null, null, null);
                // Remote avatars get a default image while loading or on error; other sources
                // clear the placeholders, since cells are reused.
                if (src is UriImageSource)
                {
                    ImageSource defImg = (ImageSource)new ChatListAvatarImgConverter().Convert(chatUser, null, null, null);
                    avatarImg.LoadingPlaceholder = defImg;
                    avatarImg.ErrorPlaceholder = defImg;
                }
                else
                {
                    avatarImg.LoadingPlaceholder = null;
                    avatarImg.ErrorPlaceholder = null;
                }
                avatarImg.Source = src;
            }
            catch (Exception)
            {
            }

            // Conversion failures are swallowed, so the view keeps its previous source.
            try
            {
                image.Source = (ImageSource)new ChatMessageAvatarConverter().Convert(cm.Content, null, null, null);
            }
            catch (Exception)
            {
            }            
        }

        void avatar_Tapped(object sender, System.EventArgs e)
        {
            if (cm == null)
                return;

            Pages.Chat.Chat cp = (Pages.Chat.Chat)PageUtility.FindPage(this);
            // The info page is pushed only if this check passes for that page's type name.
            if (PageUtility.OpenPageVerification("ellavio.Pages.Chat.ChatOtherInfo"))
            {
                ChatOtherInfo coi = new ChatOtherInfo();
                coi.BindingContext = cm.Source;
                coi.IsFromGroup = false;
                cp.Navigation.PushAsync(coi);
            }
        }

        void imgLayout_Tapped(object sender, MR.Gestures.TapEventArgs e)
        {
            if (cm == null)
                return;
            Pages.Chat.Chat cp = (Pages.Chat.Chat)PageUtility.FindPage(this);
            // The image viewer is opened by message id.
            cp.OpenImagesWindow(cm.Id);
        }
        /// <summary>
        /// 菜单处理
        /// </summary>
        void imgLayout_LongPressed(object sender, MR.Gestures.LongPressEventArgs e)
        {
            if (cm == null)
                return;
            
            Pages.Chat.Chat cp = (Pages.Chat.Chat)PageUtility.FindPage(this);
            // The returned task is not awaited.
            cp.MenuAsync(cm);
        }
    }
}

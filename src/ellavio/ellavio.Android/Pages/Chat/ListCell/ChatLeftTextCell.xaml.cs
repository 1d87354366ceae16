/*
 * Fills a chat list cell for a received text message and routes taps on it to other pages. When
 * the cell is bound, it shows the send time, the text and an avatar. A tap on the avatar opens a
 * profile page for the sender, and a tap on the label opens a page with the message text. A long
 * press asks the host Chat page for its menu. All handlers read the bound message from cm and do
 * nothing until one has been bound.
 */
using System;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.Logic.Utility;
using ellavio.Logic.Converter;
using ellavio.Model.DB;

namespace ellavio.Pages.Chat.ListCell
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ChatLeftTextCell : ViewCell
	{
		/// <summary>
		/// Holds the last bound message, so the handlers can use it and a rebind to the same
		/// instance can be skipped.
		/// </summary>
		ellavio.Model.DB.ChatMessage cm = null;

		public ChatLeftTextCell()
		{
			this.InitializeComponent();
		}

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext == null)
            {
                return;
            }

            var tempCM = (ellavio.Model.DB.ChatMessage)BindingContext;

            // The check is by reference, so a different object with equal data still refreshes the
            // cell.
            if (tempCM == cm)
            {
                return;
            }

            cm = tempCM;

            sendTime.Text = cm.SendDateTime.ToString("yyyy-MM-dd HH:mm:ss");

            // The time is set before this check, so a non-text message updates only the time and
            // keeps the old text and avatar.
            if (cm.ContentType != ellavio.Model.DB.ContentType.Chat_Text)
            {
                return;
            }

            // The user from the Chat cache takes priority, and the user attached to the message is
            // the fallback.
            var user = Chat.GetUserCache(cm.Source);

            if (user == null)
            {
                user = cm.User;
            }
            textLabel.Text = cm.Content;

            try
            {
                var src = (ImageSource)new ChatMessageAvatarConverter().Convert(user, null, null, null);

                // A URI source loads remotely, so the list avatar acts as the loading and error
                // image. Other sources clear these placeholders so a reused cell does not show one
                // from an earlier message.
                if (src is UriImageSource)
                {
                    var canshu = (ImageSource)new ChatListAvatarImgConverter().Convert(user, null, null, null);
                    avatarImg.LoadingPlaceholder = canshu;
                    avatarImg.ErrorPlaceholder = canshu;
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
        }

        private void avatar_Tapped(object sender, EventArgs e)
        {
            if (cm == null)
            {
                return;
            }

            // The cast throws if the cell's page is not a Chat page.
            var chat = (Chat)PageUtility.FindPage(this);

            if (PageUtility.OpenPageVerification("ellavio.Pages.Chat.ChatOtherInfo"))
            {
                var cpp = new ChatOtherInfo();
                cpp.BindingContext = cm.Source;
                cpp.IsFromGroup = false;
                chat.Navigation.PushAsync(cpp);
            }
        }

        void Label_Tapped(object sender, MR.Gestures.TapEventArgs e)
        {
            if (cm == null)
            {
                return;
            }

            if (PageUtility.OpenPageVerification("ellavio.Pages.Chat.ChatTxt"))
            {
                var pp = new ChatTxt();
                pp.BindingContext = cm.Content;

                PageUtility.FindPage(this).Navigation.PushAsync(pp);
            }
        }

        void Label_LongPressed(object sender, MR.Gestures.LongPressEventArgs e)
        {
            if (cm == null)
            {
                return;
            }

            var chat = (Chat)PageUtility.FindPage(this);
            chat.MenuAsync(cm);           
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
	}
}

/*
 * Shows one chat message as an image next to the current user's avatar and its send time. It fills
 * its views when the binding context changes, then sends taps and long presses on the image to the
 * hosting Chat page.
 */
using System;
using System.Text;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MR.Gestures;
using FFImageLoading.Work;
using FFImageLoading.Transformations;

using ellavio.Logic.Converter;
using ellavio.Logic.Utility;
using ellavio.Model.DB;

namespace ellavio.Pages.Chat.ListCell
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ChatRightImageCell : Xamarin.Forms.ViewCell
	{
		/// <summary>
		/// Last bound message; a rebind to the same message skips the refresh, and the gesture
		/// handlers act on it.
		/// </summary>
		ChatMessage cm = null;

		public ChatRightImageCell()
		{
			InitializeComponent();
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			if (BindingContext == null)
				return;

			var value = (ChatMessage)BindingContext;
			if (value == cm)
				return;
			cm = value;

			sendTime.Text = cm.SendDateTime.ToString("yyyy-MM-dd HH:mm:ss");
            // For other content types only the send time is shown.
            if (cm.ContentType != ContentType.Chat_Image)
                return;

            try
            {
                // A failed conversion is swallowed, so the image keeps its previous source.
                avatarImg.Source = (Xamarin.Forms.ImageSource)new ChatMessageAvatarConverter().Convert(ChatCache.user.img, null, null, null);
            }
            catch (Exception) { }
            try
            {
                image.Source = (Xamarin.Forms.ImageSource)new ChatMessageAvatarConverter().Convert(cm.Content, null, null, null);
            }
            catch (Exception) { }
		}

		void avatar_Tapped(object sender, EventArgs e)
		{
			if (PageUtility.OpenPageVerification(typeof(ChatPersonalInfo).FullName))
				PageUtility.FindPage(this).Navigation.PushAsync(new ChatPersonalInfo());
		}

		void img_Tapped(object sender, TapEventArgs e)
		{
			// Stays null until a message has been bound.
			if (cm == null)
				return;
			((Chat)PageUtility.FindPage(this)).OpenImagesWindow(cm.Id);
		}

		void img_LongPressed(object sender, LongPressEventArgs e)
		{
			if (cm == null)
				return;
			((Chat)PageUtility.FindPage(this)).MenuAsync(cm);
		}
	}
}

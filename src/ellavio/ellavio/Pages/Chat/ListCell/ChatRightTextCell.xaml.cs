/*
 * Shows one text chat message as a list cell with its send time, the current user's avatar and the
 * text, and handles taps and long presses on it. OnBindingContextChanged fills the views and
 * stores the bound message in cm, which every gesture handler needs; until a message is bound, the
 * label handlers do nothing.
 */
using FFImageLoading.Forms;
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.Logic.Converter;
using ellavio.Logic.Utility;
using ellavio.Model.DB;

namespace ellavio.Pages.Chat.ListCell
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatRightTextCell : ViewCell
    {
        public ChatRightTextCell()
        {
            InitializeComponent();

        }
        ellavio.Model.DB.ChatMessage cm;
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext == null)
                return;

            var message = (ellavio.Model.DB.ChatMessage)BindingContext;

            // Rebinding the same message instance skips re-rendering.
            if (message == cm)
            {

                return;
            }
            cm = message;

            this.sendTime.Text = cm.SendDateTime.ToString("yyyy-MM-dd HH:mm:ss");
            // Non-text messages get only the time; the avatar and text keep whatever an earlier
            // binding set.
            if (cm.ContentType != ContentType.Chat_Text)
                return;
            try
            {
                // If the converter fails, the exception is swallowed and the previous avatar
                // stays.
                this.avatarImg.Source = (ImageSource)new ChatMessageAvatarConverter().Convert(ChatCache.user.img, null, null, null);
            }
            catch (Exception)
            {
            
            }

            this.textLabel.Text = cm.Content;

        }

        private void avatar_Tapped(object sender, EventArgs e) {


            if (PageUtility.OpenPageVerification("ellavio.Pages.Chat.ChatPersonalInfo"))
            {
                PageUtility.FindPage(this).Navigation.PushAsync(new ChatPersonalInfo());
            }

        }
        private void Label_Tapped(object sender, MR.Gestures.TapEventArgs e)
        {

            if (cm == null)
                return;
            
            if (PageUtility.OpenPageVerification("ellavio.Pages.Chat.ChatTxt"))
            {
             
                var chatTxt = new ChatTxt();
                // The pushed page gets the raw message text, not the message, as its binding
                // context.
                chatTxt.BindingContext = cm.Content;

                PageUtility.FindPage(this).Navigation.PushAsync(chatTxt, true);
            }

        }
        private void Label_LongPressed(object sender, MR.Gestures.LongPressEventArgs e)
        {
            
            // The hosting page must be a Chat, or the cast below throws.
            if (cm == null)
                return;

            Console.WriteLine(11);
            ((Chat)PageUtility.FindPage(this)).MenuAsync(cm);
            
            
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
          
        }

    }
}

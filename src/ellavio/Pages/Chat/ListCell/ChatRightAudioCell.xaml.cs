/*
 * Renders an outgoing voice message in the chat list by showing the send time, the avatar and the
 * duration, and it animates a speaker icon while this message is the one playing. Playback state
 * is shared through Chat.playing and two events. A tap sends Chat.PlayEvent with the message id,
 * and Chat.PlayingEvent starts the animation in the cell whose message matches. The animation
 * timer ends itself once Chat.playing no longer equals this cell's message id.
 */
using System;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ellavio.Pages.Chat.ListCell
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatRightAudioCell : ViewCell
    {
        /// <summary>
        /// Frames cycled by Play; the last frame doubles as the idle image that Stop shows.
        /// </summary>
        ImageSource[] imgs = new[] {
            ImageSource.FromFile("songright_01.png"),
            ImageSource.FromFile("songright_02.png"),
            ImageSource.FromFile("songright_03.png")
        };
        int index;
        /// <summary>
        /// Guards against starting a second timer for the same cell.
        /// </summary>
        bool playing;

        ellavio.Model.DB.ChatMessage cm;

        public ChatRightAudioCell()
        {
            InitializeComponent();
            // Cells are recycled, so the handler checks whichever message is bound now, not the
            // one bound at construction.
            Chat.PlayingEvent.Sub(this, (ellavio.Model.Massage.MessageModel<int> sender, int id) =>
            {
                if (cm == null)
                    return;
                if (cm.Id == id)
                {
                    if (playing)
                        return;
                    Play();
                }
            });
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext == null)
                return;
            var _cm = (ellavio.Model.DB.ChatMessage)BindingContext;
            // Rebinding the same message is skipped, leaving a running animation untouched.
            if (_cm == cm)
                return;
            cm = _cm;
            sendTime.Text = cm.SendDateTime.ToString("yyyy-MM-dd HH:mm:ss");
            if (cm.ContentType != Model.DB.ContentType.Chat_Audio)
                return;

            try
            {
                avatarImg.Source = (ImageSource)(new ellavio.Logic.Converter.ChatMessageAvatarConverter())
                    .Convert(ellavio.Logic.Utility.ChatCache.user.img, null, null, null);
            }
            catch (Exception ex) { }

            var content = cm.Content;
            int s = 0;
            try
            {
                // Content is comma-separated with the duration in seconds first, so "5,..." gives
                // s = 5; empty content or a non-number shows an error text and stops.
                var strs = content.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                s = int.Parse(strs[0]);
            }
            catch (Exception ex)
            {
                this.content.Text = "音频解析出错";
                return;
            }
            
            
            this.content.Text = $"{s}″";
            // Width grows with duration: 5 seconds gives 5 * 2 + 40 = 50.
            audioLayout.WidthRequest = s * 2 + 40;
            // Resumes the animation when a recycled cell is bound to the message already playing.
            if (Chat.playing == cm.Id && !playing)
                Play();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Restarts the animation stopped by OnDisappearing if this message is still playing.
            if (Chat.playing == cm.Id && !playing)
                Play();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Stop();
        }

        void Play()
        {
            if (playing)
                return;
            playing = true;
            // Returning true repeats the callback every 200 ms, and returning false ends the
            // timer.
            Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
            {
                if (cm == null || cm.Id != Chat.playing)
                {
                    Stop();
                    return false;
                }
                // temp takes the current frame and index advances, wrapping to 0, so frames run 0,
                // 1, 2, 0 and so on.
                var temp = index++;
                if (index >= imgs.Length)
                    index = 0;
                if (temp >= imgs.Length)
                    temp = 0;
                Device.BeginInvokeOnMainThread(() => { playimg.Source = imgs[temp]; });
                return true;
            });
        }

        void Stop()
        {
            // Shows the idle frame and clears the flag so that Play can start again.
            playimg.Source = imgs[imgs.Length - 1];
            playing = false;
        }

        private void avatar_Tapped(object sender, EventArgs e)
        {
            // Opens the profile page only if PageUtility allows it.
            if (ellavio.Logic.Utility.PageUtility.OpenPageVerification("ellavio.Pages.Chat.ChatPersonalInfo"))
                ellavio.Logic.Utility.PageUtility.FindPage(this).Navigation.PushAsync(new ChatPersonalInfo());
        }

        private void StackLayout_Tapped(object sender, MR.Gestures.TapEventArgs e)
        {
            if (cm == null)
                return;
            // Only requests playback by id; the animation starts through PlayingEvent or the
            // Chat.playing checks.
            Chat.PlayEvent.Send(cm.Id);
        }

        private void StackLayout_LongPressed(object sender, MR.Gestures.LongPressEventArgs e)
        {
            if (cm == null)
                return;
            ((Chat)ellavio.Logic.Utility.PageUtility.FindPage(this)).MenuAsync(cm);
        }
    }
}

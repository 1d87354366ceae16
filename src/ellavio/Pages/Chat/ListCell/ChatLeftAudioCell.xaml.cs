/*
 * Shows a received voice message in the chat list. When bound, it fills in the send time, avatar,
 * duration label and bubble width. A frame animation runs while the shared Chat.playing id equals
 * this message's id. Tapping the bubble publishes the id through Chat.PlayEvent.
 * Chat.PlayingEvent, binding and appearing can start the animation, and disappearing stops it.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ellavio.Logic.Converter;
using ellavio.Logic.Utility;
using ellavio.Model.DB;
using ellavio.Model.Massage;

namespace ellavio.Pages.Chat.ListCell
{
    /// <summary>
    /// 左边语音消息气泡单元
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatLeftAudioCell : ViewCell
    {
        /// <summary>
        /// Three animation frames. Stop shows the last one as the resting icon.
        /// </summary>
        ImageSource[] imgs = new ImageSource[] { ImageSource.FromFile("songleft_01.png"), ImageSource.FromFile("songleft_02.png"), ImageSource.FromFile("songleft_03.png") };

        public ChatLeftAudioCell()
        {
            InitializeComponent();

            // Starts the animation only when the published id is this cell's message and it is not
            // already animating.
            Chat.PlayingEvent.Sub(this,(sender, id) => {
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
            var newone = (ChatMessage)BindingContext;
            // Rebinding the same message skips all the view updates.
            if (newone == cm)
                return;
            cm = newone;

            sendTime.Text = cm.SendDateTime.ToString("yyyy-MM-dd HH:mm:ss");

            // Non-audio messages show only the send time.
            if (cm.ContentType != ContentType.Chat_Audio)
                return;

            // A cached user is preferred over the one stored on the message.
            var user = Chat.GetUserCache(cm.Source);
            if (user == null)
                user = cm.User;

            int second = 0;
            string soundInfo = cm.Content;

            try
            {
                var src = (ImageSource)new ChatMessageAvatarConverter().Convert(user, null, null, null);

                // Remote avatars get a local placeholder while loading or on error. Other sources
                // clear the placeholders so a reused cell drops ones from a previous message.
                if (src is UriImageSource)
                {
                    var loadsrc = (ImageSource)new ChatListAvatarImgConverter().Convert(user, null, null, null);
                    avatarImg.LoadingPlaceholder = loadsrc;
                    avatarImg.ErrorPlaceholder = loadsrc;
                }
                else
                {
                    avatarImg.LoadingPlaceholder = null;
                    avatarImg.ErrorPlaceholder = null;
                }

                avatarImg.Source = src;
            }
            catch (Exception e)
            {
            }

            try
            {
                // The duration in seconds is the first comma-separated field of the content, so
                // "5,x" gives 5. An empty or non-numeric first field shows the error text and
                // skips the width and the animation.
                second = int.Parse(soundInfo.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)[0]);
            }
            catch (Exception ex)
            {
                content.Text = "音频解析出错";
                return;
            }
            content.Text = second + "″";
            // Width is 40 plus 2 per second, so 5 seconds gives 50.
            audioLayout.WidthRequest = second * 2 + 40;

            if (Chat.playing == cm.Id && !playing)
            {
                Play();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (Chat.playing == cm.Id && !playing)
            {
                Play();
            }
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
            // Ticks every 200 ms. Returning false ends the timer once this message is no longer
            // the playing one.
            Device.StartTimer(TimeSpan.FromMilliseconds(200), () => {
                if (cm == null || cm.Id != Chat.playing)
                {
                    Stop();
                    return false;
                }

                // temp takes the frame before the increment, so frames cycle 0, 1, 2, 0, and the
                // captured copy keeps the UI callback stable.
                var temp = index++;
                if (index >= imgs.Length)
                    index = 0;
                if (temp >= imgs.Length)
                    temp = 0;
                Device.BeginInvokeOnMainThread(() =>
                {
                    playimg.Source = imgs[temp];
                });
                return true;
            });
        }

        void Stop()
        {
            playimg.Source = imgs[imgs.Length-1];
            playing = false;
        }

        void avatar_Tapped(object sender, EventArgs e)
        {
            if (cm == null)
                return;
            Chat page = (Chat)PageUtility.FindPage(this);
            // The info page is pushed only if verification passes for its full type name.
            if(PageUtility.OpenPageVerification($"{nameof(ellavio)}.{nameof(Pages)}.{nameof(Chat)}.{nameof(ChatOtherInfo)}"))
            {
                page.Navigation.PushAsync(new ChatOtherInfo
                {
                    BindingContext = cm.Source,
                    IsFromGroup = false
                });
            }
            
        }

        void audio_Tapped(object sender, EventArgs e)
        {
            if (cm == null)
                return;
            // Only sends the id. Playback and the animation follow from Chat's handling.
            Chat.PlayEvent.Send(cm.Id);
        }

        int index = 0;
        bool playing = false;
        ChatMessage cm;
    }
}

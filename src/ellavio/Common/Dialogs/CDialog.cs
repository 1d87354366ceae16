/*
 * A popup shown while the user records a voice message. Background taps don't close it, so it
 * stays until code removes it. It shows a microphone image and a release-to-send label on a
 * translucent dark box.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace ellavio.Common.Dialogs
{
    /// <summary>
    /// 录音提示框: 按住说话时弹出, 松开后关闭
    /// </summary>
    public class CDialog : PopupPage
    {
        public CDialog()
        {
            CloseWhenBackgroundIsClicked = false;
            Content = new StackLayout
            {
                BackgroundColor = Color.FromHex("#99000000"),
                Padding = 20,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Children = { new Image { Source = "voice.png", WidthRequest = 60 }, new Label { Text = "正在录音,松开发送", TextColor = Color.White, FontSize = 14 } }
            };
        }
    }
}

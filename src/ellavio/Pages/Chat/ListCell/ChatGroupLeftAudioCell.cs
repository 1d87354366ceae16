/*
 * Group-chat version of the left audio bubble. It inserts a grey sender-name label above the
 * bubble and fills it in each time a ChatMessage is bound.
 */
using ellavio.Model.DB;
using Xamarin.Forms;

namespace ellavio.Pages.Chat.ListCell
{
    /// <summary>
    /// 群聊左边语音消息气泡: 语音气泡上方显示发送人
    /// </summary>
    public class ChatGroupLeftAudioCell : ChatLeftAudioCell
    {
        Label name = new Label { FontSize = 12, TextColor = Color.FromHex("#888888") };

        public ChatGroupLeftAudioCell()
        {
            ((StackLayout)((Grid)View).Children[1]).Children.Insert(0, name);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var cm = BindingContext as ChatMessage;
            if (cm == null)
            {
                return;
            }
            // Prefers the cached user for the sender id and falls back to the user object on the
            // message; with neither, the name is blank.
            var user = Chat.GetUserCache(cm.Source) ?? cm.User;
            name.Text = user == null ? "" : user.GetNickOrName();
        }
    }
}

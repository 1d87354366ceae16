/*
 * Centred grey notice row for chat messages that are not drawn as bubbles. Revoked messages and
 * videos name who acted. Any other content type reaching this cell shows an upgrade prompt.
 */
using ellavio.Logic.Utility;
using ellavio.Model.DB;
using Xamarin.Forms;

namespace ellavio.Pages.Chat.ListCell
{
    /// <summary>
    /// 居中的灰色提示: 撤回的消息, 暂不支持的视频和未知类型的消息
    /// </summary>
    public class TextCell : ViewCell
    {
        Label text = new Label { FontSize = 12, TextColor = Color.FromHex("#999999"), HorizontalTextAlignment = TextAlignment.Center };

        public TextCell()
        {
            View = new StackLayout { Padding = new Thickness(12, 8), Children = { text } };
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var cm = BindingContext as ChatMessage;
            if (cm == null)
            {
                return;
            }
            var user = Chat.GetUserCache(cm.Source) ?? cm.User;
            // Your own messages say 你. Otherwise the name comes from the user cache or the
            // message, and is empty if neither has one.
            string who = cm.Source == ChatCache.user.id ? "你" : user == null ? "" : user.GetNickOrName();
            switch (cm.ContentType)
            {
                case ContentType.Chat_Revoke:
                    text.Text = who + "撤回了一条消息";
                    break;
                case ContentType.Chat_Video:
                    text.Text = who + "发送了一个视频";
                    break;
                // Text, image or audio messages bound here also land in this branch.
                default:
                    text.Text = "未知类型,请升级您的业务GO软件";
                    break;
            }
        }
    }
}

/*
 * Picks the chat bubble cell for each ChatMessage in a list. Messages whose Source equals the uid
 * given at construction get right-side cells, group messages from others get group left-side
 * cells, and all other messages get plain left-side cells. Within each side, ContentType chooses a
 * text, image or audio cell, while revoked, video and unrecognised content fall back to the shared
 * text_cell. The templates are fields created once per selector instance, so items of the same
 * kind reuse one DataTemplate object instead of getting a new one on each call.
 */
using Xamarin.Forms;
using ellavio.Model.DB;
using ellavio.Pages.Chat.ListCell;

namespace ellavio.Template
{
    public class ChatCellDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Id of the local user, compared with each message's Source to decide which side the
        /// bubble goes on.
        /// </summary>
        private int uid;
        public ChatCellDataTemplateSelector(int uid)
        {
            this.uid = uid;
        }


        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // A direct cast, so an item that is not a ChatMessage throws here, while a null item
            // passes the cast and gets no template.
            ChatMessage model = (ChatMessage)item;
            if (model == null)
            {
                return null;
            }
            // Ownership is tested before MessageType, so the user's own group messages still use
            // right-side cells: with uid 7, a text message with Source 7 and type GroupMessage
            // gets rdt_text.
            if (model.Source == uid)
            {
                switch (model.ContentType)
                {
                    // Revoked messages use the plain text_cell on every side, like video and
                    // unknown content types.
                    case ContentType.Chat_Revoke:
                        return text_cell;
                    case ContentType.Chat_Text:
                        return rdt_text;
                    case ContentType.Chat_Image:
                        return rdt_image;
                    case ContentType.Chat_Audio:
                        return rdt_audio;
                    case ContentType.Chat_Video:
                        return text_cell;
                    default:
                        return text_cell;
                }
            }
            else if (model.MessageType == ChatMessageType.GroupMessage)
            {
                // Reached only for group messages whose Source is not the local uid, so each one
                // gets a group cell.
                switch (model.ContentType)
                {
                    case ContentType.Chat_Revoke:
                        return text_cell;
                    case ContentType.Chat_Text:
                        return lgdt_text;
                    case ContentType.Chat_Image:
                        return lgdt_image;
                    case ContentType.Chat_Audio:
                        return lgdt_audio;
                    case ContentType.Chat_Video:
                        return text_cell;
                    default:
                        return text_cell;
                }
            }
            else
            {
                // Reached for messages from others that are not group messages.
                switch (model.ContentType)
                {
                    case ContentType.Chat_Revoke:
                        return text_cell;
                    case ContentType.Chat_Text:
                        return ldt_text;
                    case ContentType.Chat_Image:
                        return ldt_image;
                    case ContentType.Chat_Audio:
                        return ldt_audio;
                    case ContentType.Chat_Video:
                        return text_cell;
                    default:
                        return text_cell;
                }
            }
       }

        /// <summary>
        /// Right-side templates, used for messages sent by the current user.
        /// </summary>
        private DataTemplate rdt_text = new DataTemplate(() => new ChatRightTextCell());

        private DataTemplate rdt_image = new DataTemplate(() => new ChatRightImageCell());

        private DataTemplate rdt_audio = new DataTemplate(() => new ChatRightAudioCell());


        private DataTemplate ldt_text = new DataTemplate(() => new ChatLeftTextCell());

        private DataTemplate ldt_image = new DataTemplate(() => new ChatLeftImageCell());

        private DataTemplate ldt_audio = new DataTemplate(() => new ChatLeftAudioCell());


        /// <summary>
        /// Left-side templates for group messages from other members.
        /// </summary>
        private DataTemplate lgdt_text = new DataTemplate(() => new ChatGroupLeftTextCell());

        private DataTemplate lgdt_image = new DataTemplate(() => new ChatGroupLeftImageCell());

        private DataTemplate lgdt_audio = new DataTemplate(() => new ChatGroupLeftAudioCell());


        private DataTemplate text_cell = new DataTemplate(() => new ellavio.Pages.Chat.ListCell.TextCell());

        private DataTemplate loading_cell = new DataTemplate(() => new LoadingCell());
    }
}

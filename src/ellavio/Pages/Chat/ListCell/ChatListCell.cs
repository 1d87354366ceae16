/*
 * Android chat-list row that reuses the shared row layout. On a long press it walks up the parent
 * chain to the enclosing ChatMain and passes it the bound ChatIndex.
 */
using ellavio.Model.DB;
using Xamarin.Forms;

namespace ellavio.Pages.Chat.ListCell
{
    /// <summary>
    /// 聊天列表行(Android): 长按交给聊天列表删除聊天
    /// </summary>
    public class ChatListCell : ChatListCellIOS
    {
        public ChatListCell()
        {
            ((MR.Gestures.StackLayout)View).LongPressing += (sender, e) =>
            {
                Element parent = Parent;
                while (parent != null && !(parent is ChatMain))
                {
                    parent = parent.Parent;
                }
                // Outside a ChatMain, the long press does nothing.
                if (parent != null)
                {
                    ((ChatMain)parent).ChatListItemLongPressed(BindingContext as ChatIndex);
                }
            };
        }
    }
}

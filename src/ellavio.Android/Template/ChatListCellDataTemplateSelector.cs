/*
 * Chooses the cell for each ChatIndex in the conversation list. The constructor builds both
 * templates once, based on the runtime platform. Group entries get dt, and every other entry gets
 * dtWithAction. On iOS, dtWithAction carries a destructive context menu item that hands the row's
 * ChatIndex to the delete callback. On Android neither template has a context action, and on any
 * other platform both fields stay null.
 */
using System;
using Xamarin.Forms;
using ellavio.Model.DB;
using ellavio.Pages.Chat.ListCell;

namespace ellavio.Template
{
    public class ChatListCellDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Template for non-group chats; on iOS it carries the delete menu item.
        /// </summary>
        private DataTemplate dtWithAction;
        private DataTemplate dt;
        public ChatListCellDataTemplateSelector(Action<ChatIndex> delete)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                dtWithAction = new DataTemplate(() =>
                {
                    var chatcell = new ChatListCellIOS();
                    var deleteAction = new MenuItem { Text = "删除", IsDestructive = true };
                    deleteAction.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                    // The handler casts the menu item's BindingContext to ChatIndex and passes it
                    // to the delete callback given to the constructor.
                    deleteAction.Clicked += (sender, e) =>
                    {
                        var item = (MenuItem)sender;
                        var chatIndex = (ChatIndex)item.BindingContext;
                        delete(chatIndex);
                    };

                    chatcell.ContextActions.Add(deleteAction);

                    // Each row's view gets a white background on both platforms.
                    chatcell.View.BackgroundColor = Color.White;
                    return chatcell;
                });

                dt = new DataTemplate(() =>
                {
                    return new GroupChatListCellIOS();
                });
            }
            if (Device.RuntimePlatform == Device.Android)
            {
                dtWithAction = new DataTemplate(() =>
                {
                    var chatcell = new ChatListCell();
                    chatcell.View.BackgroundColor = Color.White;
                    return chatcell;
                });

                dt = new DataTemplate(() =>
                {
                    return new GroupChatListCell();
                });
            }
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // A direct cast, so every item must be a ChatIndex; only the Group type gets dt.
            if (((ChatIndex)item).Type == ChatIndexType.Group)
            {
                return dt;
            }
            else
            {
                return dtWithAction;
            }
        }
    }

    /// <summary>
    /// Adds nothing to ChatListCell; it is the separate type that dt creates for group rows on
    /// Android.
    /// </summary>
    public class GroupChatListCell : ChatListCell
    {

    }

    public class GroupChatListCellIOS : ChatListCellIOS
    {

    }
}

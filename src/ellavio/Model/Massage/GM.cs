/*
 * Declares the app-wide message channels as shared static MessageModel instances, each named by a
 * string equal to its field name. They fall into three groups: app lifecycle, chat client, and
 * account or UI events. Channels declared with a type parameter carry a payload of that type, such
 * as push data, a start error, a chat message, a count, a string or a tab index. Senders and
 * receivers refer to the same static instance.
 */
using ellavio.Logic.Chat;
using ellavio.Model.DB;

namespace ellavio.Model.Massage
{
    /// <summary>
    /// 全局消息
    /// </summary>
    public static class GM
    {
        public static readonly MessageModel App_OnStart = new MessageModel("App_OnStart");
        public static readonly MessageModel App_OnSleep = new MessageModel("App_OnSleep");
        public static readonly MessageModel App_OnResume = new MessageModel("App_OnResume");
        /// <summary>
        /// Carries the extra data of a push notification that was opened.
        /// </summary>
        public static readonly MessageModel<PushData> App_ReceivePushData = new MessageModel<PushData>("App_ReceivePushData");

        /// <summary>
        /// Chat client events: start, start failure with a ClientStartError, connect, close, index
        /// updates, and incoming messages carrying a ChatMessage.
        /// </summary>
        public static readonly MessageModel Chat_Start = new MessageModel("Chat_Start");
        public static readonly MessageModel<ClientStartError> Chat_StartError = new MessageModel<ClientStartError>("Chat_StartError");
        public static readonly MessageModel Chat_GetOMend = new MessageModel("Chat_GetOMend");
        public static readonly MessageModel Chat_Connectd = new MessageModel("Chat_Connectd");
        public static readonly MessageModel Chat_Closed = new MessageModel("Chat_Closed");
        public static readonly MessageModel Chat_IndexDataUpdate = new MessageModel("Chat_IndexDataUpdate");
        public static readonly MessageModel<ChatMessage> Chat_NewMessage = new MessageModel<ChatMessage>("Chat_NewMessage");
        /// <summary>
        /// Carries an int count.
        /// </summary>
        public static readonly MessageModel<int> Chat_RefreshNumberCount = new MessageModel<int>("Chat_RefreshNumberCount");

        /// <summary>
        /// Account and UI events: login, logout, profile completion, RefreshCollent with a string
        /// payload, and SwichChatTab with an int.
        /// </summary>
        public static readonly MessageModel Login = new MessageModel("Login");
        public static readonly MessageModel Logout = new MessageModel("Logout");
        public static readonly MessageModel PerfectInfo = new MessageModel("PerfectInfo");
        public static readonly MessageModel<string> RefreshCollent = new MessageModel<string>("RefreshCollent");
        public static readonly MessageModel<int> SwichChatTab = new MessageModel<int>("SwichChatTab");
    }
}

/*
 * Lists the reasons starting the chat client can fail: NotLocalUserData, GetOMError and
 * ConnectWSError.
 */
namespace ellavio.Logic.Chat
{
    /// <summary>
    /// 聊天客户端启动错误
    /// </summary>
    public enum ClientStartError
    {
        NotLocalUserData,
        GetOMError,
        ConnectWSError
    }
}

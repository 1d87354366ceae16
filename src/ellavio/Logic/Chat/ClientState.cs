/*
 * The chat client's connection states: Closed, Starting and Connected.
 */
namespace ellavio.Logic.Chat
{
    /// <summary>
    /// 聊天客户端状态
    /// </summary>
    public enum ClientState
    {
        Closed,
        Starting,
        Connected
    }
}

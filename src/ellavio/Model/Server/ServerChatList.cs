namespace ellavio.Model.Server
{
    /// <summary>
    /// 登录返回的聊天列表项
    /// </summary>
    public class ServerChatList
    {
    }
}

namespace ellavio.Model.Server
{
    /// <summary>
    /// 登录返回的备注列表项
    /// </summary>
    public class ServerNickList
    {
    }
}

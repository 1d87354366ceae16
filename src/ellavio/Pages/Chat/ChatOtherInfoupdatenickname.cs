namespace ellavio.Pages.Chat
{
    /// <summary>
    /// 设置昵称(备注): 由 ChatOtherInfo 的输入框完成, 这里只有防重复打开的页面名
    /// </summary>
    public static class ChatOtherInfoupdatenickname
    {
        public const string pageName = "ellavio.Pages.Chat.ChatOtherInfoupdatenickname";
    }
}

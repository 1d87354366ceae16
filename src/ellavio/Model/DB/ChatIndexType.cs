/*
 * Chat index kinds for one-to-one and group conversations, numbered 1 and 2.
 */
namespace ellavio.Model.DB
{
    /// <summary>
    /// 聊天索引类型(与ChatMessageType数值对应)
    /// </summary>
    public enum ChatIndexType
    {
        User = 1,
        Group = 2
    }
}

/*
 * Message kinds; 1 and 2 line up with ChatIndexType, and 3 marks system messages.
 */
namespace ellavio.Model.DB
{
    /// <summary>
    /// 消息类型(与ChatIndexType数值对应)
    /// </summary>
    public enum ChatMessageType
    {
        UserMessage = 1,
        GroupMessage = 2,
        SystemMessage = 3
    }
}

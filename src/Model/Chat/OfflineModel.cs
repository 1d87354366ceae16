/*
 * Pairs a ReceiveMess payload in c with a string t and an integer to.
 */
namespace ellavio.Model.Chat
{
    /// <summary>
    /// 离线消息结构体
    /// </summary>
    public class OfflineModel
    {
        public string t { get; set; }

        public ReceiveMess c { get; set; }

        public int to { get; set; }
    }
}

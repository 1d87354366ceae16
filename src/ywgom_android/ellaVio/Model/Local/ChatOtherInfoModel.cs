using ellavio.Model.Server;

namespace ellavio.Model.Local
{
    /// <summary>
    /// suser applies to single chat, while number and cid apply to group chat.
    /// </summary>
    public class ChatOtherInfoModel
    {
        /// <summary>
        /// 单聊人
        /// </summary>
        public ServerUser suser { get; set; }

        /// <summary>
        /// 群成员人数
        /// </summary>
        public int number { get; set; }

        /// <summary>
        /// 群ID
        /// </summary>
        public int cid { get; set; }
    }
}

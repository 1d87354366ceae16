namespace ellavio.Model.Chat
{
    /// <summary>
    /// 接受的消息
    /// </summary>
    public class ReceiveMess
    {
        /// <summary>
        /// 聊天内容 c == (stype==1||stype==2)? 图片地址：message
        /// </summary>
        public string c { get; set; }

        /// <summary>
        /// 消息类型 t
        /// 消息类型 消息类型：0:文字 1：图片 2：声音
        /// </summary>
        public int t { get; set; }

        /// <summary>
        /// 聊天的人 0:系统  1：单聊 2：圈子群聊
        /// </summary>
        public int f { get; set; }

        /// <summary>
        /// 说话的人
        /// </summary>
        public BriefUser fu { get; set; }

        /// <summary>
        /// 时间 "tm":"YYYY-MM-dd HH:mm:ss"，
        /// </summary>
        public string tm { get; set; }

        /// <summary>
        /// 圈子群聊消息中为0，圈子系统通知消息中返回群ID
        /// </summary>
        public int gid { get; set; }

        /// <summary>
        /// 消息标识码
        /// </summary>
        public int mid { get; set; }

        /// <summary>
        /// 生成的ID
        /// </summary>
        public int rid { get; set; }

        /// <summary>
        /// Brief circle data carried with the message. It is separate from gid, which is 0 in
        /// circle group-chat messages and set only in circle system notices.
        /// </summary>
        public BriefCircle g { get; set; }
    }
}

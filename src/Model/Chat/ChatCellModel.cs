namespace ellavio.Model.Chat
{
    /// <summary>
    /// One row of the chat list. type selects text (0), image (1) or voice (2), so second, the
    /// voice length, only matters for type 2. stype further splits text and image messages, and
    /// width is an image width. time is a long rather than a formatted string. flag tells whether
    /// the message has been read.
    /// </summary>
    public class ChatCellModel
    {
        /// <summary>
        /// 聊天列表ID
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// 聊天人
        /// </summary>
        public int uid { get; set; }

        /// <summary>
        /// 群ID
        /// </summary>
        public int gid { get; set; }

        /// <summary>
        /// 姓名
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 头像
        /// </summary>
        public string img { get; set; }

        /// <summary>
        /// 性别
        /// </summary>
        public int sex { get; set; }

        /// <summary>
        /// 类型
        /// </summary>
        public int template { get; set; }

        /// <summary>
        /// 最后聊天时间
        /// </summary>
        public long time { get; set; }

        /// <summary>
        /// 最后聊天消息
        /// </summary>
        public string content { get; set; }

        /// <summary>
        /// 大图
        /// </summary>
        public string bigimg { get; set; }

        /// <summary>
        /// 消息ID
        /// </summary>
        public int mid { get; set; }

        /// <summary>
        /// 聊天类型
        /// </summary>
        public int chattype { get; set; }

        /// <summary>
        /// 声音时长
        /// </summary>
        public int second { get; set; }

        /// <summary>
        /// 消息类型：0:文字 1：图片 2：声音
        /// </summary>
        public int type { get; set; }

        /// <summary>
        /// 文字、图片消息类型s扩展
        /// </summary>
        public int stype { get; set; }

        /// <summary>
        /// 图片宽度
        /// </summary>
        public int width { get; set; }

        /// <summary>
        /// 信件是否读取
        /// </summary>
        public bool flag { get; set; }
    }
}

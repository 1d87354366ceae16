namespace ellavio.Model.Chat
{
    /// <summary>
    /// 聊天列表简化圈子
    /// </summary>
    public class BriefCircle
    {
        /// <summary>
        /// 圈子ID
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// 名字
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 头像
        /// </summary>
        public string img { get; set; }

        /// <summary>
        /// 圈子消息数量
        /// </summary>
        public int number { get; set; }
    }
}

namespace ellavio.Model.Chat
{
    /// <summary>
    /// 精简用户信息
    /// </summary>
    public class BriefUser
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        public int id { get; set; }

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
    }
}

namespace ellavio.Model.Dynamic
{
    /// <summary>
    /// 动态用户关系
    /// </summary>
    class DynamicInfo
    {
        /// <summary>
        /// 动态ID
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// 用户ID
        /// </summary>
        public int uid { get; set; }

        /// <summary>
        /// 消息圈子
        /// </summary>
        public int cid { get; set; }

        /// <summary>
        /// 消息发送时间
        /// </summary>
        public string createtime { get; set; }

        /// <summary>
        /// 用户头像
        /// </summary>
        public string img { get; set; }

        /// <summary>
        /// 用户姓名
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 用户性别
        /// </summary>
        public int sex { get; set; }

        /// <summary>
        /// 朋友圈消息
        /// </summary>
        public DynamicMessage dynamic { get; set; }
    }
}

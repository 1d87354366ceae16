namespace ellavio.Model.DB
{
    /// <summary>
    /// id is only indexed, not a key, so nothing here stops duplicate circles. Rows belonging to
    /// different accounts are separated by myuid.
    /// </summary>
    [SQLite.Table("Circle")]
    public class Circle
    {
        /// <summary>
        /// 圈子ID
        /// </summary>
        [SQLite.Indexed]
        public int id { get; set; }

        /// <summary>
        /// 圈子名
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 圈子中封面图
        /// </summary>
        [SQLite.MaxLength(255)]
        public string img { get; set; }

        /// <summary>
        /// 是否进入圈子禁言
        /// </summary>
        public bool isgag { get; set; }

        /// <summary>
        /// 是否接受圈子消息推送
        /// </summary>
        public bool ispush { get; set; }

        /// <summary>
        /// 更新时间
        /// </summary>
        public long uptime { get; set; }

        /// <summary>
        /// 圈子人数
        /// </summary>
        public int number { get; set; }
        
        /// <summary>
        /// 账号ID
        /// </summary>
        [SQLite.Indexed]
        public int myuid { get; set; }
    }
}

namespace ellavio.Model.DB
{
    /// <summary>
    /// id auto-increments. uid and type say which conversation a row is for. Rows of several
    /// accounts share this table and are told apart only by myuid. lasttime is indexed and holds
    /// the last receive time.
    /// </summary>
    [SQLite.Table("ChatList")]
    public class ChatList
    {
        /// <summary>
        /// 会话ID
        /// </summary>
        [SQLite.PrimaryKey,SQLite.AutoIncrement]
        public int id { get; set; }

        /// <summary>
        /// 用户ID 单聊和临时聊天区分的ID
        /// </summary>
        [SQLite.Indexed]
        public int uid { get; set; }

        /// <summary>
        /// 类型 0：临时聊天  1：单聊 2：圈子群聊  4：系统群  5：店家
        /// </summary>
        [SQLite.Indexed]
        public int type { get; set; }

        /// <summary>
        /// 名字
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 自定义名字
        /// </summary>
        [SQLite.MaxLength(50)]
        public string nick { get; set; }

        /// <summary>
        /// 性别
        /// </summary>
        public int sex { get; set; }

        /// <summary>
        /// 头像
        /// </summary>
        [SQLite.MaxLength(255)]
        public string img { get; set; }

        /// <summary>
        /// 内容
        /// </summary>
        public string content { get; set; }

        /// <summary>
        /// 群成员数量
        /// </summary>
        public int number { get; set; }

        /// <summary>
        /// 最后信息接收时间
        /// </summary>
        [SQLite.Indexed]
        public long lasttime { get; set; }

        /// <summary>
        /// 是否免打扰
        /// </summary>
        public bool ispush { get; set; }

        /// <summary>
        /// 账号分区
        /// </summary>
        [SQLite.Indexed]
        public int myuid { get; set; }
    }
}

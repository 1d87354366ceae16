namespace ellavio.Model.DB
{
    [SQLite.Table("GroupChat")]
    public class GroupChat
    {
        /// <summary>
        /// Local auto-increment row key, distinct from mid, the message identifier, which has its
        /// own index. type is the body kind (0 text, 1 image, 2 audio) and stype refines it.
        /// content is declared with a 4000-character limit.
        /// </summary>
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int id { get; set; }

        /// <summary>
        /// 发言者 /发言圈
        /// </summary>
        [SQLite.Indexed]
        public int uid { get; set; }

        /// <summary>
        /// Indexed alongside uid and myuid.
        /// </summary>
        [SQLite.Indexed]
        public int cid { get; set; }

        /// <summary>
        /// 用户姓名
        /// </summary>
        [SQLite.MaxLength(50)]
        public string name { get; set; }

        /// <summary>
        /// 用户头像 为空采用姓名首字
        /// </summary>
        [SQLite.MaxLength(255)]
        public string img { get; set; }

        /// <summary>
        /// 用户性别
        /// </summary>
        public int sex { get; set; }

        /// <summary>
        /// 发送的消息
        /// </summary>
        [SQLite.MaxLength(4000)]
        public string content { get; set; }

        /// <summary>
        /// 消息时间戳
        /// </summary>
        public long time { get; set; }

        /// <summary>
        /// 消息是否被其他用户浏览过
        /// </summary>
        public bool isread { get; set; }

        /// <summary>
        /// 消息正文类型 0:文字 1：图片 2：音频
        /// </summary>
        public int type { get; set; }

        /// <summary>
        /// 消息扩展类型，系统默认自发文字纯文本为0，带图文字为1  自发图片消息: 0:单图 1：多图 2：URL消息 3：统一异常弹窗及语音MessAGE 4：转发
        /// </summary>
        public int stype { get; set; }

        /// <summary>
        /// 消息所属用户账户ID
        /// </summary>
        [SQLite.Indexed]
        public int myuid { get; set; }

        /// <summary>
        /// 消息标识码
        /// </summary>
        [SQLite.Indexed]
        public int mid { get; set; }
    }
}

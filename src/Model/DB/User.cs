namespace ellavio.Model.DB
{
    /// <summary>
    /// id is only indexed, and myuid partitions rows by account, so one contact can appear once for
    /// each local account. circle, stname and sname are single strings of up to 500 characters, not
    /// lists. mobile is capped at 11 characters and phone at 12. uptime is compared with a later
    /// time to decide whether the record needs updating, and refreshtime marks the card update.
    /// </summary>
    [SQLite.Table("User")]
    public class User
    {
        /// <summary>
        /// 传输的数据表ID
        /// </summary>
        [SQLite.Indexed]
        public int id { get; set; }

        /// <summary>
        /// 姓名
        /// </summary>
        [SQLite.MaxLength(50)]
        public string name { get; set; }

        /// <summary>
        /// 昵称
        /// </summary>
        [SQLite.MaxLength(50)]
        public string nick { get; set; }

        /// <summary>
        /// 手机号
        /// </summary>
        [SQLite.MaxLength(11)]
        public string mobile { get; set; }

        /// <summary>
        /// 公司简称
        /// </summary>
        [SQLite.MaxLength(50)]
        public string companyshort { get; set; }

        /// <summary>
        /// 公司
        /// </summary>
        [SQLite.MaxLength(100)]
        public string company { get; set; }

        /// <summary>
        /// 用户头像地址
        /// </summary>
        [SQLite.MaxLength(255)]
        public string img { get; set; }

        /// <summary>
        /// 性别  0:女 1：男
        /// </summary>
        public int sex { get; set; }

        /// <summary>
        /// 圈子名称
        /// </summary>
        [SQLite.MaxLength(500)]
        public string stname { get; set; }

        /// <summary>
        /// 挂件名称
        /// </summary>
        [SQLite.MaxLength(500)]
        public string sname { get; set; }

        /// <summary>
        /// 圈子ID
        /// </summary>
        [SQLite.MaxLength(500)]
        public string circle { get; set; }

        /// <summary>
        /// 上次登录时间 与last时间比较 更新数据源
        /// </summary>
        public long uptime { get; set; }

        /// <summary>
        /// 好友状态
        /// </summary>
        public int state { get; set; }

        /// <summary>
        /// 名片更新时间
        /// </summary>
        public long refreshtime { get; set; }

        /// <summary>
        /// 公司网址
        /// </summary>
        [SQLite.MaxLength(250)]
        public string site { get; set; }

        /// <summary>
        /// 公司电话
        /// </summary>
        [SQLite.MaxLength(12)]
        public string phone { get; set; }

        /// <summary>
        /// 账号分区
        /// </summary>
        [SQLite.Indexed]
        public int myuid
        {
            get;
            set;
        }
    }
}

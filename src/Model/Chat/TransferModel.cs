namespace ellavio.Model.Chat
{
    /// <summary>
    /// 迁移数据模型
    /// </summary>
    public class TransferModel
    {
        /// <summary>
        /// 当主账号为子账号的时候需要把需要转移的消息sql迁移到主账号下
        /// </summary>
        public string sql { get; set; }

        /// <summary>
        /// 大于0小于50 循环打印消息数量、小于0不再打印消息
        /// </summary>
        public int number { get; set; }

        /// <summary>
        /// 升级前主账号的子账号ID
        /// </summary>
        public string content { get; set; }

        /// <summary>
        /// 升级密码
        /// </summary>
        public string key { get; set; }
    }
}

namespace ellavio.Model.Tool
{
    /// <summary>
    /// 钢企名录
    /// </summary>
    public class Entdir
    {
        /// <summary>
        /// 名片ID
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// 企业名称
        /// </summary>
        public string cname { get; set; }

        /// <summary>
        /// 是否已收藏 1是 0否
        /// </summary>
        public int pertain { get; set; }

        /// <summary>
        /// 主营产品
        /// </summary>
        public string prod { get; set; }

        /// <summary>
        /// 主营钢厂
        /// </summary>
        public string steel { get; set; }

        /// <summary>
        /// 联系人
        /// </summary>
        public string linkman { get; set; }

        /// <summary>
        /// 电话（/分隔）
        /// </summary>
        public string mobile { get; set; }

        /// <summary>
        /// 序号（客户端使用）
        /// </summary>
        public int index { get; set; }
    }
}

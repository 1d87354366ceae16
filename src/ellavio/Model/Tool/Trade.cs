namespace ellavio.Model.Tool
{
    /// <summary>
    /// 品名
    /// </summary>
    public class Trade
    {
        /// <summary>
        /// 品名ID
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// 品名名称
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 拼音
        /// </summary>
        public string pinyin { get; set; }

        /// <summary>
        /// 重量单位
        /// </summary>
        public string weightunit { get; set; }

        /// <summary>
        /// 是否选中 "true"/"false"
        /// </summary>
        public string visible { get; set; }
    }
}

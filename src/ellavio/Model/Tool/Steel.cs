namespace ellavio.Model.Tool
{
    /// <summary>
    /// 钢厂
    /// </summary>
    public class Steel
    {
        /// <summary>
        /// 钢厂ID
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// 钢厂名称
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 拼音
        /// </summary>
        public string pinyin { get; set; }

        /// <summary>
        /// 是否选中 "true"/"false"
        /// </summary>
        public string visible { get; set; }
    }
}

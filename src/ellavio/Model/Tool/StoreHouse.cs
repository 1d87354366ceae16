namespace ellavio.Model.Tool
{
    /// <summary>
    /// 库房
    /// </summary>
    public class StoreHouse
    {
        /// <summary>
        /// 库房ID
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// 库房名称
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

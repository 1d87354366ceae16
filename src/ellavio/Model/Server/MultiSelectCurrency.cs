namespace ellavio.Model.Server
{
    /// <summary>
    /// 多选项（钢厂/品名）
    /// </summary>
    public class MultiSelectCurrency
    {
        /// <summary>
        /// ID
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 拼音
        /// </summary>
        public string pinyin { get; set; }

        /// <summary>
        /// 首字母
        /// </summary>
        public string zimu { get; set; }

        /// <summary>
        /// 已选择时的删除图标
        /// </summary>
        public string img { get; set; }

        /// <summary>
        /// 是否已选择
        /// </summary>
        public bool visible { get; set; }

        /// <summary>
        /// 原始顺序
        /// </summary>
        public int number { get; set; }
    }
}

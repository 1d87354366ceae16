namespace ellavio.Model.Tool
{
    /// <summary>
    /// 属性选项
    /// </summary>
    public class ItemSelect
    {
        /// <summary>
        /// 名称
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 值
        /// </summary>
        public string value { get; set; }

        /// <summary>
        /// 位置
        /// </summary>
        public int index { get; set; }

        /// <summary>
        /// 是否选中 "true"/"false"
        /// </summary>
        public string visible { get; set; }
    }
}

namespace ellavio.Model.Tool
{
    /// <summary>
    /// 合同填写项
    /// </summary>
    public class EntryObject
    {
        /// <summary>
        /// 键
        /// </summary>
        public string key { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string value { get; set; }

        /// <summary>
        /// 填写的值
        /// </summary>
        public string val { get; set; }
    }
}

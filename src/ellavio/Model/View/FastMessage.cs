namespace ellavio.Model.View
{
    /// <summary>
    /// 快讯
    /// </summary>
    public class FastMessage
    {
        /// <summary>
        /// 快讯ID
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// 快讯内容
        /// </summary>
        public string context { get; set; } = string.Empty;

        /// <summary>
        /// 发布时间
        /// </summary>
        public string publishtime { get; set; } = string.Empty;
    }
}

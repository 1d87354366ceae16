namespace ellavio.Model.View
{
    /// <summary>
    /// 新闻频道
    /// </summary>
    public class ClassItem
    {
        /// <summary>
        /// 频道ID 0首页
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// 频道名
        /// </summary>
        public string name { get; set; } = string.Empty;

        /// <summary>
        /// 排序
        /// </summary>
        public int ordernum { get; set; }
    }
}

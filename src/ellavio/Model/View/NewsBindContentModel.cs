namespace ellavio.Model.View
{
    /// <summary>
    /// 新闻详情页绑定对象
    /// </summary>
    public class NewsBindContentModel
    {
        /// <summary>
        /// 列表项
        /// </summary>
        public NewsListItem item { get; set; }

        /// <summary>
        /// 频道ID
        /// </summary>
        public int tid { get; set; }
    }
}

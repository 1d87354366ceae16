namespace ellavio.Model.View
{
    /// <summary>
    /// 播放列表项
    /// </summary>
    public class PlayListModel
    {
        /// <summary>
        /// 文章ID
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// 标题
        /// </summary>
        public string title { get; set; }

        /// <summary>
        /// 文字颜色
        /// </summary>
        public string color { get; set; }

        /// <summary>
        /// 是否正在播放
        /// </summary>
        public bool visible { get; set; }
    }
}

namespace ellavio.Model.View
{
    /// <summary>
    /// 文章详情返回
    /// </summary>
    public class ArticleLoad
    {
        /// <summary>
        /// 状态 1成功
        /// </summary>
        public int status { get; set; }

        /// <summary>
        /// 文章
        /// </summary>
        public Article data { get; set; }
    }
}

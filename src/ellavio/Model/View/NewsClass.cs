namespace ellavio.Model.View
{
    /// <summary>
    /// 收藏的新闻类型
    /// </summary>
    public enum NewsClass
    {
        /// <summary>
        /// 文字
        /// </summary>
        word = 20,

        /// <summary>
        /// 语音
        /// </summary>
        voice = 3,

        /// <summary>
        /// 图集
        /// </summary>
        tuji = 2
    }
}

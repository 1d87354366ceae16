namespace ellavio.Model.View
{
    /// <summary>
    /// 图集图片
    /// </summary>
    public class TuJi
    {
        /// <summary>
        /// 图片地址
        /// </summary>
        public string url { get; set; }

        /// <summary>
        /// 图片描述
        /// </summary>
        public string desc { get; set; }

        /// <summary>
        /// 标题
        /// </summary>
        public string title { get; set; }

        /// <summary>
        /// 位置
        /// </summary>
        public int position { get; set; }
    }
}

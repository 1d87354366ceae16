namespace ellavio.Model.Tool
{
    /// <summary>
    /// 理重
    /// </summary>
    public class LizhongVals
    {
        /// <summary>
        /// 理重值
        /// </summary>
        public double lizhong { get; set; }

        /// <summary>
        /// 更新时间（Unix秒）
        /// </summary>
        public long uptime { get; set; }
    }
}

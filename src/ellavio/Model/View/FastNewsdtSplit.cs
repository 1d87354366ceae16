namespace ellavio.Model.View
{
    /// <summary>
    /// 快讯日期分隔
    /// </summary>
    public class FastNewsdtSplit
    {
        /// <summary>
        /// 日期
        /// </summary>
        public string dtDay { get; set; } = string.Empty;
    }
}

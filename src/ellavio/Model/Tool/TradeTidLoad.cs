namespace ellavio.Model.Tool
{
    /// <summary>
    /// 计算参数返回
    /// </summary>
    public class TradeTidLoad
    {
        /// <summary>
        /// 状态 1成功
        /// </summary>
        public int status { get; set; }

        /// <summary>
        /// 计算参数
        /// </summary>
        public TradeTid data { get; set; }
    }
}

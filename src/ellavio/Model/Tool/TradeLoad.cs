using System.Collections.Generic;

namespace ellavio.Model.Tool
{
    /// <summary>
    /// 品名列表返回
    /// </summary>
    public class TradeLoad
    {
        /// <summary>
        /// 状态 1成功
        /// </summary>
        public int status { get; set; }

        /// <summary>
        /// 品名列表
        /// </summary>
        public List<Trade> data { get; set; }
    }
}

using System.Collections.Generic;

namespace ellavio.Model.Tool
{
    /// <summary>
    /// 钢企名录列表返回
    /// </summary>
    public class EntdirLoad
    {
        /// <summary>
        /// 状态 1成功
        /// </summary>
        public int status { get; set; }

        /// <summary>
        /// 钢企名录列表
        /// </summary>
        public List<Entdir> data { get; set; }
    }
}

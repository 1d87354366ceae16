using System.Collections.Generic;

namespace ellavio.Model.Tool
{
    /// <summary>
    /// 钢厂列表返回
    /// </summary>
    public class SteelLoad
    {
        /// <summary>
        /// 状态 1成功
        /// </summary>
        public int status { get; set; }

        /// <summary>
        /// 钢厂列表
        /// </summary>
        public List<Steel> data { get; set; }
    }
}

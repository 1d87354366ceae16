using System.Collections.Generic;

namespace ellavio.Model.Tool
{
    /// <summary>
    /// 规格列表返回
    /// </summary>
    public class StandardLoad
    {
        /// <summary>
        /// 状态 1成功
        /// </summary>
        public int status { get; set; }

        /// <summary>
        /// 规格列表
        /// </summary>
        public List<Standard> data { get; set; }
    }
}

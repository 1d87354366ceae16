using System.Collections.Generic;

namespace ellavio.Model.View
{
    /// <summary>
    /// 快讯列表返回
    /// </summary>
    public class FastNewsLoad
    {
        /// <summary>
        /// 状态 1成功
        /// </summary>
        public int status { get; set; }

        /// <summary>
        /// 快讯列表（FastNewsdtSplit 与 FastMessage）
        /// </summary>
        public List<object> FastnewsList { get; set; }
    }
}

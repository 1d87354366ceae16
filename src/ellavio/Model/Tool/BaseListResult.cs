using System.Collections.Generic;

namespace ellavio.Model.Tool
{
    /// <summary>
    /// 列表返回
    /// </summary>
    public class BaseListResult<T>
    {
        /// <summary>
        /// 状态 1成功
        /// </summary>
        public int status { get; set; }

        /// <summary>
        /// 列表
        /// </summary>
        public List<T> data { get; set; }
    }
}

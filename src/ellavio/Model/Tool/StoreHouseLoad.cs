using System.Collections.Generic;

namespace ellavio.Model.Tool
{
    /// <summary>
    /// 库房列表返回
    /// </summary>
    public class StoreHouseLoad
    {
        /// <summary>
        /// 状态 1成功
        /// </summary>
        public int status { get; set; }

        /// <summary>
        /// 库房列表
        /// </summary>
        public List<StoreHouse> data { get; set; }
    }
}

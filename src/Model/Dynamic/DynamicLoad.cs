using System.Collections.Generic;

namespace ellavio.Model.Dynamic
{
    /// <summary>
    /// 朋友圈请求视图
    /// </summary>
    class DynamicLoad
    {
        /// <summary>
        /// 响应状态
        /// </summary>
        public int status { get; set; }

        /// <summary>
        /// 动态列表
        /// </summary>
        public List<DynamicMessage> data { get; set; }
    }
}

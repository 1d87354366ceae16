using System.Collections.Generic;

namespace ellavio.Model.View
{
    /// <summary>
    /// 频道列表返回
    /// </summary>
    public class ClassLoad
    {
        /// <summary>
        /// 状态 1成功
        /// </summary>
        public int status { get; set; }

        /// <summary>
        /// 频道列表
        /// </summary>
        public List<ClassItem> data { get; set; }
    }
}

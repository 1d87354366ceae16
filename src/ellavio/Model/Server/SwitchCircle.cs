using System.Collections.Generic;

namespace ellavio.Model.Server
{
    /// <summary>
    /// 切换圈子结果
    /// </summary>
    public class SwitchCircle
    {
        /// <summary>
        /// 状态 1成功
        /// </summary>
        public int status { get; set; }

        /// <summary>
        /// 错误信息
        /// </summary>
        public string error { get; set; }

        /// <summary>
        /// 已关注圈子
        /// </summary>
        public List<ServerCircle> circleList { get; set; }
    }
}

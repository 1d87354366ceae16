using System.Collections.Generic;

namespace ellavio.Model.Local
{
    /// <summary>
    /// 转发
    /// </summary>
    public class SendForwardModel
    {
        /// <summary>
        /// 转发参数
        /// </summary>
        public Dictionary<string,string> dic { get; set; }

        /// <summary>
        /// 标题
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 头像
        /// </summary>
        public string avatar { get; set; }

        /// <summary>
        /// 图片
        /// </summary>
        public string img { get; set; }

        /// <summary>
        /// 是否禁言
        /// </summary>
        public bool isgag { get; set; }

        /// <summary>
        /// dic has no initializer and starts null. type, from 0 to 4, selects the kind of item
        /// being forwarded, and isgag marks a chat where posting is muted.
        /// </summary>
        public bool issend { get; set; }

        public string page { get; set; }

        /// <summary>
        /// 类型：0:头条  1:职讯  2:公司简介  3:能人介绍  4:职位
        /// </summary>
        public int type { get; set; }

        /// <summary>
        /// 用户ID
        /// </summary>
        public int uid { get; set; }
    }
}

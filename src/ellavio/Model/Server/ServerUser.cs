using System;

namespace ellavio.Model.Server
{
    /// <summary>
    /// 服务器用户信息（本地缓存 USERKEY_v2）
    /// </summary>
    [Serializable]
    public class ServerUser
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// 登录令牌
        /// </summary>
        public string tokenid { get; set; }

        /// <summary>
        /// 手机号
        /// </summary>
        public string mobile { get; set; }

        /// <summary>
        /// 姓名
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 头像（逗号分隔：小图,大图）
        /// </summary>
        public string img { get; set; }

        /// <summary>
        /// 性别 1男 2女
        /// </summary>
        public int sex { get; set; }

        /// <summary>
        /// 公司全称
        /// </summary>
        public string company { get; set; }

        /// <summary>
        /// 公司简称
        /// </summary>
        public string companyshort { get; set; }

        /// <summary>
        /// 地址
        /// </summary>
        public string site { get; set; }

        /// <summary>
        /// 固定电话
        /// </summary>
        public string phone { get; set; }

        /// <summary>
        /// 主营钢厂ID（逗号分隔）
        /// </summary>
        public string stids { get; set; }

        /// <summary>
        /// 主营钢厂名称
        /// </summary>
        public string stname { get; set; }

        /// <summary>
        /// 主营品名ID（逗号分隔）
        /// </summary>
        public string sids { get; set; }

        /// <summary>
        /// 主营品名名称
        /// </summary>
        public string sname { get; set; }

        /// <summary>
        /// 已关注圈子名（顿号分隔）
        /// </summary>
        public string circle { get; set; }

        /// <summary>
        /// 已关注圈子ID
        /// </summary>
        public int[] circleuser { get; set; }

        /// <summary>
        /// 最多可关注的圈子数
        /// </summary>
        public int uccount { get; set; }

        /// <summary>
        /// 用户状态
        /// </summary>
        public int state { get; set; }

        /// <summary>
        /// 请求状态
        /// </summary>
        public int status { get; set; }

        /// <summary>
        /// 错误信息
        /// </summary>
        public string error { get; set; }
    }
}

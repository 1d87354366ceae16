using System.Collections.Generic;

namespace ellavio.Model.Server
{
    /// <summary>
    /// 登录返回数据
    /// </summary>
    public class LoginData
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
        /// 用户信息
        /// </summary>
        public ServerUser user { get; set; }

        /// <summary>
        /// 已关注圈子
        /// </summary>
        public List<ServerCircle> circles { get; set; }

        /// <summary>
        /// 聊天列表
        /// </summary>
        public List<ServerChatList> chatList { get; set; }

        /// <summary>
        /// 备注列表
        /// </summary>
        public List<ServerNickList> nickList { get; set; }
    }
}

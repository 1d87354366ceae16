/*
 * Holds a search response: an integer status, a list of ServerUser results, a separate userscount,
 * and name, img and error strings.
 */
using System.Collections.Generic;
using ellavio.Model.Server;

namespace ellavio.Model.Chat
{
    /// <summary>
    /// 聊天搜索请求对象
    /// </summary>
    public class SearchUser
    {
        public int status { get; set; }

        public List<ServerUser> users { get; set; }

        /// <summary>
        /// userscount is its own value and is not derived from the users list.
        /// </summary>
        public int userscount { get; set; }

        public string name { get; set; }

        public string img { get; set; }

        public string error { get; set; }
    }
}

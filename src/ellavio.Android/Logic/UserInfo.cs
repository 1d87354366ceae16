/*
 * Reads and writes the signed-in user record through the file cache under one key, and exposes
 * single fields of it. GetUser returns an empty ServerUser when nothing is cached, so the field
 * getters then return that object's values. ExitAsync logs out on the server, then clears cached
 * chat data, the in-memory ChatCache fields and the stored user, and stops the chat client.
 */
using Xamarin.Forms;
using ellavio.DS;
using DSHelper = ellavio.DS.DSHelper;
using ellavio.Model.Server;
using ellavio.Logic.Utility;
using System;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ellavio.Logic
{
    /// <summary>
    /// 用户信息
    /// </summary>
    public class UserInfo
    {

        public static ServerUser GetUser()
        {
            var u = CacheUtility.Get("USERKEY_v2");
            if (u != null) return (ServerUser)u;
            return new ServerUser();
        }

        public static void SaveUser(ServerUser user)
        {
            CacheUtility.Add("USERKEY_v2", user);
        }

        public static void RemoveUser()
        {
            CacheUtility.Remove("USERKEY_v2");
        }

        public static int GetUserId()
        {
            var user = GetUser();
            return user == null ? 0 : user.id;
        }

        public static string GetTokenId()
        {
            var user = GetUser();
            return user == null ? "" : user.tokenid;
        }

        public static string GetUserMobile()
        {
            var user = GetUser();
            return user == null ? String.Empty : user.mobile;
        }

        public static int GetUserState()
        {
            var user = GetUser();
            return user == null ? 0 : user.state;
        }

        /// <summary>
        /// 退出
        /// </summary>
        public static async Task ExitAsync()
        {
            //注销推送
            var pushID = DSHelper.Push.GetRegID();
            Dictionary<string, string> par = new Dictionary<string, string>();
            // The mobile number is read here, before RemoveUser runs below; after that,
            // ChatCache.user is replaced by an empty record.
            par.Add("mobile", ChatCache.user.mobile);
            par.Add("pushid", pushID);
            await Api.ApiClient.PostAsync("index", "LoginOut", par);
            
            //清楚缓存
            CacheUtility.Remove("CURRENTUSERIDLISTKEY");
            CacheUtility.Remove("CHATLISTKEY");
            ChatCache.myChatList = new Dictionary<string, string>();
            CacheUtility.Remove("FRIENDINFOKEY");
            ChatCache.friend = new Dictionary<string, string>();
            CacheUtility.Remove("CURRENTUSERIDLISTKEY");
            ChatCache.currentUserIdList = new List<int>();
            RemoveUser();
            // ChatCache.user holds its own object loaded at class initialization, so it is reset
            // here alongside the removed cache file.
            ChatCache.user = GetUser();
            //重置标签
            DSHelper.Push.SetTags("语音");
            await Chat.NewChatClient.Stop();
            Chat.NewChatClient.SyncClearLocalDB();

            // Publishes a count of 0 through Chat_RefreshNumberCount once the local chat data has
            // been cleared.
            Model.Massage.GM.Chat_RefreshNumberCount.Send(0);
            return;
        }
    }
}

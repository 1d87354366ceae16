/*
 * Holds chat state shared across the app in static fields. Each field is loaded from the file
 * cache on first use of the class, or created empty when no cache file exists. Fields initialize
 * in declaration order, so user is ready before GetNickName builds its key; for user 7 and uid 15
 * the key is "U_7_15".
 */
using System;
using System.Collections.Generic;
using ellavio.Model.Server;
using ellavio.Model.Local;

namespace ellavio.Logic.Utility
{
    public class ChatCache
    {
        public static ServerUser user = UserInfo.GetUser();
        public static Dictionary<string, string> friend = CacheUtility.Get("FRIENDINFOKEY") != null ? (Dictionary<string, string>)CacheUtility.Get("FRIENDINFOKEY") : new Dictionary<string, string>();
        public static Dictionary<string,string> myChatList  = CacheUtility.Get("CHATLISTKEY") != null ? (Dictionary<string, string>)CacheUtility.Get("CHATLISTKEY") : new Dictionary<string, string>();
        public static List<int> currentUserIdList  =  CacheUtility.Get("CURRENTUSERIDLISTKEY") !=null ? (List<int>)CacheUtility.Get("CURRENTUSERIDLISTKEY") : new List<int>();

        public static List<ImageModel> imagelist = new List<ImageModel>();
        public static List<AudioModel> audiolist = new List<AudioModel>();

        public static string GetNickName(int uid)
        {
            var key = "U_" + user.id + "_" + uid;
            return friend.ContainsKey(key) ? friend[key] : String.Empty;
        }
    }
}

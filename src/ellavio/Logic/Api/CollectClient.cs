/*
 * Calls the "collect" module through ApiClient to list, add and delete favourites. GetAllCollect
 * returns the parsed list, or null when there is no reply or the status isn't 1. AddCollect and
 * DelCollect return a result object, substituting one with status -100 when no reply arrives.
 * After a successful add or delete, they broadcast a MessagingCenter message with the client as
 * sender, so subscribed pages can refresh.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using ellavio.Model.Chat;

namespace ellavio.Logic.Api
{
    /// <summary>
    /// 收藏接口
    /// </summary>
    public class CollectClient
    {
        /// <summary>
        /// The message names equal the constants' own names. Subscribers must use these constants
        /// with CollectClient as the sender type, because Send(this, ...) infers the sender type
        /// from the client.
        /// </summary>
        public const string AddCollectComplated = nameof(AddCollectComplated);
        public const string DelCollectComplated = nameof(DelCollectComplated);

        /// <summary>
        /// 我的收藏(search 关键词, maxid 上一页最后一条ID，首页传0)
        /// </summary>
        public async Task<List<Collect>> GetAllCollect(Dictionary<string, string> postParams)
        {
            var response = await ApiClient.PostAsync("collect", "GetAllCollect", postParams);
            if (string.IsNullOrEmpty(response))
            {
                return null;
            }
            var jo = JObject.Parse(response);
            // Null means failure, which keeps it apart from an empty list of favourites, so
            // callers must check for null before use.
            return jo.Value<int>("status") == 1 ? jo["data"].ToObject<List<Collect>>() : null;
        }

        /// <summary>
        /// 添加收藏(type, linkid, name, img, content)，返回收藏ID
        /// </summary>
        public async Task<AddCollect> AddCollect(Dictionary<string, string> postParams)
        {
            var response = await ApiClient.PostAsync("collect", "AddCollect", postParams);
            var resu = string.IsNullOrEmpty(response)
                ? new AddCollect { status = -100, error = "访问服务器失败" }
                : JsonConvert.DeserializeObject<AddCollect>(response);
            // The change message goes out only on status 1. The -100 fallback and server errors
            // stay silent.
            if (resu.status == 1)
            {
                MessagingCenter.Send(this, AddCollectComplated);
            }
            return resu;
        }

        /// <summary>
        /// 删除收藏(id)
        /// </summary>
        public async Task<DelCollect> DelCollect(Dictionary<string, string> postParams)
        {
            var response = await ApiClient.PostAsync("collect", "DelCollect", postParams);
            var resu = string.IsNullOrEmpty(response)
                ? new DelCollect { status = -100, error = "访问服务器失败" }
                : JsonConvert.DeserializeObject<DelCollect>(response);
            if (resu.status == 1)
            {
                MessagingCenter.Send(this, DelCollectComplated);
            }
            return resu;
        }
    }
}

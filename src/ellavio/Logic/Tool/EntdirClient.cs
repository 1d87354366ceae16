/*
 * Calls the "entdir" module through ApiClient for directory business cards, card favourites,
 * showing the user in the directory, and province and city lists. Every method goes through the
 * generic Post, so a missing reply gives status -100 with an error text in whatever result type
 * was requested. The dictionary-based methods send their keys exactly as the caller builds them.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ellavio.Logic.Api;
using ellavio.Model.Server;
using ellavio.Model.Tool;
using Newtonsoft.Json.Linq;

namespace ellavio.Logic.Tool
{
    /// <summary>
    /// 钢企名录（名片、收藏、省市）
    /// </summary>
    class EntdirClient
    {
        /// <summary>
        /// 按城市（或经纬度）获取名片列表 city, page, latitude, longitude
        /// </summary>
        public Task<EntdirLoad> GetCardList(Dictionary<string, string> parameters) => Post<EntdirLoad>("GetCardList", parameters);

        /// <summary>
        /// 搜索名片 search, page
        /// </summary>
        public Task<EntdirLoad> SearchCardList(Dictionary<string, string> parameters) => Post<EntdirLoad>("SearchCardList", parameters);

        /// <summary>
        /// 我收藏的名片 page [, search]
        /// </summary>
        public Task<EntdirLoad> GetCollCardList(Dictionary<string, string> parameters) => Post<EntdirLoad>("GetCollCardList", parameters);

        /// <summary>
        /// 收藏名片
        /// </summary>
        public Task<ServerState> AddCard(int id) => Post<ServerState>("AddCard", new Dictionary<string, string> { { "id", id.ToString() } });

        /// <summary>
        /// 删除收藏
        /// </summary>
        public Task<ServerState> DelCard(int id) => Post<ServerState>("DelCard", new Dictionary<string, string> { { "id", id.ToString() } });

        /// <summary>
        /// 我要出现在钢企名录
        /// </summary>
        public Task<ServerState> UPUserShow() => Post<ServerState>("UPUserShow", null);

        /// <summary>
        /// 全部省份
        /// </summary>
        public Task<BaseListResult<Citys>> GetCardProvince() => Post<BaseListResult<Citys>>("GetCardProvince", null);

        /// <summary>
        /// 省份下的城市
        /// </summary>
        public Task<BaseListResult<Citys>> GetCardCity(int id) => Post<BaseListResult<Citys>>("GetCardCity", new Dictionary<string, string> { { "id", id.ToString() } });

        static async Task<T> Post<T>(string action, Dictionary<string, string> parameters)
        {
            string ret = await ApiClient.PostAsync("entdir", action, parameters);
            if (string.IsNullOrEmpty(ret))
            {
                // The fallback is built as JSON and then converted, so one generic path serves
                // EntdirLoad, ServerState and BaseListResult. ToObject ignores properties that T
                // doesn't have by default, and it fills status and error where T declares them.
                return JObject.FromObject(new { status = -100, error = "访问服务器失败" }).ToObject<T>();
            }
            return JObject.Parse(ret).ToObject<T>();
        }
    }
}

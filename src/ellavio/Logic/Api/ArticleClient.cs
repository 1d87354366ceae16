/*
 * Wraps the article endpoints: every request is a POST through ApiClient to the "article" module,
 * with an action name and form parameters. Most methods go through the generic Post, which
 * deserializes the JSON reply into the requested type. When the reply is null or empty, Post
 * returns a fallback supplied by the caller with status -100. GetCMSContent1 parses its reply by
 * hand because its list mixes date separators and news items. GetHotsearch and GetContentText read
 * a single field from a raw JObject.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ellavio.Model.Massage;
using ellavio.Model.News;
using ellavio.Model.Server;
using ellavio.Model.View;

namespace ellavio.Logic.Api
{
    /// <summary>
    /// 资讯接口
    /// </summary>
    class ArticleClient
    {
        /// <summary>
        /// This error text is placed only in the ServerState fallbacks, so callers of Praise,
        /// DelPraise and UpShareArticleCount have a message to show when no reply arrives.
        /// </summary>
        const string ServerError = "访问服务器失败";

        /// <summary>
        /// The fallback is returned as is, so status -100 is how callers tell a missing reply from
        /// a server answer. A non-empty reply that isn't valid JSON makes DeserializeObject throw
        /// instead.
        /// </summary>
        static async Task<T> Post<T>(string a, Dictionary<string, string> postParams, T error)
        {
            var response = await ApiClient.PostAsync("article", a, postParams);
            if (string.IsNullOrEmpty(response))
            {
                return error;
            }
            return JsonConvert.DeserializeObject<T>(response);
        }

        /// <summary>
        /// Builds the single-field form used by every per-article action.
        /// </summary>
        static Dictionary<string, string> Aid(int aid)
        {
            return new Dictionary<string, string> { { "aid", aid.ToString() } };
        }

        /// <summary>
        /// 获取全部频道
        /// </summary>
        public Task<ClassLoad> GetAllClass()
        {
            return Post("GetAllClass", null, new ClassLoad { status = -100 });
        }

        /// <summary>
        /// 频道文章列表(aid/retime为上一页最后一条，首页传0)
        /// </summary>
        public Task<NewsLoad> GetArticleList2(int tid, int aid, int retime, double longitude, double latitude)
        {
            // Coordinates use the invariant culture so 31.2 is always sent as "31.2", never "31,2"
            // on a device with a comma decimal separator.
            var p = new Dictionary<string, string>
            {
                { "tid", tid.ToString() },
                { "aid", aid.ToString() },
                { "retime", retime.ToString() },
                { "longitude", longitude.ToString(System.Globalization.CultureInfo.InvariantCulture) },
                { "latitude", latitude.ToString(System.Globalization.CultureInfo.InvariantCulture) }
            };
            return Post("GetArticleList2", p, new NewsLoad { status = -100 });
        }

        /// <summary>
        /// 快讯列表(日期分隔与快讯)
        /// </summary>
        public async Task<FastNewsLoad> GetCMSContent1(int page)
        {
            var response = await ApiClient.PostAsync("article", "GetCMSContent1", new Dictionary<string, string> { { "page", page.ToString() } });
            // The result starts with status -100 and an empty list, so a missing reply still gives
            // callers a list they can iterate.
            var load = new FastNewsLoad { status = -100, FastnewsList = new List<object>() };
            if (string.IsNullOrEmpty(response))
            {
                return load;
            }
            var jo = JObject.Parse(response);
            // Any status other than 1 returns the load with that status and an empty list.
            load.status = jo.Value<int>("status");
            if (load.status == 1)
            {
                foreach (JObject item in jo["data"])
                {
                    // Items that carry a dtDay property become FastNewsdtSplit day separators, and
                    // all others become FastMessage. Both go into the same object list in server
                    // order.
                    if (item.Property("dtDay") != null)
                        load.FastnewsList.Add(item.ToObject<FastNewsdtSplit>());
                    else
                        load.FastnewsList.Add(item.ToObject<FastMessage>());
                }
            }
            return load;
        }

        /// <summary>
        /// 搜索文章(lastid为上一页最后一条，首页传0)
        /// </summary>
        public Task<NewsLoad> GetArticleSearch(string key, int lastid)
        {
            var p = new Dictionary<string, string> { { "key", key }, { "lastid", lastid.ToString() } };
            return Post("GetArticleSearch", p, new NewsLoad { status = -100, lastid = -1 });
        }

        /// <summary>
        /// 热门搜索词
        /// </summary>
        public async Task<JArray> GetHotsearch()
        {
            // The fallback is an empty JObject, so a missing reply and a reply without data both
            // end as an empty JArray.
            var result = await Post("GetHotsearch", null, new JObject());
            return result.Value<JArray>("data") ?? new JArray();
        }

        /// <summary>
        /// 文章详情
        /// </summary>
        public Task<ArticleLoad> GetArticleByID(int id)
        {
            return Post("GetArticleByID", Aid(id), new ArticleLoad { status = -100 });
        }

        /// <summary>
        /// 阅读数加一
        /// </summary>
        public Task<ReadCount> UpReadArticleCount(int aid)
        {
            return Post("UpReadArticleCount", Aid(aid), new ReadCount { status = -100 });
        }

        /// <summary>
        /// 相关新闻(tid 0为精选)
        /// </summary>
        public Task<NewsLoad> GetFiveArticle(int tid)
        {
            return Post("GetFiveArticle", new Dictionary<string, string> { { "tid", tid.ToString() } }, new NewsLoad { status = -100 });
        }

        /// <summary>
        /// 文章纯文本(听新闻)
        /// </summary>
        public async Task<string> GetContentText(int aid)
        {
            var result = await Post("GetContentText", Aid(aid), new JObject());
            // Only status 1 returns the text. The empty fallback has no status, so Value<int>
            // reads it as 0 and the method returns null.
            return result.Value<int>("status") == 1 ? result.Value<string>("data") : null;
        }

        /// <summary>
        /// 点赞，返回点赞数
        /// </summary>
        public Task<ServerState> Praise(int aid)
        {
            // Per the summary, the server returns the new like count inside ServerState. A missing
            // reply gives status -100 with the ServerError text.
            return Post("Praise", Aid(aid), new ServerState { status = -100, error = ServerError });
        }

        /// <summary>
        /// 取消点赞，返回点赞数
        /// </summary>
        public Task<ServerState> DelPraise(int aid)
        {
            return Post("DelPraise", Aid(aid), new ServerState { status = -100, error = ServerError });
        }

        /// <summary>
        /// 分享数加一
        /// </summary>
        public Task<ServerState> UpShareArticleCount(int aid)
        {
            return Post("UpShareArticleCount", Aid(aid), new ServerState { status = -100, error = ServerError });
        }
    }
}

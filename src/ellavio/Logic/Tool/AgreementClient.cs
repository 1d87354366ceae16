/*
 * Calls the "contract" module through ApiClient to list, delete and upload electronic contract
 * templates. The list is parsed by hand. Delete and upload share Post, which returns a ServerState
 * and substitutes status -100 with an error text when no reply arrives.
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
    /// 电子合同模板
    /// </summary>
    class AgreementClient
    {
        /// <summary>
        /// 合同模板列表
        /// </summary>
        public async Task<AgreementLoad> GetAllContract(int page)
        {
            // Unlike the other calls, this one sets no -100 fallback. With no reply, the load is
            // returned exactly as it was constructed.
            AgreementLoad load = new AgreementLoad();
            string ret = await ApiClient.PostAsync("contract", "GetAllContract", new Dictionary<string, string> { { "page", page.ToString() } });
            if (!string.IsNullOrEmpty(ret))
            {
                JObject jo = JObject.Parse(ret);
                load.status = jo.Value<int>("status");
                if (load.status == 1)
                {
                    // The template list is filled only on status 1. Otherwise only status is set.
                    load.ListAgreement = jo["data"].ToObject<List<Agreement>>();
                }
            }
            return load;
        }

        /// <summary>
        /// 删除合同模板
        /// </summary>
        public Task<ServerState> DelContract(string id) => Post("DelContract", new Dictionary<string, string> { { "id", id } });

        /// <summary>
        /// 上传合同模板 images: 小图,大图|小图,大图...
        /// </summary>
        public Task<ServerState> AddContract(string name, string companyshort, string images) =>
            Post("AddContract", new Dictionary<string, string> { { "name", name }, { "companyshort", companyshort ?? "" }, { "images", images } });

        static async Task<ServerState> Post(string action, Dictionary<string, string> parameters)
        {
            string ret = await ApiClient.PostAsync("contract", action, parameters);
            if (string.IsNullOrEmpty(ret))
            {
                return new ServerState() { status = -100, error = "访问服务器失败" };
            }
            // A reply that isn't a JSON object makes JObject.Parse throw instead of returning an
            // error state.
            return JObject.Parse(ret).ToObject<ServerState>();
        }
    }
}

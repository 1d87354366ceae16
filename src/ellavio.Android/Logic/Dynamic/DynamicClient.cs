/*
 * Wraps the "circledynamic" server service. Each method posts a method name and string parameters
 * through ApiClient.PostAsync, parses the JSON reply into a model, and both returns that model and
 * broadcasts it through MessagingCenter under the matching ...Complated key. Pages can therefore
 * either await a call or subscribe to its message. An empty reply becomes a status of 0 or -100,
 * or an empty list. Malformed JSON makes JObject.Parse throw, except in GetNewsDunamic, and the
 * exception reaches the caller with no message sent.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ellavio.Logic.Api;
using ellavio.Logic.Utility;
using ellavio.Model;
using ellavio.Model.Dynamic;
using ellavio.Model.Server;
using Xamarin.Forms;

namespace ellavio.Logic.Dynamic
{
    class DynamicClient
    {

        /// <summary>
        /// Message keys are public so subscribers can listen with the same string that the matching
        /// method sends.
        /// </summary>
        public const string GetDunamicNewComplated = "GetDunamicNewComplated";

        /// <summary>
        /// uid 个人的dynamic  did = 0 拿最新 did!=0 分页
        /// </summary>
        /// <param name="did"></param>
        /// <param name="uid"></param>
        /// <returns></returns>
        public async Task<DynamicLoad> GetDunamicNew(int did, int uid)
        {
            DynamicLoad dl = new DynamicLoad();
            var serviceName = "circledynamic";
            var method = "GetDunamicNew";
            var dic = new Dictionary<string, string>();
            dic.Add("did", did.ToString());
            dic.Add("uid", uid.ToString());
            var result = await ApiClient.PostAsync(serviceName, method, dic);
            // An empty or null reply returns status 0 without sending GetDunamicNewComplated, so
            // subscribers only hear about replies that reached the parser.
            if (result == null || result == "")
            {
                dl.status = 0;
                return dl;
            }
            var json = JObject.Parse(result);
            if (json != null)
            {
                dl.status = json.Value<int>("status");
                // The data list is filled only for status 1; for any other status, dl.data keeps
                // whatever DynamicLoad's constructor left in it.
                if (dl.status == 1)
                {
                    var dataJson = json["data"];
                    dl.data = dataJson.ToObject<List<DynamicMessage>>();
                }
            }
            MessagingCenter.Send<DynamicClient, DynamicLoad>(this, GetDunamicNewComplated, dl);
            return dl;
        }

        public const string GetDunamicUserNewComplated = "GetDunamicUserNewComplated";

        /// <summary>
        /// ruid 查看的用户  cuid 当前用户  did=0 第一次获取，did!=0 分页
        /// </summary>
        /// <param name="ruid"></param>
        /// <param name="did"></param>
        /// <returns></returns>
        public async Task<DynamicLoad> GetDunamicUserNew(int ruid, int cuid, int did)
        {
            DynamicLoad dl = new DynamicLoad();
            var serviceName = "circledynamic";
            var method = "GetDunamicUserNew";
            var dic = new Dictionary<string, string>();
            dic.Add("ruid", "" + ruid);
            dic.Add("cuid", "" + cuid);
            dic.Add("did", "" + did);
            var result = await ApiClient.PostAsync(serviceName, method, dic);
            // As in GetDunamicNew, an empty reply returns status 0 and skips the message.
            if (result == null || result == "")
            {
                dl.status = 0;
                return dl;
            }
            var json = JObject.Parse(result);
            if (json != null)
            {
                dl.status = json.Value<int>("status");
                if (dl.status == 1)
                {
                    var dataJson = json["data"];
                    dl.data = dataJson.ToObject<List<DynamicMessage>>();
                }
            }
            MessagingCenter.Send<DynamicClient, DynamicLoad>(this, GetDunamicUserNewComplated, dl);
            return dl;
        }

        public const string AddDunamicPraiseComplated = "AddDunamicPraiseComplated";
        public async Task<ServerState> AddDunamicPraise(int uid, int cid)
        {
            var serviceName = "circledynamic";
            var method = "AddDunamicPraise";
            var dic = new Dictionary<string, string>();
            dic.Add("uid", "" + uid);
            dic.Add("cid", "" + cid);
            var result = await ApiClient.PostAsync(serviceName, method, dic);
            // Unlike the two load methods, a failed call here still sends the completion message,
            // using status -100 and an error text, so subscribers can react to the failure.
            if (string.IsNullOrEmpty(result))
            {
                ServerState ss = new ServerState() { status = -100, error = "访问服务器失败" };
                MessagingCenter.Send<DynamicClient, ServerState>(this, AddDunamicPraiseComplated, ss);
                return ss;
            }
            var json = JObject.Parse(result).ToObject<ServerState>();
            MessagingCenter.Send<DynamicClient, ServerState>(this, AddDunamicPraiseComplated, json);
            return json;
        }

        public const string DelDunamicPraiseComplated = "DelDunamicPraiseComplated";
        public async Task<ServerState> DelDunamicPraise(int cid)
        {
            var serviceName = "circledynamic";
            var method = "DelDunamicPraise";
            var dic = new Dictionary<string, string>();
            dic.Add("cid", "" + cid);
            var result = await ApiClient.PostAsync(serviceName, method, dic);
            if (string.IsNullOrEmpty(result))
            {
                ServerState ss = new ServerState() { status = -100, error = "访问服务器失败" };
                MessagingCenter.Send<DynamicClient, ServerState>(this, DelDunamicPraiseComplated, ss);
                return ss;
            }
            var json = JObject.Parse(result).ToObject<ServerState>();
            MessagingCenter.Send<DynamicClient, ServerState>(this, DelDunamicPraiseComplated, json);
            return json;
        }
        public const string DelDynamicComplated = "DelDynamicComplated";
        /// <summary>
        /// The reply is returned as a DynamicStateModel, which also carries the id of the deleted
        /// item.
        /// </summary>
        public async Task<DynamicStateModel> DelDynamic(int did)
        {
            var serviceName = "circledynamic";
            var method = "DelDynamic";
            var dic = new Dictionary<string, string>();
            dic.Add("did", "" + did);
            var result = await ApiClient.PostAsync(serviceName, method, dic);
            if (string.IsNullOrEmpty(result))
            {
                DynamicStateModel ss2 = new DynamicStateModel() { status = -100, error = "访问服务器失败" };
                MessagingCenter.Send<DynamicClient, DynamicStateModel>(this, DelDynamicComplated, ss2);
                return ss2;
            }
            var json = JObject.Parse(result).ToObject<DynamicStateModel>();
            // Falls back to an empty model so the did assignment below has an object to write to.
            if (json == null)
            {
                json = new DynamicStateModel();
            }
            // The requested id is copied onto the reply, so a subscriber can tell which item the
            // server answered about even when the reply does not echo it.
            json.did = did;
            MessagingCenter.Send<DynamicClient, DynamicStateModel>(this, DelDynamicComplated, json);
            return json;
        }


        public const string GetNewsDunamicComplated = "GetNewsDunamicComplated";
        public async Task<List<DynamicInfo>> GetNewsDunamic(int uid)
        {

            List<DynamicInfo> dunamicInfo = new List<DynamicInfo>();
            var serviceName = "circledynamic";
            var method = "GetNewsDunamic";
            var dic = new Dictionary<string, string>();
            dic.Add("uid", "" + uid);
            var result = await ApiClient.PostAsync(serviceName, method, dic);
            // The literal text "null" is treated like an empty reply. Both cases, and any parse
            // failure caught below, publish and return an empty list rather than null.
            if (!string.IsNullOrEmpty(result) && result != "null")
            {
                try
                {
                    // The reply for this method is expected to be a bare JSON array, not the
                    // status/data object used by the load methods.
                    var jarray = JArray.Parse(result);
                    dunamicInfo = jarray.ToObject<List<DynamicInfo>>();
                }
                catch (Exception)
                {
                    dunamicInfo = new List<DynamicInfo>();


                }



            }

            Xamarin.Forms.MessagingCenter.Send<DynamicClient, List<DynamicInfo>>(this, GetNewsDunamicComplated, dunamicInfo);
            return dunamicInfo;

        }

        public const string UpNewsDunamicStateComplated = "UpNewsDunamicStateComplated";
        public async Task<DynamicStateModel> UpNewsDunamicState()
        {
            // Sends no parameters, so the server must work out from the session which items to
            // update.
            var result = await ApiClient.PostAsync("circledynamic", "UpNewsDunamicState", new Dictionary<string, string>());
            if (string.IsNullOrEmpty(result))
            {
                DynamicStateModel ss = new DynamicStateModel() { status = -100, error = "访问服务器失败" };
                Xamarin.Forms.MessagingCenter.Send<DynamicClient, DynamicStateModel>(this, UpNewsDunamicStateComplated, ss);
                return ss;
            }
            var json = JObject.Parse(result).ToObject<DynamicStateModel>();
            if (json == null)
            {
                json = new DynamicStateModel();
            }
            Xamarin.Forms.MessagingCenter.Send<DynamicClient, DynamicStateModel>(this, UpNewsDunamicStateComplated, json);
            return json;

        }
        public const string AddDynamicComplated = "AddDynamicComplated";
        /// <summary>
        /// The content, imgs and link strings are forwarded as they are given, with no encoding or
        /// checks done here.
        /// </summary>
        public async Task<DynamicStateModel> AddDynamic(int uid, string content, string imgs, string link)
        {
            var serviceName = "circledynamic";
            var method = "AddDynamic";
            var dic = new Dictionary<string, string>();
            dic.Add("uid", "" + uid);
            dic.Add("content", content);
            dic.Add("imgs", imgs);
            dic.Add("link", link);
            var result = await ApiClient.PostAsync(serviceName, method, dic);

            if (string.IsNullOrEmpty(result))
            {
                DynamicStateModel ss = new DynamicStateModel() { status = -100, error = "访问服务器失败" };
                Xamarin.Forms.MessagingCenter.Send<DynamicClient, DynamicStateModel>(this, AddDynamicComplated, ss);
                return ss;
            }

            var json = JObject.Parse(result).ToObject<DynamicStateModel>();
            if (json == null)
            {
                json = new DynamicStateModel();
            }
            Xamarin.Forms.MessagingCenter.Send<DynamicClient, DynamicStateModel>(this, AddDynamicComplated, json);
            return json;


        }



    }
}

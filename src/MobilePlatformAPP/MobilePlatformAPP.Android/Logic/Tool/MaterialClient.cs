/*
 * Fetches Steel, Trade and Standard lists and material offers from the server's texture endpoints,
 * and posts form data to three .ashx handler pages. Each method awaits an ApiClient call, parses
 * the JSON reply with Newtonsoft's JObject and returns a model. On some outcomes it also
 * broadcasts that model through Xamarin.Forms MessagingCenter under one of the keys below, so a
 * page can either await the call or subscribe. The list lookups broadcast only on status 1; the
 * handler-page calls broadcast whatever non-empty reply arrives.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using ellavio.Logic.Api;
using ellavio.Model.Server;
using ellavio.Model.Tool;
using Xamarin.Forms;
using Newtonsoft.Json.Linq;

namespace ellavio.Logic.Tool
{
	class MaterialClient
	{
		/// <summary>
		/// Message keys for MessagingCenter: a subscriber hears a result only if it subscribes with
		/// sender type MaterialClient, the same key string, and the payload type the matching
		/// method sends, such as SteelLoad for GetOfferSteelComplated.
		/// </summary>
		public const string GetOfferSteelComplated = "GetOfferSteelComplated";

		public const string GetOfferSteelByTypeComplated = "GetOfferSteelByTypeComplated";

		public const string GetOfferTradeByTypeComplated = "GetOfferTradeByTypeComplated";

		public const string GetTextureStandardByTypeComplated = "GetTextureStandardByTypeComplated";

		public const string GetOfferComplated = "GetOfferComplated";

		public const string CreateTextureComplated = "CreateTextureComplated";

		public const string DoecontractComplated = "DoecontractComplated";

		public const string DelImgComplated = "DelImgComplated";

		/// <summary>
		/// 获取主体材质的钢种  InHandMaterial   
		/// </summary>
		/// <returns></returns>
		public async System.Threading.Tasks.Task<SteelLoad> GetOfferSteel()
		{
			// Built before the request so every exit returns an object; after a failure, status
			// keeps the default of a new SteelLoad and data stays unset.
			SteelLoad sll = new SteelLoad();
			string ret = await ApiClient.PostAsync("texture", "GetOfferSteel");
			// Parse throws on a reply that isn't valid JSON, and the catch only logs, so callers
			// see a failure through status alone.
			try
			{
				JObject jo = JObject.Parse(ret);
				sll.status = jo.Value<int>("status");
				// Only status 1 counts as success; any other value leaves data unset and
				// broadcasts nothing. If status is 1 but the reply has no data, jo_data is null
				// and ToObject throws into the catch, leaving status 1 with no data and no
				// message.
				if (sll.status == 1)
				{
					JToken jo_data = jo["data"];
					sll.data = jo_data.ToObject<List<Steel>>();
					MessagingCenter.Send<MaterialClient, SteelLoad>(this, GetOfferSteelComplated, sll);
				}
			}
			catch (Exception)
			{
				Console.WriteLine("Exception=");
			}
			return sll;
		}


		/// <summary>
		/// 按获得某种钢材类型的钢种  InMaterial  
		/// </summary>
		/// <param name="type"> 钢材类型 </param>
		/// <returns></returns>
		public async System.Threading.Tasks.Task<SteelLoad> GetOfferSteelByType(int type)
		{
			SteelLoad sll = new SteelLoad();

			// type is sent as its decimal string, e.g. 3 as "3"; the reply then takes the same
			// parse, status check and broadcast path as GetOfferSteel.
			string ret = await ApiClient.PostAsync("texture", "GetOfferSteelByType", new Dictionary<string, string>() { { "type", type.ToString() } });
			try
			{
				JObject jo = JObject.Parse(ret);
				sll.status = jo.Value<int>("status");
				if (sll.status == 1)
				{
					JToken jo_data = jo["data"];
					sll.data = jo_data.ToObject<List<Steel>>();
					MessagingCenter.Send<MaterialClient, SteelLoad>(this, GetOfferSteelByTypeComplated, sll);
				}
			}
			catch (Exception)
			{
				Console.WriteLine("Exception=");
			}
			return sll;
		}

		/// <summary>
		/// 按获得某种钢材类型的厚度  InMaterial  
		/// </summary>
		/// <param name="type"> 钢材类型 </param>
		/// <returns></returns>
		public async System.Threading.Tasks.Task<TradeLoad> GetOfferTradeByType(int type,int stid)
		{
			TradeLoad tradeLoad = new TradeLoad();

			// Same pattern with two keys; data is read as a list of Trade.
			string ret = await ApiClient.PostAsync("texture", "GetOfferTradeByType", new Dictionary<string, string>() { { "type", type.ToString() }, { "stid", stid.ToString() } });
			try
			{
				JObject jo = JObject.Parse(ret);
				tradeLoad.status = jo.Value<int>("status");
				if (tradeLoad.status == 1)
				{
					JToken jo_data = jo["data"];
					tradeLoad.data = jo_data.ToObject<List<Trade>>();
					MessagingCenter.Send<MaterialClient, TradeLoad>(this, GetOfferTradeByTypeComplated, tradeLoad);
				}
			}
			catch (Exception)
			{
				Console.WriteLine("Exception=");
			}
			return tradeLoad;
		}

		/// <summary>
		/// 获得主体材质的标准  InHandMaterial2
		/// </summary>
		/// <param name="stid"></param>
		/// <param name="tid"></param>
		/// <returns></returns>
		public async System.Threading.Tasks.Task<StandardLoad> GetTextureStandardByType(int type, int stid, int tid)
		{
			StandardLoad standardLoad = new StandardLoad();

			string ret = await ApiClient.PostAsync("texture", "GetTextureStandardByType", new Dictionary<string, string>() { { "type", type.ToString() }, { "stid", stid.ToString() }, { "tid", tid.ToString() } });
			try
			{
				JObject jo = JObject.Parse(ret);
				standardLoad.status = jo.Value<int>("status");
				if (standardLoad.status == 1)
				{
					JToken jo_data = jo["data"];
					standardLoad.data = jo_data.ToObject<List<Model.Tool.Standard>>();
					MessagingCenter.Send<MaterialClient, StandardLoad>(this, GetTextureStandardByTypeComplated, standardLoad);
				}
			}
			catch (Exception)
			{
				Console.WriteLine("Exception=");
			}
			return standardLoad;
		}

		/// <summary>
		/// 获取材质样色 StuffView
		/// </summary>
		/// <param name="stid"></param>
		/// <param name="tid"></param>
		/// <param name="sid"></param>
		/// <returns></returns>
		public async System.Threading.Tasks.Task<MaterialOfferLoad> GetOffer(string stid,string tid, string sid)
		{

			var mol = new MaterialOfferLoad();

			// Unlike the lookups above there is no try here: a non-JSON reply throws to the
			// caller, and an empty one returns the fresh object without a broadcast.
			var state = await ApiClient.PostAsync("texture", "GetOffer", new Dictionary<string, string>() { { "stid", stid },{ "tid", tid },{ "sid", sid } });
			if (state != null && state.Length > 0)
            {
                var jo = JObject.Parse(state);
                // The whole reply, not only its data field, is mapped onto MaterialOfferLoad.
                mol = jo.ToObject<MaterialOfferLoad>();

                MessagingCenter.Send<MaterialClient, MaterialOfferLoad>(this, GetOfferComplated, mol);
            }
            return mol;
        }


		/// <summary>
		/// 创建材质样图CreateTexture.ashx
		/// </summary>
		/// <param name="postdata"></param>
		/// <returns></returns>
		public async System.Threading.Tasks.Task<CreateImageModel> CreateTexture(Dictionary<string, string> postdata)
		{
			// postdata goes unchanged to the handler page through MaterialPostAsync, instead of
			// the controller and action route used above.
			var state = await ApiClient.MaterialPostAsync("CreateTexture.ashx", postdata);
			if (state != null && state.Length > 0)
            {
                var jo = JObject.Parse(state);
                var server = jo.ToObject<CreateImageModel>();

                MessagingCenter.Send<MaterialClient, CreateImageModel>(this, CreateTextureComplated, server);
                return server;
            }
            // A null or empty reply yields null with no broadcast, so callers must null-check the
            // result; Doecontract below behaves the same way.
            return null;       
        }


		/// <summary>
		/// 申请取样保存处理doecontract.ashx
		/// </summary>
		/// <param name="postdata"></param>
		/// <returns></returns>
		public async System.Threading.Tasks.Task<AgreementImageModel> Doecontract(Dictionary<string, string> postdata)
		{
			var state = await ApiClient.MaterialPostAsync("doecontract.ashx", postdata);
            if (state != null && state.Length > 0)
            {
                var jo = JObject.Parse(state);
                var server = jo.ToObject<AgreementImageModel>();

                MessagingCenter.Send<MaterialClient, AgreementImageModel>(this, DoecontractComplated, server);
                return server;
            }
            return null;
        }


		/// <summary>
		/// 删除图片
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		public async System.Threading.Tasks.Task<ServerState> DelImg(string url)
		{
			// Keeps the text after the last slash, e.g. "upload/2/a.jpg" gives "a.jpg"; with no
			// slash LastIndexOf is -1, so the name is the whole url. A null url throws before any
			// request is made.
			var imgName = url.Substring(url.LastIndexOf("/")+1);
            var state = await ApiClient.MaterialPostAsync("DelImg.ashx", new Dictionary<string, string>() { { "img", imgName } });
			// A failed call is not returned as null here: a ServerState with status -100 is both
			// broadcast and returned, so DelImgComplated subscribers also hear of failures.
			if(string.IsNullOrEmpty(state))
			{
				var err = new ServerState() { status = -100, error = "访问服务器失败" };
				MessagingCenter.Send<MaterialClient, ServerState>(this, DelImgComplated, err);
				return err;
			}
            var jo = JObject.Parse(state);
            var server = jo.ToObject<ServerState>();

            MessagingCenter.Send<MaterialClient, ServerState>(this, DelImgComplated, server);
            return server;
        }

		/// <summary>
		/// Sends the whole JArray as JSON text under imgs, where DelImg sends a single name under
		/// img; both broadcast under DelImgComplated, so a subscriber cannot tell which call a
		/// message came from.
		/// </summary>
		public async System.Threading.Tasks.Task<ServerState> DelImgs(JArray imgNames)
		{
			var state = await ApiClient.MaterialPostAsync("DelImg.ashx", new Dictionary<string, string>() { { "imgs", imgNames.ToString() } });
			if (string.IsNullOrEmpty(state))
			{
				var err = new ServerState() { status = -100, error = "访问服务器失败" };
				MessagingCenter.Send<MaterialClient, ServerState>(this, DelImgComplated, err);
				return err;
			}
			var jo = JObject.Parse(state);
			var server = jo.ToObject<ServerState>();

			MessagingCenter.Send<MaterialClient, ServerState>(this, DelImgComplated, server);
			return server;
		}
    }
}

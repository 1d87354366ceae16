/*
 * Calls the server's offer endpoints to submit image text, query a quotation state and remove an
 * image by file name. LoadOfferImgNew and LoadCumulativeImg both return and broadcast a
 * ServerState, including a local status -100 state when the reply is null or empty.
 * GetQuotationState and RemoveImg only return. No method catches parse errors, so a non-JSON reply
 * throws to the caller.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using ellavio.Logic.Api;
using ellavio.Model.Server;
using Xamarin.Forms;
using Newtonsoft.Json.Linq;
namespace ellavio.Logic.Tool
{
	class OfferClient
	{
		public const string LoadCumulativeImgComplated = "LoadCumulativeImgComplated";

		public const string LoadOfferImgNewComplated = "LoadOfferImgNewComplated";

		public const string RemoveImgComplated = "RemoveImgComplated";

		/// <summary>
		/// 新增图片 ccd
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public async System.Threading.Tasks.Task<ServerState> LoadOfferImgNew(string obj)
		{
			// obj is sent as-is under the text key; an empty reply still produces a broadcast, so
			// subscribers get one message per call unless parsing fails.
			var state = await ApiClient.PostAsync("offer", "LoadOfferImgNew", new Dictionary<string, string>() { { "text", obj} });
			if (string.IsNullOrEmpty(state))
			{ 
				var err = new ServerState() { status = -100, error = "访问服务器失败" };
				MessagingCenter.Send<OfferClient, ServerState>(this, LoadOfferImgNewComplated, err);
				return err;
			}
            var jo = JObject.Parse(state);
            var server = jo.ToObject<ServerState>();

            MessagingCenter.Send<OfferClient, ServerState>(this, LoadOfferImgNewComplated, server);
            return server;
        }



		/// <summary>
		/// 累计图片
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public async System.Threading.Tasks.Task<ServerState> LoadCumulativeImg(string obj)
		{
			var state = await ApiClient.PostAsync("offer", "LoadCumulativeImg", new Dictionary<string, string>() { { "text", obj} });
			if (string.IsNullOrEmpty(state))
			{
				var err = new ServerState() { status = -100, error = "访问服务器失败" };
				MessagingCenter.Send<OfferClient, ServerState>(this, LoadCumulativeImgComplated, err);
				return err;
			}
            var jo = JObject.Parse(state);
            var server = jo.ToObject<ServerState>();

            MessagingCenter.Send<OfferClient, ServerState>(this, LoadCumulativeImgComplated, server);
            return server;
        }


		/// <summary>
		/// 图片生成服务状态 (status 1 可生成)
		/// </summary>
		/// <returns></returns>
		public async System.Threading.Tasks.Task<ServerState> GetQuotationState()
		{
			// Returns the -100 failure state on an empty reply and never broadcasts.
			var state = await ApiClient.PostAsync("offer", "GetQuotationState");
			if (string.IsNullOrEmpty(state))
			{
				return new ServerState() { status = -100, error = "访问服务器失败" };
			}
			return JObject.Parse(state).ToObject<ServerState>();
		}


		/// <summary>
		/// 删除图片
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		public async System.Threading.Tasks.Task<JObject> RemoveImg(string url)
		{
			// Keeps the text after the last slash as the file name; a url with no slash is sent
			// whole.
			var filename = url.Substring(url.LastIndexOf("/")+1);
            var state = await ApiClient.PostAsync("offer", "RemoveImg", new Dictionary<string, string>() { { "filename", filename} });
			if (string.IsNullOrEmpty(state))
			{
				// The failure state is converted to a JObject so both paths share the return type;
				// a server reply is returned raw, not mapped to ServerState.
				return JObject.FromObject(new ServerState() { status = -100, error = "访问服务器失败" });
			}
			return JObject.Parse(state);
		}

    }
}

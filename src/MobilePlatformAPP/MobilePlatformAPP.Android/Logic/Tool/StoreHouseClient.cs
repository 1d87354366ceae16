/*
 * Requests the storehouse list with an empty form, maps the whole JSON reply onto StoreHouseLoad,
 * returns it and broadcasts it under GetStoreHouseComplated.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using ellavio.Logic.Api;
using ellavio.Model.Tool;
using Xamarin.Forms;
using Newtonsoft.Json.Linq;

namespace ellavio.Logic.Tool
{
	class StoreHouseClient
	{
		public const string GetStoreHouseComplated = "GetStoreHouseComplated";

		public const string SendStoreHouse = "SendStoreHouse";
		/// <summary>
		/// 获取安全库
		/// </summary>
		/// <returns></returns>
		public async System.Threading.Tasks.Task<StoreHouseLoad> GetStoreHouse()
		{
			StoreHouseLoad shl = new StoreHouseLoad();


			string ret = await ApiClient.PostAsync("storehouse", "GetStoreHouse", new Dictionary<string, string>()
			{

			});

			JObject jo = null;
			// A null or empty reply returns a fresh StoreHouseLoad with no broadcast; a non-JSON
			// reply throws to the caller.
			if (ret != null && ret.Length > 0)
			{
				jo = JObject.Parse(ret);
				shl = jo.ToObject<StoreHouseLoad>();

				MessagingCenter.Send<StoreHouseClient, StoreHouseLoad>(this, GetStoreHouseComplated, shl);
			}
			return shl;
		}
	}
}

/*
 * Loads Steel, Trade, Standard, LizhongVals and TradeTid data from the server's tools endpoints.
 * Every method follows one pattern: build an empty load object, await ApiClient.PostAsync with
 * string form fields, then parse the reply inside a try and copy status. Only when status is 1
 * does it read the data field, store it and broadcast the load through MessagingCenter under the
 * matching key. Parse and mapping failures are logged and swallowed, so they still return an
 * object, and callers must check both status and data.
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
	class ToolClient
	{
		/// <summary>
		/// MessagingCenter keys; subscribers must use sender type ToolClient and the payload type
		/// of the sending method, e.g. TradeLoad for the three trade keys and TradeTidLoad for
		/// GetTradeByTidComplated.
		/// </summary>
		public const string GetAllSteelComplated = "GetAllSteelComplated";

		public const string GetAllTradeComplated = "GetAllTradeComplated";

		public const string GetCumulativeSteelComplated = "GetCumulativeSteelComplated";

		public const string GetCumulativeTradeComplated = "GetCumulativeTradeComplated";

		public const string GetCumulativeStandardComplated ="GetCumulativeStandardComplated";

		public const string GetLizhongValsComplated ="GetLizhongValsComplated";


		public const string GetAllTradeByTypeComplated = "GetAllTradeByTypeComplated";

		public const string GetTradeByTidComplated = "GetTradeByTidComplated";


		public const string SendSelectSteel = "SendSelectSteel";

		public const string SendSelectTrade = "SendSelectTrade";

		public const string SendSelectStandard = "SendSelectStandard";
		/// <summary>
		/// 获取特殊钢钢种
		/// </summary>
		/// <returns></returns>
		public async System.Threading.Tasks.Task<SteelLoad> GetAllSteel()
		{
			// Returned on every path that completes; on failure, status keeps the default of a new
			// SteelLoad and data stays unset.
			SteelLoad sll = new SteelLoad();
			// The request is made outside the try, so an exception thrown by the call itself
			// reaches the caller; only parsing and mapping are guarded.
			string ret = await ApiClient.PostAsync("tools", "GatAllSteel");
			try
			{
				JObject jo = JObject.Parse(ret);
				sll.status = jo.Value<int>("status");
				// A status other than 1 leaves data unset and sends nothing. A status 1 reply that
				// lacks data makes jo_data null, so ToObject throws into the catch and the caller
				// sees status 1 with data unset and no broadcast.
				if (sll.status == 1)
				{
					JToken jo_data = jo["data"];
					sll.data = jo_data.ToObject<List<Steel>>();
					MessagingCenter.Send<ToolClient, SteelLoad>(this, GetAllSteelComplated, sll);
				}
			}
			catch (Exception)
			{
				Console.WriteLine("Exception=");
			}
			return sll;
		}


		/// <summary>
		/// 获取常用钢钢种
		/// </summary>
		/// <returns></returns>
		public async System.Threading.Tasks.Task<SteelLoad> GetCumulativeSteel()
		{
			SteelLoad sll = new SteelLoad();
			// Same pattern as GetAllSteel, against GetCumulativeSteel, broadcasting under
			// GetCumulativeSteelComplated.
			string ret = await ApiClient.PostAsync("tools", "GetCumulativeSteel");
			try
			{
				JObject jo = JObject.Parse(ret);
				sll.status = jo.Value<int>("status");
				if (sll.status == 1)
				{
					JToken jo_data = jo["data"];
					sll.data = jo_data.ToObject<List<Steel>>();
					MessagingCenter.Send<ToolClient, SteelLoad>(this, GetCumulativeSteelComplated, sll);
				}
			}
			catch (Exception)
			{
				Console.WriteLine("Exception=");
			}
			return sll;
		}



		/// <summary>
		/// 获取所有钢级
		/// </summary>
		/// <returns></returns>
		public async System.Threading.Tasks.Task<TradeLoad> GetAllTrade()
		{
			TradeLoad tradeLoad = new TradeLoad();

			// Sent with an empty form dictionary; data is read as a list of Trade.
			string ret = await ApiClient.PostAsync("tools", "GetAllTrade", new Dictionary<string, string>()
			{

			});

			try
			{
				JObject jo = JObject.Parse(ret);
				tradeLoad.status = jo.Value<int>("status");
				if (tradeLoad.status == 1)
				{
					JToken jo_data = jo["data"];
					tradeLoad.data = jo_data.ToObject<List<Trade>>();
					MessagingCenter.Send<ToolClient, TradeLoad>(this, GetAllTradeComplated, tradeLoad);
				}
			}
			catch (Exception)
			{
				Console.WriteLine("Exception=");
			}
			return tradeLoad;
		}




		/// <summary>
		/// 获取常用钢级
		/// </summary>
		/// <param name="stid"></param>
		/// <returns></returns>
		public async System.Threading.Tasks.Task<TradeLoad> GetCumulativeTrade(string stid)
		{
			TradeLoad tradeLoad = new TradeLoad();

			// stid is sent as given, with no null or empty check, so validating it is left to the
			// caller.
			string ret = await ApiClient.PostAsync("tools", "GetCumulativeTrade", new Dictionary<string, string>()
			{
				{"stid",stid}
			});

			try
			{
				JObject jo = JObject.Parse(ret);
				tradeLoad.status = jo.Value<int>("status");
				if (tradeLoad.status == 1)
				{
					JToken jo_data = jo["data"];
					tradeLoad.data = jo_data.ToObject<List<Trade>>();
					MessagingCenter.Send<ToolClient, TradeLoad>(this, GetCumulativeTradeComplated, tradeLoad);
				}
			}
			catch (Exception)
			{
				Console.WriteLine("Exception=");
			}
			return tradeLoad;
		}


		/// <summary>
		/// 获取常用标准
		/// </summary>
		/// <param name="stid"></param>
		/// <param name="tid"></param>
		/// <returns></returns>
		public async System.Threading.Tasks.Task<StandardLoad> GetCumulativeStandard(string stid, string tid)
		{
			StandardLoad standardLoad = new StandardLoad();

			// Same path with stid and tid; data becomes a list of Model.Tool.Standard.
			string ret = await ApiClient.PostAsync("tools", "GetCumulativeStandard", new Dictionary<string, string>()
			{
				{"stid",stid},{"tid",tid}
			});

			try
			{
				JObject jo = JObject.Parse(ret);
				standardLoad.status = jo.Value<int>("status");
				if (standardLoad.status == 1)
				{
					JToken jo_data = jo["data"];
					standardLoad.data = jo_data.ToObject<List<Model.Tool.Standard>>();
					MessagingCenter.Send<ToolClient, StandardLoad>(this, GetCumulativeStandardComplated, standardLoad);
				}
			}
			catch (Exception)
			{
				Console.WriteLine("Exception=");
			}
			return standardLoad;
		}


		/// <summary>
		/// 获取理重值
		/// </summary>
		/// <param name="stid"></param>
		/// <param name="tid"></param>
		/// <param name="sid"></param>
		/// <returns></returns>
		public async System.Threading.Tasks.Task<LizhongValsLoad> GetLizhongVals(string stid, string tid, string sid)
		{
			LizhongValsLoad lizhongValsLoad = new LizhongValsLoad();

			// The three ids go out under stid, tid and sid; the reply's data becomes a list of
			// LizhongVals.
			string ret = await ApiClient.PostAsync("tools", "GetLizhongVals", new Dictionary<string, string>()
			{
				{"stid",stid},{"tid",tid}, {"sid",sid}
			});

			try
			{
				JObject jo = JObject.Parse(ret);
				lizhongValsLoad.status = jo.Value<int>("status");
				if (lizhongValsLoad.status == 1)
				{
					JToken jo_data = jo["data"];
					lizhongValsLoad.data = jo_data.ToObject<List<LizhongVals>>();
					MessagingCenter.Send<ToolClient, LizhongValsLoad>(this, GetLizhongValsComplated, lizhongValsLoad);
				}
			}
			catch (Exception)
			{
				Console.WriteLine("Exception=");
			}
			return lizhongValsLoad;
		}


		/// <summary>
		/// 获取所有钢级按照id
		/// </summary>
		/// <returns></returns>
		public async System.Threading.Tasks.Task<TradeLoad> GetAllTradeByType(string typeid)
		{
			TradeLoad tradeLoad = new TradeLoad();

			// The id is sent under the key typeid, not type as in MaterialClient.
			string ret = await ApiClient.PostAsync("tools", "GetAllTradeByType", new Dictionary<string, string>()
			{
				{"typeid", typeid}
			});

			try
			{
				JObject jo = JObject.Parse(ret);
				tradeLoad.status = jo.Value<int>("status");
				if (tradeLoad.status == 1)
				{
					JToken jo_data = jo["data"];
					tradeLoad.data = jo_data.ToObject<List<Trade>>();
					MessagingCenter.Send<ToolClient, TradeLoad>(this, GetAllTradeByTypeComplated, tradeLoad);
				}
			}
			catch (Exception)
			{
				Console.WriteLine("Exception=");
			}
			return tradeLoad;
		}



		/// <summary>
		/// 根据钢级ID获取钢级信息
		/// </summary>
		/// <param name="tid"></param>
		/// <returns></returns>
		public async System.Threading.Tasks.Task<TradeTidLoad> GetTradeByTid(string tid)
		{
			TradeTidLoad tradeTidLoad = new TradeTidLoad();

			string ret = await ApiClient.PostAsync("tools", "GetTradeByTid", new Dictionary<string, string>()
			{
				{"tid",tid}
			});

			try
			{
				JObject jo = JObject.Parse(ret);
				tradeTidLoad.status = jo.Value<int>("status");
				if (tradeTidLoad.status == 1)
				{
					JToken jo_data = jo["data"];
					// data here is a single object mapped to TradeTid, not a list; a reply whose
					// data is an array makes ToObject throw into the catch.
					tradeTidLoad.data = jo_data.ToObject<TradeTid>();
					MessagingCenter.Send<ToolClient, TradeTidLoad>(this, GetTradeByTidComplated, tradeTidLoad);
				}
			}
			catch (Exception)
			{
				Console.WriteLine("Exception=");
			}
			return tradeTidLoad;
		}		
	}
}

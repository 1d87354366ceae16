/*
 * Persists calculation, quote and last-selection data as JSON strings in CacheUtility under fixed
 * keys, and reads them back. Each Save writes a string. Each Get returns null when the key holds
 * null or an empty string; otherwise it parses the text with no try, so malformed stored text
 * throws to the caller.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Newtonsoft.Json.Linq;
using ellavio.Logic.Utility;
using ellavio.Model.Tool;
namespace ellavio.Logic.Tool
{
	class ToolDataCache
	{
		public void Save(CalculateDataCache DataCache)
		{
			CacheUtility.Add("DATACALCULATION_V2", DataCache.toJSON());
		}

		public void SaveOther(JArray jarray)
		{
			CacheUtility.Add("DATACALCULATION_V2_OTHER", jarray.ToString());
		}

		public void SaveLastdata(JObject json)
		{
			CacheUtility.Add("LastLzData", json.ToString());
		}


		public CalculateDataCache Get()
		{
			CalculateDataCache dataCache = new CalculateDataCache();
			// Get reads lasttime, totalnum, totalweight and datas, so the text that
			// CalculateDataCache.toJSON writes in Save must carry those keys.
			string val = (string)CacheUtility.Get("DATACALCULATION_V2");

			if (val != null && val.Length > 0)
			{
				var jo = JObject.Parse(val);
				dataCache.lasttime = jo.Value<long>("lasttime");
				dataCache.totalnum = jo.Value<int>("totalnum");
				dataCache.totalweight = jo.Value<double>("totalweight");
				// A zero count forces the weight to zero, e.g. stored totalnum 0 and totalweight
				// 12.5 come back as 0.0.
				if (dataCache.totalnum == 0)
				{
					dataCache.totalweight = 0.0;
				}

				// If datas is missing, jo_data is null and the ToObject call throws.
				JToken jo_data = jo["datas"];
				dataCache.datas = jo_data.ToObject<List<CalculateData>>();

				return dataCache;
			}
			return null;
		}


		public JArray GetOther()
		{
			string val = (string)CacheUtility.Get("DATACALCULATION_V2_OTHER");

			if (val != null && val.Length > 0)
			{
				return JArray.Parse(val);
			}
			return null;
		}

		public JObject GetLastdata()
		{
			string val = (string)CacheUtility.Get("LastLzData");

			if (val != null && val.Length > 0)
			{
				return JObject.Parse(val);
			}
			return null;
		}

		public void SaveQuote(QuoteDataCache quote)
		{
			CacheUtility.Add("DATAQUOTE_V2", quote.toJSON());
		}

		public void ClearQuote()
		{
			// Clearing writes an empty string instead of removing the key; GetQuote treats that
			// empty value as no quote and returns null.
			CacheUtility.Add("DATAQUOTE_V2", "");
		}

		public QuoteDataCache GetQuote()
		{
			QuoteDataCache dataCache = new QuoteDataCache();

			string val = (string)CacheUtility.Get("DATAQUOTE_V2");
			if (val != null && val.Length > 0)
			{
				var jo = JObject.Parse(val);
				dataCache.uid = jo.Value<int>("uid");
				dataCache.company = jo.Value<string>("company");
				dataCache.mobile = jo.Value<string>("mobile");
				dataCache.remark = jo.Value<string>("remark");
				JToken jo_data = jo["datas"];
				dataCache.datas = jo_data.ToObject<List<Quotedata>>();

				return dataCache;
			}

			return null;
		}

		public void SaveLastSelectCity(SelectCitysModel model)
		{
			CacheUtility.Add("LastSelectCity", Newtonsoft.Json.JsonConvert.SerializeObject(model));
		}

		public SelectCitysModel GetLastSelectCity()
		{
			var json = (string)CacheUtility.Get("LastSelectCity");
            if (json != null && json.Length > 0)
            {
                return JObject.Parse(json).ToObject<SelectCitysModel>();
            }
			return null;
		}
	}
}

/*
 * Supplies device positions through the geolocator plugin and turns them into addresses via the
 * server. GetLoction never returns null and falls back to a fixed default position, while
 * GetCurrentLocationNoDefault returns null on failure. ReverseAddress stores each status-1 result
 * in the memory cache under MemoryCacheLocationKey, which GetMemoryCacheLocation reads back.
 * ListenPositionChanged runs the same lookup for each position change.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Newtonsoft.Json.Linq;
using System.Net.NetworkInformation;
using Xamarin.Forms;
using ellavio.DS;
using ellavio.Model;
using ellavio.Logic.Api;

namespace ellavio.Logic.Utility
{
    public class LocationUtility
    {
        public const string MemoryCacheLocationKey = "MemoryCacheLocationKey";

        /// <summary>
        /// 获取当前位置
        /// </summary>
        internal static async Task<Position> GetLoction(bool fromCache = true, int requestLcationTimeOut = 10)
        {
            Position p = null;
            try
            {
                // A fresh fix waits up to the given number of seconds, 10 by default. A missing
                // last-known fix is handled by the null check below, and any thrown error by the
                // catch.
                if (fromCache)
                {
                    p = await CrossGeolocator.Current.GetLastKnownLocationAsync();
                }
                else
                {
                    p = await CrossGeolocator.Current.GetPositionAsync(TimeSpan.FromSeconds(requestLcationTimeOut));
                }
            }
            catch (Exception)
            {
                p = GetDefaultPosition();
            }
            if (p == null)
            {
                p = GetDefaultPosition();
            }
            return p;
        }

        /// <summary>
        /// 获取默认位置
        /// </summary>
        internal static Position GetDefaultPosition()
        {
            return new Position() { Longitude = 108.953389, Latitude = 34.265806 };
        }

        public static async Task<Position> GetCurrentLocationNoDefault()
        {
            Position p = null;
            try
            {
                p = await CrossGeolocator.Current.GetPositionAsync(TimeSpan.FromSeconds(10));
            }
            catch (Exception)
            {
            }
            return p;
        }

        /// <summary>
        /// Only subscribes, and each call adds another handler. The async void signature means
        /// callers cannot await it. The callback can receive null when the server lookup fails.
        /// </summary>
        public static async void ListenPositionChanged(Action<Model.Location> callback)
        {
            CrossGeolocator.Current.PositionChanged += async (sender, e) =>
            {
                if (e.Position != null)
                {
                    var loc = await ReverseAddress(e.Position);
                    callback(loc);
                }
            };
        }

        /// <summary>
        /// 逆地理查询
        /// </summary>
        public static async Task<Model.Location> ReverseAddress(Position position)
        {
            Model.Location location = null;
            string con = "index";
            string act = "ReverseAddress";
            Dictionary<string, string> par = new Dictionary<string, string>();
            par.Add("latitude", position.Latitude.ToString());
            par.Add("longitude", position.Longitude.ToString());
            // A null or malformed reply makes Parse throw, which the catch turns into a null
            // result.
            string data = await ApiClient.PostAsync(con, act, par);
            try
            {
                JObject o = JObject.Parse(data);
                if (o.Value<int>("status") == 1)
                {
                    JToken token = o["data"];
                    location = token.ToObject<Model.Location>();
                    if (location != null)
                    {
                        // The returned record carries the queried coordinates rather than any
                        // coordinates from the reply.
                        location.Latitude = position.Latitude;
                        location.Longitude = position.Longitude;
                    }
                    // Caches even a null deserialization result, replacing the previous entry.
                    MemoryCacheUtility.Add(MemoryCacheLocationKey, location);
                    return location;
                }
            }
            catch (Exception)
            {
            }
            return location;
        }

        public static Model.Location GetMemoryCacheLocation()
        {
            return (Model.Location)MemoryCacheUtility.Get(MemoryCacheLocationKey);
        }
    }
}

/*
 * Sends HTTP requests to the app's backend and hands raw results back for callers to parse. Every
 * request method builds a fresh client with a native message handler, a timeout and three headers
 * taken from ChatCache.user and Config. The PostAsync overloads fill in null parameters and all
 * end in the four-argument version, which returns the body text on status 200 and an empty string
 * otherwise, so callers treat empty as failure. GetAsync returns a stream or null, and
 * MaterialPostAsync posts to a second host with a longer timeout.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FormsControls.Base;
using Newtonsoft.Json;
using ellavio.Logic.Utility;
using System.Net.Http;
using ellavio.Model;
using System.Net.Http.Headers;
using System.IO;

namespace ellavio.Logic.Api
{
    class ApiClient
    {
        /// <summary>
        /// Builds "host/c/a" and appends getParams as an escaped query string; for example c
        /// "user", a "Find" and {"q":"a b","n":null} give "host/user/Find?q=a%20b&amp;n=".
        /// </summary>
        private static string FormatUrl(string c, string a, Dictionary<string, string> getParams)
        {           
            var url = string.Format("{0}/{1}/{2}", "http://api.mall.example/v1", c, a);
            if (getParams != null)
            {
                // The first pair gets "?" and every later pair "&"; a null or empty getParams
                // leaves the URL without a query.
                var sep = "?";
                foreach (var p in getParams)
                {
                    url += sep + Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "");
                    sep = "&";
                }
            }
            return url;
        }

        internal static async Task<string> PostAsync(string c, string a, Dictionary<string, string> postParams, Dictionary<string, string> getParams)
        {
            var httpClient = new HttpClient(new ModernHttpClient.NativeMessageHandler());
            // Five seconds; a timeout surfaces as an exception and so ends in the empty-string
            // result below.
            httpClient.Timeout = new TimeSpan(0, 0, 5);
            // These header reads happen before the try, so ChatCache.user must be set; without it
            // the call throws instead of returning empty.
            httpClient.DefaultRequestHeaders.Add("tokenid", ChatCache.user.tokenid);
            httpClient.DefaultRequestHeaders.Add("uid", ChatCache.user.id+"");
            httpClient.DefaultRequestHeaders.Add("build", Config.VersionCode);

            var url = FormatUrl(c, a, getParams);
            // A null postParams becomes an empty form body, since FormUrlEncodedContent does not
            // accept null.
            var content = new FormUrlEncodedContent(postParams ?? new Dictionary<string, string>());
            try
            {
                var r = await httpClient.PostAsync(url, content);
                // Only 200 counts as success; any other status, including other 2xx codes, yields
                // "".
                if (r.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    return await r.Content.ReadAsStringAsync();
                }
                else
                {
                    return "";
                }
            }
            catch(Exception e)
            {
                
                return "";
            }
        }

        internal static async Task<string> PostAsync(string c, string a, Dictionary<string, string> postParams)
        {
            return await PostAsync(c, a, postParams, null);
        }

        internal static async Task<string> PostAsync(string c, string a)
        {
            return await PostAsync(c, a, null, null);
        }

        internal static async Task<Stream> GetAsync(string c, string a, string mobile)
        {
            var httpClient = new HttpClient(new ModernHttpClient.NativeMessageHandler());
            httpClient.Timeout = new TimeSpan(0, 0, 5);
            httpClient.DefaultRequestHeaders.Add("tokenid", ChatCache.user.tokenid);
            httpClient.DefaultRequestHeaders.Add("uid", ChatCache.user.id + "");
            httpClient.DefaultRequestHeaders.Add("build", Config.VersionCode);

            // The URL has the shape host/c/a/?mobile=value, with the mobile value appended as
            // given.
            var url = "http://api.mall.example/v1" + "/" + c + "/" + a+"/"+"?mobile="+mobile;           
            try
            {
                // GetStreamAsync throws on a non-success status, which the catch turns into null,
                // so callers must check for null.
                var r = await httpClient.GetStreamAsync(url);
                return r;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        internal static async Task<string> MaterialPostAsync(string c, Dictionary<string, string> postParams, Dictionary<string, string> getParams = null)
        {
            var httpClient = new HttpClient(new ModernHttpClient.NativeMessageHandler());
            // Thirty-second timeout for this host, against five for the other calls.
            httpClient.Timeout = new TimeSpan(0, 0, 30);
            httpClient.DefaultRequestHeaders.Add("tokenid", ChatCache.user.tokenid);
            httpClient.DefaultRequestHeaders.Add("uid", ChatCache.user.id + "");
            httpClient.DefaultRequestHeaders.Add("build", Config.VersionCode);

            var url = string.Format("{0}/{1}", "http://textureapi.mall.example/", c);
            var content = new FormUrlEncodedContent(postParams ?? new Dictionary<string, string>());
            try
            {
                var r = await httpClient.PostAsync(url, content);
                if (r.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    return await r.Content.ReadAsStringAsync();
                }
                else
                {
                    return "";
                }
            }
            catch (Exception e)
            {
                return "";
            }
        }
    }
}

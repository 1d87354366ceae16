/*
 * Asks the server for upgrade information for the running app and turns the JSON reply into an
 * UpgradeInfo. Get sends the current version, the push registration id and a platform code. It
 * then uses VersionContrast against the reply's Minver and Minallow fields to set the update kind
 * and choose the download URL. An empty reply or a status other than 1 yields null.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using ellavio.DS;
using ellavio.Model;
using ellavio.Logic.Api;
using Xamarin.Forms;

namespace ellavio.Logic
{
    public class Upgrade
    {
        public static async Task<UpgradeInfo> Get()
        {
            string currVersion = ellavio.Model.Config.VersionName;
            IPush push = DependencyService.Get<IPush>();
            string rid = push.GetRegID();
            // 1 for iOS, 2 for every other platform.
            long os = Device.RuntimePlatform == "iOS" ? 1 : 2;

            string con = "appinfo";
            string act = "GetInfo";
            Dictionary<string, string> par = new Dictionary<string, string>();
            par.Add("version", currVersion);
            par.Add("devid", rid);
            par.Add("os", os.ToString());
            string data = await ApiClient.PostAsync(con, act, par);
            if (!string.IsNullOrEmpty(data))
            {
                JObject o = JObject.Parse(data);
                if (o != null)
                {
                    if (Convert.ToInt32(o["status"].ToString()) == 1)  //数据加载成功
                    {
                        UpgradeInfo info = new UpgradeInfo();
                        info.Title = o["data"]["Title"].ToString();
                        info.Content = o["data"]["Content"].ToString();
                        info.Version = o["data"]["Lastversion"].ToString();
                        /**比较服务器版本最小要求版本**/
                        int ret = VersionContrast(currVersion, o["data"]["Minver"].ToString());
                        //1、当前版本小于最新版本
                        info.IsHotUpdate = ret == 1 ? false : true;
                        // VersionContrast returns 3 only when the current version is higher than
                        // Minallow, so IsCancel is false when the versions are equal or the
                        // current one is lower.
                        int r = VersionContrast(currVersion, o["data"]["Minallow"].ToString());
                        //2、当前版本小于允许最小版	
                        info.IsCancel = r == 3 ? true : false;  //需要更新
                        // IsHotUpdate is true unless the current version is below Minver (result
                        // 1), and it selects Fileurl over Installurl.
                        if (info.IsHotUpdate)
                        {
                            info.Url = o["data"]["Fileurl"].ToString();
                        }
                        else
                        {
                            info.Url = o["data"]["Installurl"].ToString();
                        }
                        info.Action = Convert.ToInt32(o["data"]["Action"].ToString());
                        return info;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Compares dotted versions part by part over the shorter length. It returns 3 when A is
        /// higher, 1 when B is higher and 2 when the shared parts match. For "1.2.10" and "1.2.9"
        /// the third part gives 10 &gt; 9, so 3. For "1.2" and "1.2.1" only two parts are compared,
        /// so 2.
        /// </summary>
        public static int VersionContrast(string versionA, string versionB)
        {
            int ret = 0;
            string[] arr = versionA.Split('.');
            string[] brr = versionB.Split('.');
            int minLength = arr.Length >= brr.Length ? brr.Length : arr.Length;
            int a = 0;
            int b = 0;
            for (int i = 0; i < minLength; i++)
            {
                // A part that is not an integer parses as 0, so "1.x" compares like "1.0".
                int.TryParse(arr[i], out a);
                int.TryParse(brr[i], out b);
                if (a > b)
                {
                    ret = 3;
                    break;
                }
                else if (a < b)
                {
                    ret = 1;
                    break;
                }
            }
            if (ret == 0 && minLength > 0)
            {
                ret = 2;
            }
            return ret;
        }
    }
}

/*
 * Returns a per-install app id, generating it once and storing it in the file cache so later calls
 * return the same value.
 */
namespace ellavio.Logic.Utility
{
    public class DeviceUtility
    {
        public static string GetDeviceId()
        {
            string appid = (string)CacheUtility.Get("pelvinex_appidkey_v1");
            if (string.IsNullOrEmpty(appid))
            {
                appid = Plugin.DeviceInfo.CrossDeviceInfo.Current.GenerateAppId();
                CacheUtility.Add("pelvinex_appidkey_v1", appid);
            }
            return appid;
        }
    }
}

// Stand-in for Plugin.DeviceInfo: CrossDeviceInfo.Current.GenerateAppId() gives an id that stays the same
// on this machine (made from /etc/machine-id, or the machine and user names where there is none).
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        public static DeviceInfoImplementation Current { get; } = new DeviceInfoImplementation();
    }

    public class DeviceInfoImplementation
    {
        public string GenerateAppId()
        {
            string seed = null;
            try { if (File.Exists("/etc/machine-id")) seed = File.ReadAllText("/etc/machine-id").Trim(); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            if (string.IsNullOrEmpty(seed)) seed = Environment.MachineName + "/" + Environment.UserName;
            using (var md5 = MD5.Create())
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes("ellavio-appid:" + seed))).ToString();
        }
    }
}

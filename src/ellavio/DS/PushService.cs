using Xamarin.Forms;

namespace ellavio.DS
{
    /// <summary>
    /// IPush 实现: 设备的推送注册ID
    /// </summary>
    public class PushService : IPush
    {
        public string GetRegID()
        {
            return DeviceHook.Ask("push", "GetRegID", null) ?? "";
        }
    }
}

/*
 * Implements IPush by asking DeviceHook for the registration ID, which becomes an empty string
 * when there is no answer. It also turns an opened notification's extras into a PushData sent
 * through an app-wide message.
 */
using ellavio.Model.Massage;
using Newtonsoft.Json.Linq;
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

        /// <summary>
        /// 用户打开了推送通知(由平台的推送接收器调用): 通知的附加数据交给 App
        /// </summary>
        public static void OpenNotification(string extras)
        {
            // The extras must be a JSON object string; JObject.Parse throws on null or on any
            // other text.
            GM.App_ReceivePushData.Send(new PushData { ExtraData = JObject.Parse(extras) });
        }
    }
}

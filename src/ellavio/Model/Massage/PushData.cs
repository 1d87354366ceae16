/*
 * Wraps the extra JSON fields delivered with a push notification.
 */
using Newtonsoft.Json.Linq;

namespace ellavio.Model.Massage
{
    /// <summary>
    /// 推送通知打开时的数据
    /// </summary>
    public class PushData
    {
        public JObject ExtraData { get; set; }
    }
}

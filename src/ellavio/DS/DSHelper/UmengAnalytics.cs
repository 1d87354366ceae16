/*
 * Reports when a page starts and ends for analytics by passing PageStart or PageEnd with the page
 * name to DeviceHook.
 */
using Xamarin.Forms;

namespace ellavio.DS.DSHelper
{
    /// <summary>
    /// 友盟页面统计
    /// </summary>
    public static class UmengAnalytics
    {
        public static void PageStart(string name)
        {
            DeviceHook.Tell("analytics", "PageStart", name);
        }

        public static void PageEnd(string name)
        {
            DeviceHook.Tell("analytics", "PageEnd", name);
        }
    }
}

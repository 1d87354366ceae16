/*
 * Static helpers that forward share requests to DeviceHook.Ask under the "share" key, passing
 * title, text, link and image as positional arguments.
 */
using Xamarin.Forms;

namespace ellavio.DS.DSHelper
{
    /// <summary>
    /// 分享
    /// </summary>
    public static class Share
    {
        public static void ShareWeb(string title, string text, string url, string imageUrl)
        {
            DeviceHook.Ask("share", title, text, url, imageUrl);
        }

        public static void ShareText(string text, string url)
        {
            DeviceHook.Ask("share", null, text, url);
        }

        public static void ShareImage(string imageUrl)
        {
            // The three nulls keep imageUrl in the fifth position, matching the argument order
            // ShareWeb uses.
            DeviceHook.Ask("share", null, null, null, imageUrl);
        }
    }
}

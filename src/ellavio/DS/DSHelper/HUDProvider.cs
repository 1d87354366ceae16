/*
 * Shows short status overlays by passing a kind (toast, success, loading or dismiss) and the text
 * to DeviceHook. Dismiss sends null instead of text.
 */
using Xamarin.Forms;

namespace ellavio.DS.DSHelper
{
    /// <summary>
    /// 提示框与加载框
    /// </summary>
    public static class HUDProvider
    {
        public static void ShowToast(string text)
        {
            DeviceHook.Tell("toast", text);
        }

        public static void ShowSuccess(string text)
        {
            DeviceHook.Tell("success", text);
        }

        public static void ShowLoading(string text)
        {
            DeviceHook.Tell("loading", text);
        }

        public static void Dismiss()
        {
            DeviceHook.Tell("dismiss", null);
        }
    }
}

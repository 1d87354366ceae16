/*
 * Shows toast, success and loading overlays through DSHelper.HUDProvider and dismisses them; the
 * message defaults to null and is passed through unchanged. GetDPS repeats ScreenUtility's width
 * calculation but truncates the result to int: 1080 px at density 3 gives 359.
 */
using Acr.UserDialogs;
using Android.App;
using Xamarin.Forms;
using Android.Util;

namespace ellavio.Logic.Utility
{
    public class Toast
    {
        /// <summary>
        /// 提示
        /// </summary>
        public static void Show(string message = null)
        {
            DS.DSHelper.HUDProvider.ShowToast(message);
        }

        /// <summary>
        /// 成功
        /// </summary>
        public static void ShowSuccess(string message = null)
        {
            DS.DSHelper.HUDProvider.ShowSuccess(message);
        }

        /// <summary>
        /// 正在加载
        /// </summary>
        public static void ShowLoading(string message = null)
        {
            DS.DSHelper.HUDProvider.ShowLoading(message);
        }


        /// <summary>
        /// 取消
        /// </summary>
        public static void Dismiss()
        {
            DS.DSHelper.HUDProvider.Dismiss();
        }


        /// <summary>  
        /// 根据手机的屏幕分辨率从 px(像素) 转成为 dp单位，这样得到的是设备无关分辨率
        /// 这个值不是绝对的屏幕宽度，要减去一个时间宽度
        /// </summary>  
        public static int GetDPS()
        {
            Activity activity = Forms.Context as Activity;
            var metrics = new DisplayMetrics();
            activity.WindowManager.DefaultDisplay.GetMetrics(metrics);
            int w = metrics.WidthPixels;//屏幕宽度
            float s = metrics.Density;
            return (int)((w - 0.5f) / s);
        }
    }
}

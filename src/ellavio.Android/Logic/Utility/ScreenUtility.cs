/*
 * Converts the display's pixel width or height to density-independent units, using the current
 * Android activity's display metrics. Both methods subtract half a pixel before dividing by
 * density: 1080 px at density 3 gives 1079.5 / 3 ≈ 359.83.
 */
using Android.Util;
using Android.App;
using Xamarin.Forms;

namespace ellavio.Logic.Utility
{
    public class ScreenUtility
    {
        /// <summary>  
        /// 根据手机的屏幕分辨率从 px(像素) 转成为 dp单位，这样得到的是设备无关分辨率
        /// 这个值不是绝对的屏幕宽度，要减去一个时间宽度
        /// </summary>  
        public static double GetDPS()
        {
            // Requires Forms.Context to be an Activity; otherwise activity is null and the next
            // call throws.
            Activity activity = Forms.Context as Activity;
            var metrics = new DisplayMetrics();
            activity.WindowManager.DefaultDisplay.GetMetrics(metrics);
            int w = metrics.WidthPixels;//屏幕宽度
            float s = metrics.Density;
            return (w - 0.5f) / s;
        }

        ///<summary>  
        ///根据手机的屏幕分辨率从 px(像素) 转成为 dp单位，这样得到的是设备无关分辨率
        ///这个值是绝对的高度
        ///</summary>  
        public static double GetHeightDPS()
        {
            Activity activity = Forms.Context as Activity;
            var metrics = new DisplayMetrics();
            activity.WindowManager.DefaultDisplay.GetMetrics(metrics);
            int h = metrics.HeightPixels;//屏幕高度
            float s = metrics.Density;
            return (h - 0.5f) / s;
        }

    }
}

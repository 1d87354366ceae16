/*
 * Stops a page from being opened twice and throttles repeated taps, using one static table of
 * per-key timestamps. OpenPageVerification allows the open unless the key matches the full type
 * name of the topmost page. In that case it defers to DelayOperate, which allows the key through
 * only once per second. FindPage walks up the element tree to the hosting page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace ellavio.Logic.Utility
{
    /// <summary>
    /// 页面打开与重复点击控制
    /// </summary>
    public static class PageUtility
    {
        /// <summary>
        /// Holds the last accepted millisecond timestamp for each key. It is static and shared by
        /// all callers, so every access is locked.
        /// </summary>
        static readonly Dictionary<string, long> lastOperate = new Dictionary<string, long>();

        /// <summary>
        /// 页面是否可以打开(同一页面已在最上层时不再打开; 最上层页面以自己的名字校验时(如提交), 1秒内只放行一次)
        /// </summary>
        public static bool OpenPageVerification(string key)
        {
            // With no app or main page there is nothing to compare against, so the open is
            // allowed.
            INavigation nav = Application.Current?.MainPage?.Navigation;
            if (nav == null) return true;
            // A modal page sits above the navigation stack, so the modal top is checked first.
            Page top = nav.ModalStack.LastOrDefault() ?? nav.NavigationStack.LastOrDefault();
            // Example: if the key equals the top page's type name, it passes only when at least
            // 1000 ms have elapsed since the last accepted pass for that key.
            return top == null || top.GetType().FullName != key || DelayOperate(key);
        }

        /// <summary>
        /// 在指定毫秒内同一操作只执行一次
        /// </summary>
        public static bool DelayOperate(string key, long ms = 1000)
        {
            long now = TimeUtility.GetTimeStamp();
            lock (lastOperate)
            {
                long last;
                // A rejected call does not update the timestamp, so the window is measured from
                // the last accepted call.
                if (lastOperate.TryGetValue(key, out last) && now - last < ms) return false;
                lastOperate[key] = now;
                return true;
            }
        }

        /// <summary>
        /// 查找控件所在的页面
        /// </summary>
        public static Page FindPage(this Element element)
        {
            // Returns null when no ancestor is a Page.
            while (element != null && !(element is Page))
            {
                element = element.Parent;
            }
            return element as Page;
        }
    }
}

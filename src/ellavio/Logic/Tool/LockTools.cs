/*
 * A global flag that controls dialing, where true means a call may be made. Dialing callers set
 * IsLock to false, then await UnLock with a delay before it becomes true again. Init resets the
 * flag straight to true.
 */
using System;
using System.Threading.Tasks;

namespace ellavio.Logic.Tool
{
    /// <summary>
    /// 拨打电话的锁：IsLock 为 true 时可以拨打，拨打后置为 false，UnLock 到时后解锁（防止连续点击）
    /// </summary>
    public static class LockTools
    {
        public static bool IsLock { get; set; } = true;

        public static void Init()
        {
            IsLock = true;
        }

        /// <summary>
        /// Only the flag is set, and only after the delay. Overlapping UnLock calls each set it to
        /// true when their own delay ends, so the shortest pending delay decides when dialing
        /// reopens.
        /// </summary>
        public static async Task UnLock(TimeSpan time)
        {
            await Task.Delay(time);
            IsLock = true;
        }
    }
}

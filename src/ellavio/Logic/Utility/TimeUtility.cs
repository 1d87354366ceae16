/*
 * Converts between Unix timestamps and local DateTime values, and formats times for chat lists,
 * feeds and voice durations. All conversions count from a UTC 1970 epoch. GetTimeStamp,
 * GetSeparateDate and FormatUnixTime work in milliseconds, while FromUnixTime and the numeric
 * branch of GetDynamicCreatetimee take seconds. GetDynamicCreatetimee turns either a number or a
 * date string into milliseconds and passes it to GetSeparateDate.
 */
using System;

namespace ellavio.Logic.Utility
{
    /// <summary>
    /// 时间处理
    /// </summary>
    public class TimeUtility
    {
        /// <summary>
        /// Keeping the Utc kind lets ToLocalTime shift the results into the device's time zone.
        /// </summary>
        static readonly DateTime UnixStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// 当前时间戳(毫秒)
        /// </summary>
        public static long GetTimeStamp()
        {
            return (long)(DateTime.UtcNow - UnixStart).TotalMilliseconds;
        }

        /// <summary>
        /// Unix时间(秒)转本地时间
        /// </summary>
        public static DateTime FromUnixTime(int s)
        {
            return UnixStart.AddSeconds(s).ToLocalTime();
        }

        /// <summary>
        /// 聊天列表时间: 今天 HH:mm, 昨天, 今年 MM-dd, 其他 yyyy-MM-dd
        /// </summary>
        public static string GetNewShortTimeFomat(DateTime time)
        {
            DateTime today = DateTime.Today;
            // Compares dates only, so any time of day today shows as hours and minutes.
            if (time.Date == today) return time.ToString("HH:mm");
            // Matches only the calendar day before today; future dates fall through to the year
            // check.
            if (time.Date == today.AddDays(-1)) return "昨天";
            return time.Year == today.Year ? time.ToString("MM-dd") : time.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// 距今时间: 刚刚, N分钟前, N小时前, 今年 MM-dd, 其他 yyyy-MM-dd
        /// </summary>
        public static string GetSeparateDate(long ms)
        {
            DateTime time = UnixStart.AddMilliseconds(ms).ToLocalTime();
            // A future timestamp gives a negative span, which is under one minute and so shows 刚刚.
            TimeSpan span = DateTime.Now - time;
            if (span.TotalMinutes < 1) return "刚刚";
            if (span.TotalHours < 1) return (int)span.TotalMinutes + "分钟前";
            // The casts truncate: 59.9 minutes shows 59分钟前, and 2.25 hours shows 2小时前.
            if (span.TotalDays < 1) return (int)span.TotalHours + "小时前";
            return time.Year == DateTime.Now.Year ? time.ToString("MM-dd") : time.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// 时间戳(毫秒)格式化为 yyyy-MM-dd HH:mm
        /// </summary>
        public static string FormatUnixTime(long ms)
        {
            return UnixStart.AddMilliseconds(ms).ToLocalTime().ToString("yyyy-MM-dd HH:mm");
        }

        /// <summary>
        /// 动态发布时间(秒级时间戳或日期字符串)
        /// </summary>
        public static string GetDynamicCreatetimee(string createtime)
        {
            long s;
            DateTime time;
            // A numeric string is read as seconds and scaled up, so "1500000000" becomes
            // 1500000000000 ms.
            if (long.TryParse(createtime, out s)) return GetSeparateDate(s * 1000);
            // A date string is parsed as local time and converted back to UTC milliseconds. Input
            // that parses as neither is returned unchanged.
            if (DateTime.TryParse(createtime, out time)) return GetSeparateDate((long)(time.ToUniversalTime() - UnixStart).TotalMilliseconds);
            return createtime;
        }

        /// <summary>
        /// 语音时长(秒)格式化为 mm:ss
        /// </summary>
        public static string GetAudioTime(int s)
        {
            // Minutes are not folded into hours: 125 gives 02:05 and 3600 gives 60:00.
            return string.Format("{0:D2}:{1:D2}", s / 60, s % 60);
        }
    }
}

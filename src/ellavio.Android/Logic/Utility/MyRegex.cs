/*
 * Format checks with fixed patterns; each method matches the whole string and throws on null
 * input, as Regex.IsMatch does.
 */
using System.Text.RegularExpressions;

namespace ellavio.Logic.Utility
{
    class MyRegex
    {
        //检测匹配
        public static bool IsEmail(string str_Email)
        {
            return Regex.IsMatch(str_Email, @"^([\w.-]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$");
        }

        public static bool IsUrl(string url)
        {
            string patternUrl = @"^((http[s]?|ftp|mms):\/\/)*(\w+\.)+\w+[\w_.\/\w]*$";
            return Regex.IsMatch(url, patternUrl);
        }

        public static bool IsTelephone(string telephone)
        {
            // An optional 3- or 4-digit area code with a hyphen, then 6 to 8 digits.
            return Regex.IsMatch(telephone, @"^(\d{3,4}-)?\d{6,8}$");
        }

        public static bool IsMobile(string mobile)
        {
            // An optional +86 prefix, then 1 followed by exactly 10 digits.
            return Regex.IsMatch(mobile, @"^(\+86)?1\d{10}$");
        }
    }
}

/*
 * Shortens text for one-line display. Convert drops newlines and spaces first. Strings of 16
 * characters or more are then cut by cutSubstring to a width of 16 units, where characters outside
 * Latin-1 count as two. No ellipsis is added.
 */
using System;
using System.Globalization;
using System.Text;
using Xamarin.Forms;

namespace ellavio.Logic.Converter
{
    public class InterceptConverter : IValueConverter
    {
        /// <summary>
        /// Display width budget in units: one per Latin-1 character, two per wider character.
        /// </summary>
        private const int _MaxLength = 16;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return "";
            }
            value = value.ToString().Replace("\n", "");
            value = value.ToString().Replace(" ", "");
            // Strings of 15 characters or fewer are returned as is; 16 or more go to cutSubstring,
            // which may still return them whole.
            if (value.ToString().Length < _MaxLength)
                return value.ToString();
            return cutSubstring(value.ToString(),_MaxLength);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        /// <summary>
        /// Walks the UTF-16 little-endian bytes. Each low (even) byte counts one unit, and each
        /// high (odd) byte counts another only when non-zero. The walk stops once length units are
        /// used. Trace with "ab" and length 2: 'a' uses one unit, its zero high byte adds none, and
        /// 'b' reaches 2 with i = 3.
        /// </summary>
        private static String cutSubstring(String str, int length)
        {
            if (str ==null || (str == null || str.Length == 0) || length < 0)
            {
                return "";
            }
            var bytes = Encoding.Unicode.GetBytes(str);
            var num1 = 0;
            var i = 0;
            while (i < bytes.GetLength(0) && num1 < length)
            {
                if (i%2 == 0)
                {
                    num1++;
                }
                else if (bytes[i] > 0)
                {
                    num1++;
                }
                i++;
            }
            // Ending on an odd index means the cut falls inside a character. With a zero high byte
            // (as for 'b' at i = 3), i moves to 4 to keep it whole. With a non-zero high byte, i
            // steps back to drop the wide character that would exceed the budget.
            if (i%2 == 1)
            {
                if (bytes[i] > 0)
                {
                    i--;
                }
                else
                {
                    i++;
                }
            }
            var result = Encoding.Unicode.GetString(bytes, 0, i);
            // Any replacement character from decoding a partial byte pair is removed from the
            // result.
            result = result.Replace("�","");
            return result;
        }
    }
}

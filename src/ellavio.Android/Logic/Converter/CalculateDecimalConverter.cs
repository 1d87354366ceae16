/*
 * Rewrites a bound double as a plain decimal string when its text form uses a negative-exponent
 * scientific notation, and passes every other value through unchanged.
 */
using System;

namespace ellavio.Logic.Converter
{
    class CalculateDecimalConverter : Xamarin.Forms.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is double)
            {
                string num = "" + value;
                // Only strings containing "E-" past the first character are rewritten, so the
                // result is a string on this path and the original boxed double otherwise.
                if (num.IndexOf("E-") > 0)
                {

                    return DoubleTodecimal(num);
                }
                else
                {
                    return value;
                }
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }

        /// <summary>
        /// 计算科学计数法转换成decimal
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string DoubleTodecimal(string text)
        {
            // Splitting on both 'E' and '-' with empty entries removed leaves the mantissa and
            // exponent. For "1.5E-05" this gives 1.5 and 5, four zeros follow "0.", and the digits
            // "15" are appended, giving "0.000015".
            string[] str1 = text.Split(new char[] { 'E', '-' }, StringSplitOptions.RemoveEmptyEntries);
            double dNum = System.Convert.ToDouble(str1[0]);
            int jishu = System.Convert.ToInt32(str1[1]);
            string decNum = "0.";
            string strNum = "" + dNum;
            for (int i = 0; i < jishu - 1; i++)
            {
                decNum += "0";
            }
            strNum = strNum.Replace(".", "");
            decNum += strNum;
            return decNum;
        }

    }
}

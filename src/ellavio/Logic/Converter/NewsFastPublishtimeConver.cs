/*
 * Converts a flash-news publish time in Unix seconds into a 24-hour HH:mm label. It doesn't
 * implement IMarkupExtension, so XAML has to declare it as a resource before using it.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using ellavio.Logic.Utility;

namespace ellavio.Logic.Converter
{
    /// <summary>
    /// 快讯发布时间(Unix秒)转 HH:mm
    /// </summary>
    class NewsFastPublishtimeConver : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int time;
            // Anything whose text isn't an int passes through unchanged. This includes null, text
            // and numbers above int.MaxValue.
            if (value == null || !int.TryParse(value.ToString(), out time))
            {
                return value;
            }
            return TimeUtility.FromUnixTime(time).ToString("HH:mm");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}

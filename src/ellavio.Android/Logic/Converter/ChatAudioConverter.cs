/*
 * Displays the part of a value's text before the first comma followed by a double-quote mark, so
 * "12,abc" becomes 12".
 */
using System;
using Xamarin.Forms;


namespace ellavio.Logic.Converter
{
    public class ChatAudioConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            return value.ToString().Split(',')[0] + "\"";


        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}

/*
 * Formats a Unix time stored as an int into a short display string for the chat list, using
 * TimeUtility. Zero means no time and shows as blank.
 */
using System;
using System.Globalization;
using Plugin.VersionTracking;
using Xamarin.Forms;
using ellavio.Model.DB;
using ellavio.Logic.Utility;
namespace ellavio.Logic.Converter
{
	class ChatViewListTimeConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
            // The value is cast straight to int, so the binding must supply an int.
            int time = (int)value;
            if (time == 0)
            {
                return "";
            }
            return TimeUtility.GetNewShortTimeFomat(TimeUtility.FromUnixTime(time));
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value;
		}
	}
}

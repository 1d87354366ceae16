/*
 * Builds a user avatar ImageSource from either a URL string or a ChatUser. An empty URL gives a
 * bundled male or female default. Otherwise the first comma-separated entry is used, prefixed with
 * the static host when "http" is absent. The image is cached for one hour unless the binding
 * parameter equals NoCache. Any failure while building the Uri falls back to the male default.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using ellavio.Model.DB;

namespace ellavio.Logic.Converter
{
    public class UserAvatarConverter : IValueConverter
    {
		/// <summary>
		/// Binding parameter value that turns off the one-hour image cache.
		/// </summary>
		public static string NoCache = "UserAvatarConverter_nocache";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return ImageSource.FromFile("defalut_man.png");
            }
            ChatUser userInfo = null;
            string url = string.Empty;
            if (value is string)
            {
                url = (string)value;
            }
            else
            {
                // Any non-string value is cast to ChatUser, and this cast sits outside the try
                // block.
                userInfo = (ChatUser)value;
                if (userInfo == null)
                {
                    url = string.Empty;
                }
                else
                {
                    url = userInfo.Img;
                }
            }
            if (string.IsNullOrEmpty(url))
            {
                // A plain empty string has no user, so it always gets the male default; the female
                // image needs a known user whose Sex is not 1.
                if (userInfo != null && userInfo.Sex != 1)
                {
                    return ImageSource.FromFile("defalut_woman.png");
                }
                return ImageSource.FromFile("defalut_man.png");
            }
            try
            {
                if (url.Contains(","))
                {
                    url = url.Split(',')[0];
                }

                // Checks for "http" anywhere in the string, not only as a prefix, so any URL
                // containing that text is left unprefixed.
                if (url.IndexOf("http") == -1)
                {
                    url = "http://static.imagehost.example/" + url;
                }
                if (parameter != null && parameter is string && (string)parameter == NoCache)
                {
                    return ImageSource.FromUri(new Uri(url));
                }
                return new UriImageSource()
                {
                    Uri = new Uri(url),
                    CacheValidity = TimeSpan.FromHours(1),
                    CachingEnabled = true
                };
            }
            catch (Exception)
            {
                return ImageSource.FromFile("defalut_man.png");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Reverse conversion is refused outright, unlike the other converters here, which echo
            // the value back.
            throw new NotSupportedException();
        }
    }
}

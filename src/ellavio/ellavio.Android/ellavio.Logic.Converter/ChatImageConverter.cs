/*
 * Turns a chat image URL string into an ImageSource for XAML, usable inline as a markup extension.
 * The first comma-separated entry is kept, and the static host is prepended when "http" is
 * missing. A seven-day cache is used unless the binding parameter equals NoCache. Non-strings pass
 * through, an empty string gives "NotFound.jpg", and any exception gives null.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ellavio.Logic.Converter
{
    class ChatImageConverter : Xamarin.Forms.IValueConverter, Xamarin.Forms.Xaml.IMarkupExtension
    {
        public object ProvideValue(IServiceProvider serviceProvider) => this;

        /// <summary>
        /// Binding parameter value that requests an uncached FromUri source.
        /// </summary>
        public static string NoCache = "ChatImageConverter_nocache";

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (!(value is string))
                {
                    return value;
                }
                string url = (string)value;
                if (string.IsNullOrEmpty((string)value))
                {
                    // Returns the file name as a string rather than an ImageSource.
                    return "NotFound.jpg";
                }
                url = url.ToString().Contains(",") ? url.ToString().Split(',')[0] : url;
                if(url.IndexOf("http") == -1)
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
                    CacheValidity = TimeSpan.FromDays(7),
                    CachingEnabled = true
                };
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

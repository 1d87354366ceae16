/*
 * Wraps an HTML fragment in a minimal page for a WebView. Before wrapping, it makes image-host and
 * video-player references that lack a scheme absolute. Non-string values pass through.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using Xamarin.Forms;
using ellavio.Model.Server;
namespace ellavio.Logic.Converter
{
	class HtmlStringConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
            if (value is string)
            {
                string htmlString = (string)value;
                HtmlWebViewSource html = new HtmlWebViewSource();
                // Both searches use index > 0, so a reference at the very start of the string does
                // not trigger the rewrite.
                int testPicIndex = htmlString.IndexOf("static.test.imagehost.example/image");
                int youkuPlayerIndex = htmlString.IndexOf("//player.youku.com");
                if(testPicIndex>0 || youkuPlayerIndex>0)
                {
                    htmlString = htmlString.Replace("static.test.imagehost.example/image","http://static.test.imagehost.example/image");
                    htmlString = htmlString.Replace("http://http://static.test.imagehost.example/image", "http://static.test.imagehost.example/image");
                    htmlString = htmlString.Replace("https://http://static.test.imagehost.example/image", "https://static.test.imagehost.example/image");
                    htmlString = htmlString.Replace("//player.youku.com", "http://player.youku.com");
                    htmlString = htmlString.Replace("http:http://player.youku.com", "http://player.youku.com");
                    htmlString = htmlString.Replace("https:http://player.youku.com", "https://player.youku.com");
                }
                html.Html = "<html><body>" + htmlString + "</body></html>";
                return html;
            }
            return value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value;
		}
	}
}

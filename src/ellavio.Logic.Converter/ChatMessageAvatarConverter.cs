/*
 * Turns a bound avatar source into an ImageSource, preferring a remote image URL over bundled
 * defaults. Convert branches on the runtime type (string, ServerUser, ChatMessage or ChatUser,
 * then ChatIndex). Each model branch reads the model's image field first and passes a non-empty
 * value to ConvertUrl. ConvertUrl keeps the first comma-separated entry, adds the static host when
 * no scheme is present, and enables a seven-day cache only when the binding parameter equals
 * Cached. When there is no URL, the group image or a male or female default is chosen, as in
 * ChatListAvatarImgConverter.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using ellavio.Model.DB;
using ellavio.Model.Server;
using ellavio.Logic.Utility;
namespace ellavio.Logic.Converter
{
    public class ChatMessageAvatarConverter:IValueConverter
    {
        /// <summary>
        /// Binding parameter value that switches ConvertUrl to a cached UriImageSource.
        /// </summary>
        public const string Cached = "ChatMessageAvatarConverter_Cache";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value==null)
            {
                return null;
            }
            if(value is string)
            {
                string imgUrl =(string)value;
                // An empty string reaches ConvertUrl and yields null, so the bound image stays
                // empty rather than showing a default.
                return ConvertUrl(imgUrl, parameter);
            }
            if (value is ServerUser)
            {
                var user = (ServerUser) value;
                if (user == null)
                {
                    return ImageSource.FromFile("defalut_man.png");
                }
                string url = user.img;
                if (!string.IsNullOrEmpty(url))
                {
                    return ConvertUrl(url, parameter);
                }
                // ServerUser uses the lowercase img and sex fields, while the DB models use Img
                // and Sex; the rule is the same: 1 is male, anything else is female.
                if (user.sex == 1)
                {
                    return ImageSource.FromFile("defalut_man.png");
                }
                return ImageSource.FromFile("defalut_woman.png");
            }
            if (value is ChatMessage || value is ChatUser)
            {
                ChatUser user = null;
                if (value is ChatMessage)
                {
                    user = ((ChatMessage) value).User;
                }
                else if (value is ChatUser)
                {
                    user = (ChatUser) value;
                }
                if (user == null)
                {
                    return ImageSource.FromFile("defalut_man.png");
                }
                string url = user.Img;
                if (!string.IsNullOrEmpty(url))
                {
                    return ConvertUrl(url, parameter);
                }
                if (user.Sex == 1)
                {
                    return ImageSource.FromFile("defalut_man.png");
                }
                return ImageSource.FromFile("defalut_woman.png");
            }
            if (value is ChatIndex)
            {
                var index = (ChatIndex)value;
                string url = index.Img;
                if (!string.IsNullOrEmpty(url))
                {
                    return ConvertUrl(url, parameter);
                }
                // A non-empty Img wins even for groups; the group image is only the fallback.
                if (index.Type == ChatIndexType.Group)
                {
                    return ImageSource.FromFile("qun_avar.png");
                }
                if (index.Sex == 1)
                {
                    return ImageSource.FromFile("defalut_man.png");
                }
                return ImageSource.FromFile("defalut_woman.png");
            }
            // Unrecognised types are passed through as they are, not replaced by a default.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        private ImageSource ConvertUrl(string url, object parameter)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }
            // A field holding several URLs, such as "a.png,b.png", keeps only "a.png".
            url = url.Contains(",") ? url.Split(',')[0] : url;
            // Only values without "http:" or "https:" get the host prefix, so "avatar/1.png"
            // becomes the host URL followed by "avatar/1.png".
            if (url.IndexOf("http:") == -1 && url.IndexOf("https:") == -1)
            {
                url = "http://static.imagehost.example/" + url;
            }
            // Without the Cached parameter, FromUri is used and no cache lifetime is set here.
            if (parameter != null && parameter is string && (string)parameter == Cached)
            {
                return new UriImageSource()
                {
                    Uri = new Uri(url),
                    CacheValidity = TimeSpan.FromDays(7),
                    CachingEnabled = true
                };
            }
            return ImageSource.FromUri(new Uri(url));
        }
    }
}

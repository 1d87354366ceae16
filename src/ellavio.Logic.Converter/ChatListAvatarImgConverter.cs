/*
 * Picks a bundled avatar image for chat-list rows without loading any remote picture. A ChatIndex
 * gets the group image when it is a group; otherwise it gets the male or female default by Sex. A
 * ChatMessage (through its User) or a ChatUser gets a default by Sex. Null and every other type
 * fall through to the male default.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using ellavio.Model.DB;

namespace ellavio.Logic.Converter
{
    class ChatListAvatarImgConverter : IValueConverter, Xamarin.Forms.Xaml.IMarkupExtension
    {
        /// <summary>
        /// Returning itself lets XAML use the converter inline as a markup extension, with no
        /// resource entry.
        /// </summary>
        public object ProvideValue(IServiceProvider serviceProvider) => this;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ChatIndex)
            {
                var index = (ChatIndex) value;
                if (index != null)
                {
                    // The group check comes before Sex, so a group row shows the group image
                    // whatever its Sex holds.
                    if (index.Type == ChatIndexType.Group)
                    {
                        return ImageSource.FromFile("qun_avar.png");
                    }
                    // Only Sex == 1 maps to the male image; 0, 2 or any other value gives the
                    // female one.
                    if (index.Sex == 1)
                    {
                        return ImageSource.FromFile("defalut_man.png");
                    }
                    return ImageSource.FromFile("defalut_woman.png");
                }
            }
            else if (value is ChatMessage || value is ChatUser)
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
                // A message with no User still gets an image instead of null.
                if (user == null)
                {
                    return ImageSource.FromFile("defalut_man.png");
                }
                if (user.Sex == 1)
                {
                    return ImageSource.FromFile("defalut_man.png");
                }
                return ImageSource.FromFile("defalut_woman.png");
            }
            return ImageSource.FromFile("defalut_man.png");
        }

        /// <summary>
        /// Images cannot be turned back into data, so the bound value is handed back unchanged.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}

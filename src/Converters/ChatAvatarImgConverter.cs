/*
 * Maps a bound integer to one of two avatar image file names, and returns itself from ProvideValue
 * so XAML can use it inline as a markup extension.
 */
using System;
using Xamarin.Forms;

namespace ellavio.Logic.Converter
{
    class ChatAvatarImgConverter : IValueConverter, Xamarin.Forms.Xaml.IMarkupExtension
    {
        public object ProvideValue(IServiceProvider serviceProvider) => this;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            try
            {
                // The unboxing cast throws for null or any value that is not a boxed int, and the
                // catch then falls back to the man image; an int of 1 gives the man image and
                // every other int gives the woman image.
                if ((int)value == 1)
                {
                    return "defalut_man.png";
                }
                else
                {
                    return "defalut_woman.png";
                }
            }
            catch (Exception )
            {
                return "defalut_man.png";
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}

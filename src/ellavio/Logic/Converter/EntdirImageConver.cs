/*
 * A XAML value converter for the steel directory list. An int collect flag becomes an icon file
 * name, and any other value passes through unchanged, so one converter serves both an icon binding
 * and a phone-text binding. ProvideValue returns the converter itself, so XAML can use it inline
 * without a resource entry.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ellavio.Logic.Converter
{
    /// <summary>
    /// 钢企名录: 收藏状态 pertain (1已收藏) 转为收藏图标; 其他值 (电话) 原样显示
    /// 可作为元素 &lt;conv:EntdirImageConver /&gt; 或标记 {conv:EntdirImageConver} 使用
    /// </summary>
    public class EntdirImageConver : IValueConverter, IMarkupExtension
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int)
            {
                // Only 1 gives the coloured icon. Any other int, such as 0 or 2, gives the grey
                // one.
                return (int)value == 1 ? "pertain.png" : "pertain_gray.png";
            }
            // Non-int values, including strings and null, are returned unchanged, which is how the
            // phone text shows up.
            return value;
        }

        /// <summary>
        /// There is no reverse mapping, so two-way bindings get the displayed value back unchanged.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}

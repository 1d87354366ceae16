/*
 * A XAML value converter that shortens long directory text, such as main products or steel mill
 * names, for display. ProvideValue returns the converter itself, so XAML can use it inline without
 * a resource entry.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ellavio.Logic.Converter
{
    /// <summary>
    /// 钢企名录: 主营产品、钢厂过长时截断显示
    /// 可作为元素 &lt;conv:EntdirLenConver /&gt; 或标记 {conv:EntdirLenConver} 使用
    /// </summary>
    public class EntdirLenConver : IValueConverter, IMarkupExtension
    {
        private const int _MaxLength = 15;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = value == null ? "" : value.ToString();
            // A 20-character text becomes its first 15 characters plus "...", 18 in all. Text of
            // exactly 15 characters is unchanged, and null shows as an empty string.
            return text.Length > _MaxLength ? text.Substring(0, _MaxLength) + "..." : text;
        }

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

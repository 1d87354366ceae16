// Stand-in for Xamarin.Forms' XAML loader: the exception it throws, with the file and line.
using System;
using System.Xml;

namespace Xamarin.Forms.Xaml
{
    public class XamlParseException : Exception
    {
        public XamlParseException(string message) : base(message) { }

        public XamlParseException(string message, string file, IXmlLineInfo xmlInfo, Exception innerException = null)
            : base(Format(message, file, xmlInfo), innerException) { }

        static string Format(string message, string file, IXmlLineInfo info)
        {
            var where = info != null && info.HasLineInfo() ? $"Position {info.LineNumber}:{info.LinePosition}" : "";
            if (!string.IsNullOrEmpty(file)) where = where.Length == 0 ? file : $"{file} {where}";
            return where.Length == 0 ? message : $"{where}. {message}";
        }
    }
}

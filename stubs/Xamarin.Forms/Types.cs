// Stand-in for Xamarin.Forms: value types (Color, Thickness, LayoutOptions, GridLength, Rectangle, Point, Size, Keyboard, OnPlatform) and their string converters.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Property | AttributeTargets.Interface, AllowMultiple = false)]
    public sealed class TypeConverterAttribute : Attribute
    {
        public TypeConverterAttribute(Type type) { ConverterType = type; }
        public Type ConverterType { get; }
    }

    public abstract class TypeConverter
    {
        public virtual object ConvertFromInvariantString(string value) => throw new NotSupportedException();
    }

    static class TypeConverters
    {
        static readonly NumberFormatInfo Inv = CultureInfo.InvariantCulture.NumberFormat;
        internal static double D(string s) => double.Parse(s.Trim(), NumberStyles.Float, Inv);
        internal static double[] Ds(string s) => s.Split(',').Select(D).ToArray();

        // The converter named by [TypeConverter] on the type (or the property), for a string; null when there is none.
        public static object FromString(string value, MemberInfo typeOrProperty)
        {
            var attr = typeOrProperty.GetCustomAttribute<TypeConverterAttribute>();
            if (attr == null) return null;
            return ((TypeConverter)Activator.CreateInstance(attr.ConverterType)).ConvertFromInvariantString(value);
        }
    }

    [TypeConverter(typeof(ColorTypeConverter))]
    public struct Color : IEquatable<Color>
    {
        readonly bool isDefault;
        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }

        Color(bool isDefault) { this.isDefault = isDefault; R = G = B = A = -1; }
        public Color(double r, double g, double b, double a)
        {
            isDefault = false;
            R = Clamp(r); G = Clamp(g); B = Clamp(b); A = Clamp(a);
        }

        static double Clamp(double v) => Math.Min(1, Math.Max(0, v));

        public static Color Default => new Color(true);

        public static Color FromRgb(int r, int g, int b) => FromRgba(r, g, b, 255);
        public static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);

        public static Color FromHex(string hex)
        {
            if (hex == null) return Default;
            hex = hex.Trim();
            int i = hex.StartsWith("#") ? 1 : 0;
            var h = hex.Substring(i);
            int N(int pos, int len) => len == 1 ? Convert.ToInt32(new string(h[pos], 2), 16) : Convert.ToInt32(h.Substring(pos, 2), 16);
            try
            {
                switch (h.Length)
                {
                    case 3: return FromRgb(N(0, 1), N(1, 1), N(2, 1));
                    case 4: return FromRgba(N(1, 1), N(2, 1), N(3, 1), N(0, 1));
                    case 6: return FromRgb(N(0, 2), N(2, 2), N(4, 2));
                    case 8: return FromRgba(N(2, 2), N(4, 2), N(6, 2), N(0, 2));
                }
            }
            catch (FormatException) { }
            return Default;
        }

        public string ToHex() => isDefault ? "Default" : $"#{(int)Math.Round(A * 255):X2}{(int)Math.Round(R * 255):X2}{(int)Math.Round(G * 255):X2}{(int)Math.Round(B * 255):X2}";

        public bool Equals(Color other) => isDefault || other.isDefault ? isDefault == other.isDefault : R == other.R && G == other.G && B == other.B && A == other.A;
        public override bool Equals(object obj) => obj is Color c && Equals(c);
        public override int GetHashCode() => isDefault ? -1 : (R, G, B, A).GetHashCode();
        public static bool operator ==(Color a, Color b) => a.Equals(b);
        public static bool operator !=(Color a, Color b) => !a.Equals(b);
        public override string ToString() => isDefault ? "[Color: Default]" : string.Format(CultureInfo.InvariantCulture, "[Color: A={0}, R={1}, G={2}, B={3}, Hex={4}]", A, R, G, B, ToHex());

        /// <summary>
        /// Only these four named colors exist here. ColorTypeConverter looks names up by reflection
        /// over Color's static members, so a XAML value such as "Blue" or "Transparent" throws
        /// InvalidOperationException here. Xamarin.Forms defines those colors.
        /// </summary>
        public static readonly Color White = FromRgb(255, 255, 255);
        public static readonly Color Black = FromRgb(0, 0, 0);
        public static readonly Color Red = FromRgb(255, 0, 0);
        public static readonly Color Yellow = FromRgb(255, 255, 0);
    }

    public sealed class ColorTypeConverter : TypeConverter
    {
        /// <summary>
        /// The Xamarin.Forms converter also reads rgb(), rgba(), hsl() and hsla() strings and names
        /// written with a "Color." prefix. This one does not, so "Color.Red" or "rgb(255,0,0)"
        /// finds no field or property and reaches the final throw.
        /// </summary>
        public override object ConvertFromInvariantString(string value)
        {
            value = value?.Trim();
            if (string.IsNullOrEmpty(value)) throw new InvalidOperationException("Cannot convert an empty string into Color");
            if (value.StartsWith("#")) return Color.FromHex(value);
            if (value.Equals("Default", StringComparison.OrdinalIgnoreCase)) return Color.Default;
            var field = typeof(Color).GetField(value, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (field != null) return field.GetValue(null);
            var prop = typeof(Color).GetProperty(value, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (prop != null && prop.PropertyType == typeof(Color)) return prop.GetValue(null);
            if (value.All(Uri.IsHexDigit) && (value.Length == 6 || value.Length == 8 || value.Length == 3)) return Color.FromHex(value);
            throw new InvalidOperationException($"Cannot convert \"{value}\" into Color");
        }
    }

    [TypeConverter(typeof(ThicknessTypeConverter))]
    public struct Thickness : IEquatable<Thickness>
    {
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }

        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }

        public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);
        public static implicit operator Thickness(Size size) => new Thickness(size.Width, size.Height);
        public bool Equals(Thickness o) => Left == o.Left && Top == o.Top && Right == o.Right && Bottom == o.Bottom;
        public override bool Equals(object obj) => obj is Thickness t && Equals(t);
        public override int GetHashCode() => (Left, Top, Right, Bottom).GetHashCode();
        public static bool operator ==(Thickness a, Thickness b) => a.Equals(b);
        public static bool operator !=(Thickness a, Thickness b) => !a.Equals(b);
        public override string ToString() => $"{Left},{Top},{Right},{Bottom}";
    }

    public sealed class ThicknessTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            // Only commas separate values here. Xamarin.Forms also accepts space-separated values
            // in the CSS order, such as "10 20". Here such a string stays one piece, and
            // double.Parse throws FormatException on it.
            var d = TypeConverters.Ds(value);
            switch (d.Length)
            {
                case 1: return new Thickness(d[0]);
                case 2: return new Thickness(d[0], d[1]);
                case 4: return new Thickness(d[0], d[1], d[2], d[3]);
            }
            throw new InvalidOperationException($"Cannot convert \"{value}\" into Thickness");
        }
    }

    public enum LayoutAlignment { Start, Center, End, Fill }

    [TypeConverter(typeof(LayoutOptionsConverter))]
    public struct LayoutOptions : IEquatable<LayoutOptions>
    {
        public LayoutOptions(LayoutAlignment alignment, bool expands) { Alignment = alignment; Expands = expands; }
        public LayoutAlignment Alignment { get; set; }
        public bool Expands { get; set; }

        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);

        public bool Equals(LayoutOptions o) => Alignment == o.Alignment && Expands == o.Expands;
        public override bool Equals(object obj) => obj is LayoutOptions l && Equals(l);
        public override int GetHashCode() => ((int)Alignment << 1) | (Expands ? 1 : 0);
        public override string ToString() => Alignment + (Expands ? "AndExpand" : "");
    }

    public sealed class LayoutOptionsConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var f = typeof(LayoutOptions).GetField(value.Trim().Replace("LayoutOptions.", ""), BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (f == null) throw new InvalidOperationException($"Cannot convert \"{value}\" into LayoutOptions");
            return f.GetValue(null);
        }
    }

    [TypeConverter(typeof(GridLengthTypeConverter))]
    public struct GridLength : IEquatable<GridLength>
    {
        public GridLength(double value) : this(value, GridUnitType.Absolute) { }
        public GridLength(double value, GridUnitType type)
        {
            if (value < 0 || double.IsNaN(value)) throw new ArgumentException("value is less than 0 or is not a number", nameof(value));
            Value = value; GridUnitType = type;
        }
        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public static GridLength Auto => new GridLength(1, GridUnitType.Auto);
        public static GridLength Star => new GridLength(1, GridUnitType.Star);
        public static implicit operator GridLength(double absoluteValue) => new GridLength(absoluteValue);
        public bool Equals(GridLength o) => Value == o.Value && GridUnitType == o.GridUnitType;
        public override bool Equals(object obj) => obj is GridLength g && Equals(g);
        public override int GetHashCode() => (Value, GridUnitType).GetHashCode();
        public override string ToString() => $"{Value.ToString(CultureInfo.InvariantCulture)}.{GridUnitType}";
    }

    public sealed class GridLengthTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            value = value.Trim();
            if (value.Equals("auto", StringComparison.OrdinalIgnoreCase)) return GridLength.Auto;
            if (value == "*") return GridLength.Star;
            if (value.EndsWith("*")) return new GridLength(TypeConverters.D(value.Substring(0, value.Length - 1)), GridUnitType.Star);
            return new GridLength(TypeConverters.D(value));
        }
    }

    [TypeConverter(typeof(RectangleTypeConverter))]
    public struct Rectangle : IEquatable<Rectangle>
    {
        public Rectangle(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public bool Equals(Rectangle o) => X == o.X && Y == o.Y && Width == o.Width && Height == o.Height;
        public override bool Equals(object obj) => obj is Rectangle r && Equals(r);
        public override int GetHashCode() => (X, Y, Width, Height).GetHashCode();
        public static bool operator ==(Rectangle a, Rectangle b) => a.Equals(b);
        public static bool operator !=(Rectangle a, Rectangle b) => !a.Equals(b);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{{X={0} Y={1} Width={2} Height={3}}}", X, Y, Width, Height);
    }

    public sealed class RectangleTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var d = value.Split(',').Select(s => s.Trim().Equals("AutoSize", StringComparison.OrdinalIgnoreCase) ? AbsoluteLayout.AutoSize : TypeConverters.D(s)).ToArray();
            if (d.Length != 4) throw new InvalidOperationException($"Cannot convert \"{value}\" into Rectangle");
            return new Rectangle(d[0], d[1], d[2], d[3]);
        }
    }

    public struct Point : IEquatable<Point>
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
        public bool Equals(Point o) => X == o.X && Y == o.Y;
        public override bool Equals(object obj) => obj is Point p && Equals(p);
        public override int GetHashCode() => (X, Y).GetHashCode();
        public static bool operator ==(Point a, Point b) => a.Equals(b);
        public static bool operator !=(Point a, Point b) => !a.Equals(b);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{{X={0} Y={1}}}", X, Y);
    }

    public struct Size : IEquatable<Size>
    {
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
        public bool Equals(Size o) => Width == o.Width && Height == o.Height;
        public override bool Equals(object obj) => obj is Size s && Equals(s);
        public override int GetHashCode() => (Width, Height).GetHashCode();
        public static bool operator ==(Size a, Size b) => a.Equals(b);
        public static bool operator !=(Size a, Size b) => !a.Equals(b);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{{Width={0} Height={1}}}", Width, Height);
    }

    public sealed class FontSizeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            value = value.Trim();
            if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) return d;
            // Named sizes are always measured for Label here. Xamarin.Forms resolves a named size
            // for the element that owns the property when it can find that element.
            if (Enum.TryParse<NamedSize>(value, true, out var named)) return Device.GetNamedSize(named, typeof(Label));
            throw new InvalidOperationException($"Cannot convert \"{value}\" into font size");
        }
    }

    [TypeConverter(typeof(KeyboardTypeConverter))]
    public class Keyboard
    {
        readonly string name;
        Keyboard(string name) { this.name = name; }
        /// <summary>
        /// Xamarin.Forms also has Keyboard.Email, Keyboard.Text, Keyboard.Plain and
        /// Keyboard.Create. Only these five keyboards exist here, so KeyboardTypeConverter throws
        /// for "Email" or "Text".
        /// </summary>
        public static Keyboard Default { get; } = new Keyboard("Default");
        public static Keyboard Chat { get; } = new Keyboard("Chat");
        public static Keyboard Numeric { get; } = new Keyboard("Numeric");
        public static Keyboard Telephone { get; } = new Keyboard("Telephone");
        public static Keyboard Url { get; } = new Keyboard("Url");
        public override string ToString() => name;
    }

    public sealed class KeyboardTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var p = typeof(Keyboard).GetProperty(value.Trim().Replace("Keyboard.", ""), BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (p == null) throw new InvalidOperationException($"Cannot convert \"{value}\" into Keyboard");
            return p.GetValue(null);
        }
    }

    // Legacy OnPlatform<T>: iOS / Android / WinPhone properties, and the On list ({Platform, Value}).
    [ContentProperty("Platforms")]
    public class OnPlatform<T>
    {
        bool hasDefault;
        T defaultValue;
        public T iOS { get; set; }
        public T Android { get; set; }
        public T WinPhone { get; set; }
        public T Default { get => defaultValue; set { hasDefault = true; defaultValue = value; } }
        public IList<On> Platforms { get; } = new List<On>();

        public OnPlatform() { }

        public static implicit operator T(OnPlatform<T> onPlatform)
        {
            foreach (var on in onPlatform.Platforms)
                if (on.Platform != null && on.Platform.Contains(Device.RuntimePlatform))
                    return on.Value is T t ? t : (on.Value is string s && BindingConvert.TryConvert(s, typeof(T), out var v) ? (T)v : (T)on.Value);
            // Here the legacy iOS, Android and WinPhone properties are read whenever no On entry
            // matched. On iOS or Android a set Default is then ignored, and default(T) comes back
            // if that platform's property was never assigned. Xamarin.Forms falls back to the
            // legacy properties only after one of them has been assigned, and otherwise returns
            // Default.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS: return onPlatform.iOS;
                case Device.Android: return onPlatform.Android;
                case "WinPhone": return onPlatform.WinPhone;
            }
            return onPlatform.hasDefault ? onPlatform.defaultValue : default(T);
        }
    }

    [ContentProperty("Value")]
    public class On
    {
        [TypeConverter(typeof(ListStringTypeConverter))]
        public IList<string> Platform { get; set; }
        public object Value { get; set; }
    }

    public sealed class ListStringTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) => value.Split(',').Select(s => s.Trim()).ToList();
    }
}

// Stand-in for Xamarin.Forms' XAML loader: turns attribute text into the property's type
// (bool, numbers, enums, named font sizes, TimeSpan, Uri, Type, BindableProperty; Color, Thickness,
// LayoutOptions, GridLength, Rectangle, ImageSource, Keyboard through their [TypeConverter]s).
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms.Xaml
{
    static class XamlConverter
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        // text: the attribute text; type: the property's type; member: the PropertyInfo / attached Get method
        // (for a [TypeConverter] on it); name: the property name;
        // resolveType: resolves a XAML type name ("Button", "local:Foo"); styleTarget: the TargetType of the
        // Style around a Setter, for Property="Name".
        public static object Convert(string text, Type type, MemberInfo member, string name,
            Func<string, Type> resolveType, Func<Type> styleTarget)
        {
            if (type == typeof(string) || type == typeof(object) || type == null) return text;
            var nullable = Nullable.GetUnderlyingType(type);
            if (nullable != null) return string.IsNullOrEmpty(text) ? null : Convert(text, nullable, member, name, resolveType, styleTarget);
            var s = text.Trim();

            var byMember = member == null ? null : TypeConverters.FromString(s, member);
            if (byMember != null) return byMember;

            // Any double property named FontSize takes named sizes here, while Xamarin.Forms needs
            // a FontSizeConverter [TypeConverter] on the property.
            if (type == typeof(double) && name == "FontSize") return new FontSizeConverter().ConvertFromInvariantString(s);
            if (type == typeof(bool)) return bool.Parse(s);
            if (type.IsEnum) return Enum.Parse(type, s, true);
            if (type.IsPrimitive || type == typeof(decimal)) return System.Convert.ChangeType(s, type, Inv);
            if (type == typeof(TimeSpan)) return TimeSpan.Parse(s, Inv);
            if (type == typeof(Uri)) return new Uri(s, UriKind.RelativeOrAbsolute);
            if (type == typeof(Type)) return resolveType(s);
            if (type == typeof(BindableProperty)) return ToBindableProperty(s, resolveType, styleTarget);

            var byType = TypeConverters.FromString(s, type);
            if (byType != null) return byType;

            // Static members named like the text: LayoutOptions.FillAndExpand, Keyboard.Numeric, Color.White...
            var prop = type.GetProperty(s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (prop != null && type.IsAssignableFrom(prop.PropertyType) && prop.GetIndexParameters().Length == 0) return prop.GetValue(null);
            var field = type.GetField(s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (field != null && type.IsAssignableFrom(field.FieldType)) return field.GetValue(null);

            var implicitOp = type.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == type && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == typeof(string));
            if (implicitOp != null) return implicitOp.Invoke(null, new object[] { s });
            var parse = type.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null);
            if (parse != null && type.IsAssignableFrom(parse.ReturnType)) return parse.Invoke(null, new object[] { s });
            var ctor = type.GetConstructor(new[] { typeof(string) });
            if (ctor != null) return ctor.Invoke(new object[] { s });
            throw new FormatException($"cannot convert \"{text}\" into {type.FullName}");
        }

        // Setter Property="TextColor" (on the Style's TargetType) or Property="Label.TextColor".
        static BindableProperty ToBindableProperty(string s, Func<string, Type> resolveType, Func<Type> styleTarget)
        {
            Type owner = styleTarget?.Invoke();
            var name = s;
            int dot = s.LastIndexOf('.');
            if (dot > 0) { owner = resolveType(s.Substring(0, dot)); name = s.Substring(dot + 1); }
            if (owner == null) throw new FormatException($"cannot tell which type \"{s}\" belongs to (no TargetType)");
            var f = owner.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            if (f == null || !typeof(BindableProperty).IsAssignableFrom(f.FieldType))
                throw new FormatException($"{owner.FullName} has no bindable property {name}");
            return (BindableProperty)f.GetValue(null);
        }
    }
}

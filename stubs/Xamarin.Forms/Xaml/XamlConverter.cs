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

            if (member != null && TryConverterAttribute(member.GetCustomAttributes(true), s, out var byMember)) return byMember;

            if (type == typeof(double) && name == "FontSize") return new FontSizeConverter().ConvertFromInvariantString(s);
            if (type == typeof(bool)) return bool.Parse(s);
            if (type.IsEnum) return Enum.Parse(type, s, true);
            if (type.IsPrimitive || type == typeof(decimal)) return System.Convert.ChangeType(s, type, Inv);
            if (type == typeof(TimeSpan)) return TimeSpan.Parse(s, Inv);
            if (type == typeof(Uri)) return new Uri(s, UriKind.RelativeOrAbsolute);
            if (type == typeof(Type)) return resolveType(s);
            if (type == typeof(BindableProperty)) return ToBindableProperty(s, resolveType, styleTarget);

            if (TryConverterAttribute(type.GetCustomAttributes(true), s, out var byType)) return byType;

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

        // A [TypeConverter(typeof(X))] / [TypeConverter("X")] (System.ComponentModel's or the core's own):
        // calls X.ConvertFromInvariantString(text) or X.ConvertFrom(text).
        static bool TryConverterAttribute(object[] attributes, string s, out object result)
        {
            result = null;
            foreach (var a in attributes)
            {
                if (a.GetType().Name != "TypeConverterAttribute") continue;
                var at = a.GetType();
                var typeName = at.GetProperty("ConverterTypeName")?.GetValue(a) as string;
                var convType = at.GetProperty("ConverterType")?.GetValue(a) as Type
                               ?? (typeName == null ? null : Type.GetType(typeName) ?? AppDomain.CurrentDomain.GetAssemblies().Select(x => x.GetType(typeName.Split(',')[0])).FirstOrDefault(x => x != null));
                if (convType == null) continue;
                var converter = Activator.CreateInstance(convType);
                var m = convType.GetMethod("ConvertFromInvariantString", new[] { typeof(string) })
                        ?? convType.GetMethod("ConvertFrom", new[] { typeof(object) });
                if (m == null) continue;
                try { result = m.Invoke(converter, new object[] { s }); return true; }
                catch (TargetInvocationException e) { throw e.InnerException; }
            }
            return false;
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

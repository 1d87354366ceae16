// Stand-in for Xamarin.Forms' XAML loader: turns attribute text into the property's type
// (bool, numbers, enums, Color, Thickness, LayoutOptions, GridLength, row/column definitions, Rectangle,
// ImageSource, Keyboard, named font sizes, TimeSpan, Uri, Type, BindableProperty, [TypeConverter]s).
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
        // (for a [TypeConverter] on it); name: the property name; owner: the object whose property it is;
        // resolveType: resolves a XAML type name ("Button", "local:Foo"); styleTarget: the TargetType of the
        // Style around a Setter, for Property="Name".
        public static object Convert(string text, Type type, MemberInfo member, string name, object owner,
            Func<string, Type> resolveType, Func<Type> styleTarget)
        {
            if (type == typeof(string) || type == typeof(object) || type == null) return text;
            var nullable = Nullable.GetUnderlyingType(type);
            if (nullable != null) return string.IsNullOrEmpty(text) ? null : Convert(text, nullable, member, name, owner, resolveType, styleTarget);
            var s = text.Trim();

            if (member != null && TryConverterAttribute(member.GetCustomAttributes(true), s, out var byMember)) return byMember;

            if (type == typeof(double) && name == "FontSize" && !double.TryParse(s, NumberStyles.Float, Inv, out _))
                return Device.GetNamedSize((NamedSize)Enum.Parse(typeof(NamedSize), s, true), owner?.GetType() ?? typeof(Label));
            if (type == typeof(bool)) return bool.Parse(s);
            if (type.IsEnum) return Enum.Parse(type, s, true);
            if (type.IsPrimitive || type == typeof(decimal)) return System.Convert.ChangeType(s, type, Inv);
            if (type == typeof(Color)) return ToColor(s);
            if (type == typeof(Thickness)) return ToThickness(s);
            if (type == typeof(GridLength)) return ToGridLength(s);
            if (type == typeof(RowDefinitionCollection))
            {
                var rows = new RowDefinitionCollection();
                foreach (var part in s.Split(',')) rows.Add(new RowDefinition { Height = ToGridLength(part) });
                return rows;
            }
            if (type == typeof(ColumnDefinitionCollection))
            {
                var cols = new ColumnDefinitionCollection();
                foreach (var part in s.Split(',')) cols.Add(new ColumnDefinition { Width = ToGridLength(part) });
                return cols;
            }
            if (type == typeof(Rectangle))
            {
                var p = Numbers(s, "AutoSize");
                if (p.Length != 4) throw new FormatException($"\"{s}\" is not a Rectangle \"x,y,width,height\"");
                return new Rectangle(p[0], p[1], p[2], p[3]);
            }
            if (type == typeof(ImageSource))
                return s.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || s.StartsWith("https://", StringComparison.OrdinalIgnoreCase)
                    ? ImageSource.FromUri(new Uri(s)) : ImageSource.FromFile(s);
            if (type == typeof(TimeSpan)) return TimeSpan.Parse(s, Inv);
            if (type == typeof(Uri)) return new Uri(s, UriKind.RelativeOrAbsolute);
            if (type == typeof(Type)) return resolveType(s);
            if (type == typeof(BindableProperty)) return ToBindableProperty(s, resolveType, styleTarget);
            if (type.FullName == "Xamarin.Forms.Font") return ToFont(s, type);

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

        public static Color ToColor(string s)
        {
            if (s.StartsWith("#", StringComparison.Ordinal)) return Color.FromHex(s);
            var p = typeof(Color).GetProperty(s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (p != null && p.PropertyType == typeof(Color)) return (Color)p.GetValue(null);
            var f = typeof(Color).GetField(s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (f != null && f.FieldType == typeof(Color)) return (Color)f.GetValue(null);
            throw new FormatException($"\"{s}\" is not a Color (#RRGGBB, #AARRGGBB, #RGB or a named color)");
        }

        public static Thickness ToThickness(string s)
        {
            var p = Numbers(s, null);
            switch (p.Length)
            {
                case 1: return new Thickness(p[0]);
                case 2: return new Thickness(p[0], p[1]);
                case 4: return new Thickness(p[0], p[1], p[2], p[3]);
                default: throw new FormatException($"\"{s}\" is not a Thickness (1, 2 or 4 numbers)");
            }
        }

        public static GridLength ToGridLength(string s)
        {
            s = s.Trim();
            if (s.Equals("Auto", StringComparison.OrdinalIgnoreCase)) return GridLength.Auto;
            if (s == "*") return GridLength.Star;
            if (s.EndsWith("*", StringComparison.Ordinal))
                return new GridLength(double.Parse(s.Substring(0, s.Length - 1), NumberStyles.Float, Inv), GridUnitType.Star);
            return new GridLength(double.Parse(s, NumberStyles.Float, Inv), GridUnitType.Absolute);
        }

        // "0.5, 25,AutoSize" -> numbers; autoWord (AbsoluteLayout's AutoSize) -> -1.
        static double[] Numbers(string s, string autoWord) =>
            s.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)
             .Select(x => autoWord != null && x.Trim().Equals(autoWord, StringComparison.OrdinalIgnoreCase) ? -1d : double.Parse(x.Trim(), NumberStyles.Float, Inv))
             .ToArray();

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

        // Font="Bold,20" / "Large" / "20": through the core's Font.SystemFontOfSize and WithAttributes.
        static object ToFont(string s, Type fontType)
        {
            object font = null;
            object attrs = null;
            foreach (var part in s.Split(',').Select(x => x.Trim()).Where(x => x.Length > 0))
            {
                if (double.TryParse(part, NumberStyles.Float, Inv, out var size)) font = Call(fontType, null, "SystemFontOfSize", size);
                else if (Enum.TryParse<NamedSize>(part, true, out var named)) font = Call(fontType, null, "SystemFontOfSize", named);
                else attrs = Enum.Parse(typeof(FontAttributes), part, true);
            }
            if (font == null) font = Activator.CreateInstance(fontType);
            if (attrs != null) font = Call(fontType, font, "WithAttributes", attrs);
            return font;
        }

        // Calls the method whose first parameter takes arg, leaving optional parameters at their defaults.
        static object Call(Type type, object target, string name, object arg)
        {
            var m = type.GetMethods(BindingFlags.Public | (target == null ? BindingFlags.Static : BindingFlags.Instance))
                .First(x => x.Name == name && x.GetParameters().Length > 0 && x.GetParameters()[0].ParameterType == arg.GetType()
                            && x.GetParameters().Skip(1).All(p => p.IsOptional));
            return m.Invoke(target, new[] { arg }.Concat(m.GetParameters().Skip(1).Select(p => p.DefaultValue)).ToArray());
        }
    }
}

// Stand-in for Xamarin.Forms: {Binding} and SetBinding (dotted paths, ".", modes, Converter, StringFormat, Source), with change tracking.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
    }

    public sealed class Binding : BindingBase
    {
        public const string SelfPath = ".";
        /// <summary>
        /// The Binding's properties can be changed at any time here, even after it has been
        /// applied. Xamarin.Forms throws InvalidOperationException when a Binding is changed while
        /// it is applied.
        /// </summary>
        public string Path { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }

        public Binding() { Path = SelfPath; }

        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null,
            string stringFormat = null, object source = null)
        {
            // A null, empty or whitespace path becomes "." and binds to the source itself.
            // Xamarin.Forms instead throws ArgumentNullException for a null path and
            // ArgumentException for an empty or whitespace one.
            Path = string.IsNullOrWhiteSpace(path) ? SelfPath : path;
            Mode = mode;
            Converter = converter;
            ConverterParameter = converterParameter;
            StringFormat = stringFormat;
            Source = source;
        }
    }

    // One applied binding: target property <- source path (and back for TwoWay / OneWayToSource).
    sealed class BindingExpression
    {
        sealed class Step
        {
            public string Name;          // property name, or null for an indexer-only step
            public object[] Index;       // indexer arguments (strings), or null
        }

        readonly BindableObject target;
        readonly BindableProperty property;
        public readonly Binding Binding;
        readonly Step[] steps;
        readonly List<(INotifyPropertyChanged obj, PropertyChangedEventHandler handler)> listeners = new List<(INotifyPropertyChanged, PropertyChangedEventHandler)>();
        bool applying, pushing;
        bool appliedOnce;
        object lastContext;

        public BindingExpression(BindableObject target, BindableProperty property, Binding binding)
        {
            this.target = target;
            this.property = property;
            Binding = binding;
            steps = Parse(binding.Path);
        }

        public BindingMode Mode => Binding.Mode == BindingMode.Default ? property.DefaultBindingMode : Binding.Mode;

        static Step[] Parse(string path)
        {
            path = (path ?? ".").Trim();
            if (path == "." || path.Length == 0) return new Step[0];
            var list = new List<Step>();
            foreach (var rawPart in path.Split('.'))
            {
                var part = rawPart.Trim();
                if (part.Length == 0) continue;
                int br = part.IndexOf('[');
                if (br < 0) { list.Add(new Step { Name = part }); continue; }
                var name = part.Substring(0, br).Trim();
                if (name.Length > 0) list.Add(new Step { Name = name });
                while (br >= 0)
                {
                    int end = part.IndexOf(']', br);
                    var args = part.Substring(br + 1, end - br - 1).Split(',').Select(a => (object)a.Trim()).ToArray();
                    list.Add(new Step { Index = args });
                    br = part.IndexOf('[', end);
                }
            }
            return list.ToArray();
        }

        object Source => Binding.Source ?? target.ContextForBinding(property);

        public void Apply()
        {
            var mode = Mode;
            var source = Source;
            if (mode == BindingMode.OneTime && appliedOnce && ReferenceEquals(source, lastContext)) return;
            appliedOnce = true;
            lastContext = source;
            Unlisten();
            if (mode == BindingMode.OneWayToSource)
            {
                Listen(source);
                PushToSource();
                return;
            }
            bool ok = Resolve(source, mode != BindingMode.OneTime, out var value);
            if (!ok)
            {
                // When the path cannot be resolved, the property's own default is used.
                // Xamarin.Forms' BindingBase has FallbackValue for this case and TargetNullValue
                // for a null result, and neither exists here.
                value = property.DefaultValue;
            }
            else
            {
                if (Binding.Converter != null)
                    value = Binding.Converter.Convert(value, property.ReturnType, Binding.ConverterParameter, CultureInfo.CurrentUICulture);
                if (Binding.StringFormat != null) value = string.Format(CultureInfo.CurrentUICulture, Binding.StringFormat, value);
            }
            // a value the property can't take (null for a value type too) leaves the property as it was
            if (!property.ReturnType.IsInstanceOfType(value) && !BindingConvert.TryConvert(value, property.ReturnType, out value))
                return;
            applying = true;
            try { target.SetValueFromBinding(property, value); }
            finally { applying = false; }
        }

        // Walks the path; when listen is set, subscribes to PropertyChanged on each object along it.
        bool Resolve(object source, bool listen, out object value)
        {
            value = source;
            if (source == null) return steps.Length == 0 ? true : false;
            object current = source;
            for (int i = 0; i < steps.Length; i++)
            {
                if (current == null) { value = null; return false; }
                if (listen && current is INotifyPropertyChanged npc) AddListener(npc, steps[i]);
                if (!TryGet(current, steps[i], out current)) { value = null; return false; }
            }
            value = current;
            return true;
        }

        void Listen(object source)
        {
            object current = source;
            for (int i = 0; i < steps.Length - 1 && current != null; i++)
            {
                if (current is INotifyPropertyChanged npc) AddListener(npc, steps[i]);
                if (!TryGet(current, steps[i], out current)) return;
            }
        }

        void AddListener(INotifyPropertyChanged npc, Step step)
        {
            var name = step.Name ?? "Item[]";
            PropertyChangedEventHandler handler = (s, e) =>
            {
                if (pushing) return;
                if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name || (step.Name == null && e.PropertyName.StartsWith("Item", StringComparison.Ordinal)))
                    DeviceLoop.OnMainThread(Apply);
            };
            npc.PropertyChanged += handler;
            listeners.Add((npc, handler));
        }

        void Unlisten()
        {
            foreach (var (obj, handler) in listeners) obj.PropertyChanged -= handler;
            listeners.Clear();
        }

        public void Unapply()
        {
            Unlisten();
            appliedOnce = false;
        }

        static bool TryGet(object obj, Step step, out object value)
        {
            value = null;
            var type = obj.GetType();
            if (step.Name != null)
            {
                var prop = FindProperty(type, step.Name);
                if (prop != null && prop.GetIndexParameters().Length == 0) { value = prop.GetValue(obj); return true; }
                var field = type.GetField(step.Name, BindingFlags.Public | BindingFlags.Instance);
                if (field != null) { value = field.GetValue(obj); return true; }
                if (obj is IDictionary<string, object> dict) return dict.TryGetValue(step.Name, out value);
                return false;
            }
            var arg = (string)step.Index[0];
            if (obj is IList list && int.TryParse(arg, out var i)) { if (i < 0 || i >= list.Count) return false; value = list[i]; return true; }
            if (obj is IDictionary d) { if (!d.Contains(arg)) return false; value = d[arg]; return true; }
            foreach (var p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var ps = p.GetIndexParameters();
                if (ps.Length != 1) continue;
                if (!BindingConvert.TryConvert(arg, ps[0].ParameterType, out var key)) continue;
                try { value = p.GetValue(obj, new[] { key }); return true; } catch (TargetInvocationException) { return false; }
            }
            return false;
        }

        static PropertyInfo FindProperty(Type type, string name)
        {
            try { return type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance); }
            catch (AmbiguousMatchException)
            {
                return type.GetProperties(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(p => p.Name == name && p.DeclaringType == type)
                    ?? type.GetProperties(BindingFlags.Public | BindingFlags.Instance).First(p => p.Name == name);
            }
        }

        // Target -> source, for TwoWay and OneWayToSource.
        public void PushToSource()
        {
            if (applying) return;
            var mode = Mode;
            if (mode != BindingMode.TwoWay && mode != BindingMode.OneWayToSource) return;
            var source = Source;
            if (source == null || steps.Length == 0) return;
            object owner = source;
            for (int i = 0; i < steps.Length - 1; i++)
                if (owner == null || !TryGet(owner, steps[i], out owner)) return;
            if (owner == null) return;
            var last = steps[steps.Length - 1];
            var value = target.GetValue(property);
            pushing = true;
            try
            {
                if (last.Name != null)
                {
                    var prop = FindProperty(owner.GetType(), last.Name);
                    Type type = prop?.PropertyType ?? owner.GetType().GetField(last.Name)?.FieldType;
                    if (type == null) return;
                    if (Binding.Converter != null)
                        value = Binding.Converter.ConvertBack(value, type, Binding.ConverterParameter, CultureInfo.CurrentUICulture);
                    if (value != null && !type.IsInstanceOfType(value) && !BindingConvert.TryConvert(value, type, out value)) return;
                    if (prop != null) { if (prop.CanWrite) prop.SetValue(owner, value); }
                    else owner.GetType().GetField(last.Name).SetValue(owner, value);
                }
                else
                {
                    var arg = (string)last.Index[0];
                    if (Binding.Converter != null)
                        value = Binding.Converter.ConvertBack(value, typeof(object), Binding.ConverterParameter, CultureInfo.CurrentUICulture);
                    if (owner is IList list && int.TryParse(arg, out var i)) list[i] = value;
                    else if (owner is IDictionary d) d[arg] = value;
                }
            }
            finally { pushing = false; }
        }
    }

    static class BindingConvert
    {
        public static bool TryConvert(object value, Type type, out object result)
        {
            result = value;
            if (value == null) return !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
            if (type.IsInstanceOfType(value)) return true;
            var under = Nullable.GetUnderlyingType(type) ?? type;
            try
            {
                if (under == typeof(string)) { result = System.Convert.ToString(value, CultureInfo.CurrentCulture); return true; }
                if (under.IsEnum)
                {
                    if (value is string s) { result = Enum.Parse(under, s.Trim(), true); return true; }
                    result = Enum.ToObject(under, value);
                    return true;
                }
                var op = FindImplicit(under, value.GetType());
                if (op != null) { result = op.Invoke(null, new[] { value }); return true; }
                if (value is string str)
                {
                    var fromString = TypeConverters.FromString(str, under);
                    if (fromString != null) { result = fromString; return true; }
                }
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(under))
                {
                    result = System.Convert.ChangeType(value, under, CultureInfo.InvariantCulture);
                    return true;
                }
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
            {
            }
            result = null;
            return false;
        }

        static MethodInfo FindImplicit(Type to, Type from)
        {
            foreach (var t in new[] { to, from })
                foreach (var m in t.GetMethods(BindingFlags.Public | BindingFlags.Static))
                    if ((m.Name == "op_Implicit" || m.Name == "op_Explicit") && m.ReturnType == to)
                    {
                        var ps = m.GetParameters();
                        if (ps.Length == 1 && ps[0].ParameterType.IsAssignableFrom(from)) return m;
                    }
            return null;
        }
    }
}

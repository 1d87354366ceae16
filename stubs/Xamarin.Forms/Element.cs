// Stand-in for Xamarin.Forms: the element tree (Parent, logical children, BindingContext inheritance), name scopes, resources, styles.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    public abstract class Element : BindableObject
    {
        Element parent;
        readonly List<Element> logicalChildren = new List<Element>();

        public static readonly BindableProperty ClassIdProperty = BindableProperty.Create(nameof(ClassId), typeof(string), typeof(Element), null);

        public string ClassId { get => (string)GetValue(ClassIdProperty); set => SetValue(ClassIdProperty, value); }
        public string StyleId { get; set; }
        public Guid Id { get; } = Guid.NewGuid();

        public Element Parent
        {
            get => parent;
            set
            {
                if (ReferenceEquals(parent, value)) return;
                parent = value;
                SetInheritedBindingContext(this, value?.BindingContext);
                OnParentSet();
                // Here a parent change also makes every ListView below this element work out its
                // appearing rows again, which the Xamarin.Forms Element does not do.
                if (!(this is ListView)) foreach (var list in Descendants().OfType<ListView>().ToList()) list.UpdateAppearance();
                OnPropertyChanged(nameof(Parent));
            }
        }

        // Children whose BindingContext follows this element's.
        public IReadOnlyList<Element> LogicalChildren => logicalChildren;

        internal void AddLogicalChild(Element child)
        {
            if (child == null || logicalChildren.Contains(child)) return;
            logicalChildren.Add(child);
            child.Parent = this;
        }

        internal void RemoveLogicalChild(Element child)
        {
            if (child == null || !logicalChildren.Remove(child)) return;
            if (ReferenceEquals(child.Parent, this)) child.Parent = null;
        }

        protected virtual void OnParentSet() { }

        protected override void OnBindingContextChanged()
        {
            var context = BindingContext;
            foreach (var child in logicalChildren.ToList()) SetInheritedBindingContext(child, context);
            base.OnBindingContextChanged();
        }

        /// <summary>
        /// With no name scope on this element or on any ancestor, this stub returns null, unlike
        /// Xamarin.Forms, which throws InvalidOperationException.
        /// </summary>
        public object FindByName(string name)
        {
            for (Element e = this; e != null; e = e.Parent)
            {
                var scope = NameScope.GetNameScope(e);
                if (scope != null) return scope.FindByName(name);
            }
            return null;
        }

        // All elements below this one (depth first, this one first).
        public IEnumerable<Element> Descendants()
        {
            var stack = new Stack<Element>();
            stack.Push(this);
            while (stack.Count > 0)
            {
                var e = stack.Pop();
                yield return e;
                for (int i = e.logicalChildren.Count - 1; i >= 0; i--) stack.Push(e.logicalChildren[i]);
            }
        }
    }

    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name) => (T)element.FindByName(name);
    }

    public sealed class ResourceDictionary : IDictionary<string, object>
    {
        readonly Dictionary<string, object> inner = new Dictionary<string, object>();
        public object this[string key]
        {
            // Only this dictionary's own entries are searched before throwing, whereas
            // Xamarin.Forms also looks in merged dictionaries.
            get => inner.TryGetValue(key, out var v) ? v : throw new KeyNotFoundException($"The resource '{key}' is not present in the dictionary.");
            set => inner[key] = value;
        }
        public ICollection<string> Keys => inner.Keys;
        public ICollection<object> Values => inner.Values;
        public int Count => inner.Count;
        public bool IsReadOnly => false;
        public void Add(string key, object value) => inner.Add(key, value);
        public void Add(Style style) => inner[style.TargetType.FullName] = style;
        public void Add(KeyValuePair<string, object> item) => inner.Add(item.Key, item.Value);
        public void Clear() => inner.Clear();
        public bool Contains(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)inner).Contains(item);
        public bool ContainsKey(string key) => inner.ContainsKey(key);
        public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) => ((ICollection<KeyValuePair<string, object>>)inner).CopyTo(array, arrayIndex);
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => inner.GetEnumerator();
        public bool Remove(string key) => inner.Remove(key);
        public bool Remove(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)inner).Remove(item);
        public bool TryGetValue(string key, out object value) => inner.TryGetValue(key, out value);
        IEnumerator IEnumerable.GetEnumerator() => inner.GetEnumerator();
    }

    [ContentProperty("Setters")]
    public sealed class Style
    {
        public Style(Type targetType) { TargetType = targetType; }
        public Type TargetType { get; }
        public IList<Setter> Setters { get; } = new List<Setter>();

        internal void Apply(BindableObject target)
        {
            // Only the setters are applied, whereas a Xamarin.Forms style also applies its BasedOn
            // style, triggers and behaviors, which this stub does not have.
            foreach (var setter in Setters) setter.Apply(target);
        }
    }

    [ContentProperty("Value")]
    public sealed class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }

        internal void Apply(BindableObject target)
        {
            if (Property == null) return;
            if (Value is BindingBase binding) target.SetBinding(Property, binding);
            else target.SetValue(Property, Value);
        }
    }
}

namespace Xamarin.Forms.Internals
{
    public interface INameScope
    {
        object FindByName(string name);
        void RegisterName(string name, object scopedElement);
    }

    public class NameScope : INameScope
    {
        public static readonly BindableProperty NameScopeProperty = BindableProperty.CreateAttached("NameScope", typeof(INameScope), typeof(NameScope), null);
        readonly Dictionary<string, object> names = new Dictionary<string, object>();

        public object FindByName(string name) => names.TryGetValue(name, out var o) ? o : null;

        public void RegisterName(string name, object scopedElement)
        {
            if (names.ContainsKey(name)) throw new ArgumentException($"An element with the name \"{name}\" already exists in this NameScope");
            names[name] = scopedElement;
        }

        public static INameScope GetNameScope(BindableObject bindable) => (INameScope)bindable.GetValue(NameScopeProperty);
        public static void SetNameScope(BindableObject bindable, INameScope value)
        {
            if (bindable.GetValue(NameScopeProperty) == null) bindable.SetValue(NameScopeProperty, value);
        }
    }
}

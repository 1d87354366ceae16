// Stand-in for Xamarin.Forms: bindable objects and properties (values, change callbacks, bindings, inherited BindingContext).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    public sealed class BindableProperty
    {
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate object CoerceValueDelegate(BindableObject bindable, object value);
        public delegate object CreateDefaultValueDelegate(BindableObject bindable);

        public string PropertyName { get; private set; }
        public Type ReturnType { get; private set; }
        public Type DeclaringType { get; private set; }
        public object DefaultValue { get; private set; }
        public BindingMode DefaultBindingMode { get; private set; }
        internal BindingPropertyChangedDelegate PropertyChanged;
        internal CoerceValueDelegate CoerceValue;
        internal CreateDefaultValueDelegate DefaultValueCreator;

        BindableProperty() { }

        /// <summary>
        /// Takes no validateValue or propertyChanging callback, unlike Xamarin.Forms, whose Create
        /// accepts both, so nothing here rejects a value before it is stored.
        /// </summary>
        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null, BindingMode defaultBindingMode = BindingMode.OneWay,
            BindingPropertyChangedDelegate propertyChanged = null, CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
        {
            if (propertyName == null) throw new ArgumentNullException(nameof(propertyName));
            if (returnType == null) throw new ArgumentNullException(nameof(returnType));
            if (defaultValue == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null)
                defaultValue = Activator.CreateInstance(returnType);
            else if (defaultValue != null && !returnType.IsInstanceOfType(defaultValue) && BindingConvert.TryConvert(defaultValue, returnType, out var converted))
                defaultValue = converted;
            return new BindableProperty
            {
                PropertyName = propertyName, ReturnType = returnType, DeclaringType = declaringType,
                DefaultValue = defaultValue, DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode,
                PropertyChanged = propertyChanged, CoerceValue = coerceValue, DefaultValueCreator = defaultValueCreator,
            };
        }

        /// <summary>
        /// Takes only a default value and passes no binding mode or callbacks on to Create, unlike
        /// Xamarin.Forms, whose CreateAttached takes the same binding mode and callbacks as Create.
        /// </summary>
        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue = null)
            => Create(propertyName, returnType, declaringType, defaultValue);

        public override string ToString() => (DeclaringType?.Name ?? "?") + "." + PropertyName;
    }

    /// <summary>
    /// Has no ClearValue, RemoveBinding or PropertyChanging event, which Xamarin.Forms'
    /// BindableObject offers. Here a set value stays set. A binding is dropped only when SetBinding
    /// replaces it, or when a manual SetValue meets a OneWay or OneTime binding.
    /// </summary>
    public abstract class BindableObject : INotifyPropertyChanged
    {
        sealed class Slot
        {
            public object Value;
            public bool IsSet;
            public BindingExpression Binding;
        }

        readonly Dictionary<BindableProperty, Slot> slots = new Dictionary<BindableProperty, Slot>();
        internal object parentContext;
        bool contextSetManually;

        public static readonly BindableProperty BindingContextProperty = BindableProperty.Create(nameof(BindingContext), typeof(object), typeof(BindableObject), null,
            propertyChanged: (b, o, n) => b.BindingContextPropertyChanged());

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler BindingContextChanged;

        public object BindingContext
        {
            get => GetValue(BindingContextProperty);
            set => SetValue(BindingContextProperty, value);
        }

        Slot GetSlot(BindableProperty property, bool create)
        {
            if (slots.TryGetValue(property, out var slot) || !create) return slot;
            slot = new Slot();
            slots[property] = slot;
            return slot;
        }

        public object GetValue(BindableProperty property)
        {
            if (property == null) throw new ArgumentNullException(nameof(property));
            var slot = GetSlot(property, false);
            if (slot != null && slot.IsSet) return slot.Value;
            if (property == BindingContextProperty) return parentContext;
            if (property.DefaultValueCreator != null)
            {
                slot = GetSlot(property, true);
                slot.Value = property.DefaultValueCreator(this);
                slot.IsSet = true;
                return slot.Value;
            }
            return property.DefaultValue;
        }

        public bool IsSet(BindableProperty property)
        {
            var slot = GetSlot(property, false);
            return slot != null && slot.IsSet;
        }

        public void SetValue(BindableProperty property, object value) => SetValueCore(property, value, fromBinding: false);

        internal void SetValueFromBinding(BindableProperty property, object value) => SetValueCore(property, value, fromBinding: true);

        void SetValueCore(BindableProperty property, object value, bool fromBinding)
        {
            if (property == null) throw new ArgumentNullException(nameof(property));
            value = CoerceToType(property, value);
            if (property.CoerceValue != null) value = property.CoerceValue(this, value);

            var slot = GetSlot(property, true);
            if (!fromBinding && slot.Binding != null)
            {
                var mode = slot.Binding.Mode;
                if (mode == BindingMode.OneWay || mode == BindingMode.OneTime)
                {
                    slot.Binding.Unapply();
                    slot.Binding = null;
                }
            }
            if (property == BindingContextProperty && !fromBinding) contextSetManually = true;
            var old = slot.IsSet ? slot.Value : GetValue(property);
            bool same = property == BindingContextProperty ? ReferenceEquals(old, value) : Equals(old, value);
            if (same)
            {
                slot.Value = value;
                slot.IsSet = true;
                return;
            }
            slot.Value = value;
            slot.IsSet = true;
            property.PropertyChanged?.Invoke(this, old, value);
            OnPropertyChanged(property.PropertyName);
            if (!fromBinding && slot.Binding != null) slot.Binding.PushToSource();
        }

        static object CoerceToType(BindableProperty property, object value)
        {
            if (value == null || property.ReturnType.IsInstanceOfType(value)) return value;
            if (BindingConvert.TryConvert(value, property.ReturnType, out var converted)) return converted;
            throw new ArgumentException($"Value of type {value.GetType()} cannot be converted to {property.ReturnType} for {property}.", nameof(value));
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            if (targetProperty == null) throw new ArgumentNullException(nameof(targetProperty));
            if (binding == null) throw new ArgumentNullException(nameof(binding));
            var slot = GetSlot(targetProperty, true);
            slot.Binding?.Unapply();
            slot.Binding = new BindingExpression(this, targetProperty, (Binding)binding);
            slot.Binding.Apply();
        }

        // The context a binding on this object reads: for a binding on BindingContext itself, the parent's.
        internal object ContextForBinding(BindableProperty property) => property == BindingContextProperty ? parentContext : BindingContext;

        public static void SetInheritedBindingContext(BindableObject bindable, object value)
        {
            var bcSlot = bindable.GetSlot(BindingContextProperty, false);
            if (bindable.contextSetManually || (bcSlot != null && bcSlot.IsSet && bcSlot.Binding == null))
            {
                bindable.parentContext = value;
                return;
            }
            if (bcSlot?.Binding != null)
            {
                bindable.parentContext = value;
                bcSlot.Binding.Apply();
                return;
            }
            if (ReferenceEquals(bindable.parentContext, value)) return;
            bindable.parentContext = value;
            bindable.ApplyBindings();
            bindable.OnBindingContextChanged();
        }

        void BindingContextPropertyChanged()
        {
            ApplyBindings();
            OnBindingContextChanged();
        }

        void ApplyBindings()
        {
            foreach (var pair in new List<KeyValuePair<BindableProperty, Slot>>(slots))
                if (pair.Value.Binding != null && pair.Key != BindingContextProperty) pair.Value.Binding.Apply();
        }

        protected virtual void OnBindingContextChanged() => BindingContextChanged?.Invoke(this, EventArgs.Empty);

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

// Stand-in for Xamarin.Forms 4.8 (not served by any registry here): only the members MivoTro uses.
// Bindable properties and the bindable object value store.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public enum BindingMode
    {
        Default,
        TwoWay,
        OneWay,
        OneWayToSource
    }

    public sealed class BindableProperty
    {
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate void BindingPropertyChangedDelegate<in TPropertyType>(BindableObject bindable, TPropertyType oldValue, TPropertyType newValue);
        public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate void BindingPropertyChangingDelegate<in TPropertyType>(BindableObject bindable, TPropertyType oldValue, TPropertyType newValue);
        public delegate object CoerceValueDelegate(BindableObject bindable, object value);
        public delegate TPropertyType CoerceValueDelegate<TPropertyType>(BindableObject bindable, TPropertyType value);
        public delegate object CreateDefaultValueDelegate(BindableObject bindable);
        public delegate TPropertyType CreateDefaultValueDelegate<in TDeclarer, TPropertyType>(TDeclarer bindable);
        public delegate bool ValidateValueDelegate(BindableObject bindable, object value);
        public delegate bool ValidateValueDelegate<in TPropertyType>(BindableObject bindable, TPropertyType value);

        BindableProperty(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode,
            ValidateValueDelegate validateValue, BindingPropertyChangedDelegate propertyChanged, BindingPropertyChangingDelegate propertyChanging,
            CoerceValueDelegate coerceValue, CreateDefaultValueDelegate defaultValueCreator)
        {
            if (propertyName == null)
                throw new ArgumentNullException(nameof(propertyName));
            if (returnType == null)
                throw new ArgumentNullException(nameof(returnType));
            if (defaultBindingMode == BindingMode.Default)
                defaultBindingMode = BindingMode.OneWay;
            if (defaultValue == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null)
                defaultValue = Activator.CreateInstance(returnType);
            // This stub accepts a default value of any type, whereas Xamarin.Forms throws an
            // ArgumentException when a non-null default value is not an instance of the return
            // type.
            PropertyName = propertyName;
            ReturnType = returnType;
            DeclaringType = declaringType;
            DefaultValue = defaultValue;
            DefaultBindingMode = defaultBindingMode;
            ValidateValue = validateValue;
            PropertyChanged = propertyChanged;
            PropertyChanging = propertyChanging;
            CoerceValue = coerceValue;
            DefaultValueCreator = defaultValueCreator;
        }

        public string PropertyName { get; }
        public Type ReturnType { get; }
        public Type DeclaringType { get; }
        public object DefaultValue { get; }
        public BindingMode DefaultBindingMode { get; }
        internal ValidateValueDelegate ValidateValue { get; }
        internal BindingPropertyChangedDelegate PropertyChanged { get; }
        internal BindingPropertyChangingDelegate PropertyChanging { get; }
        internal CoerceValueDelegate CoerceValue { get; }
        internal CreateDefaultValueDelegate DefaultValueCreator { get; }

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
        {
            return new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue,
                propertyChanged, propertyChanging, coerceValue, defaultValueCreator);
        }

        [Obsolete("Create<> (generic) is obsolete as of version 2.1.0 and is no longer supported.")]
        public static BindableProperty Create<TDeclarer, TPropertyType>(Expression<Func<TDeclarer, TPropertyType>> getter, TPropertyType defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate<TPropertyType> validateValue = null,
            BindingPropertyChangedDelegate<TPropertyType> propertyChanged = null, BindingPropertyChangingDelegate<TPropertyType> propertyChanging = null,
            CoerceValueDelegate<TPropertyType> coerceValue = null, CreateDefaultValueDelegate<TDeclarer, TPropertyType> defaultValueCreator = null)
            where TDeclarer : BindableObject
        {
            if (getter == null)
                throw new ArgumentNullException(nameof(getter));
            Expression body = getter.Body;
            if (body is UnaryExpression unary)
                body = unary.Operand;
            if (!(body is MemberExpression member))
                throw new ArgumentException("getter must be a MemberExpression", nameof(getter));

            return new BindableProperty(member.Member.Name, typeof(TPropertyType), typeof(TDeclarer), defaultValue, defaultBindingMode,
                validateValue == null ? null : (ValidateValueDelegate)((b, v) => validateValue(b, (TPropertyType)v)),
                propertyChanged == null ? null : (BindingPropertyChangedDelegate)((b, o, n) => propertyChanged(b, (TPropertyType)o, (TPropertyType)n)),
                propertyChanging == null ? null : (BindingPropertyChangingDelegate)((b, o, n) => propertyChanging(b, (TPropertyType)o, (TPropertyType)n)),
                coerceValue == null ? null : (CoerceValueDelegate)((b, v) => coerceValue(b, (TPropertyType)v)),
                defaultValueCreator == null ? null : (CreateDefaultValueDelegate)(b => defaultValueCreator((TDeclarer)b)));
        }

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
        {
            return new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue,
                propertyChanged, propertyChanging, coerceValue, defaultValueCreator);
        }

        public override string ToString() => (DeclaringType?.Name ?? "") + "." + PropertyName;
    }

    /// <summary>Where a stored value came from; manual values win over style values.</summary>
    internal enum ValueSource
    {
        Manual,
        Binding,
        Style,
        Internal
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        public static readonly BindableProperty BindingContextProperty = BindableProperty.Create(nameof(BindingContext), typeof(object),
            typeof(BindableObject), null, BindingMode.OneWay, null, BindingContextPropertyChanged);

        sealed class Slot
        {
            public object Value;
            public bool HasValue;
            public bool IsManual;
            public BindingExpression Binding;
        }

        readonly Dictionary<BindableProperty, Slot> _slots = new Dictionary<BindableProperty, Slot>();
        object _inheritedContext;

        public event PropertyChangedEventHandler PropertyChanged;

        public object BindingContext
        {
            get => _inheritedContext ?? GetValue(BindingContextProperty);
            set => SetValue(BindingContextProperty, value);
        }

        public object GetValue(BindableProperty property)
        {
            if (property == null)
                throw new ArgumentNullException(nameof(property));
            if (_slots.TryGetValue(property, out var slot) && slot.HasValue)
                return slot.Value;
            if (property.DefaultValueCreator == null)
                return property.DefaultValue;
            slot = GetSlot(property);
            slot.Value = property.DefaultValueCreator(this);
            slot.HasValue = true;
            return slot.Value;
        }

        /// <summary>
        /// A manual value here sets the property's IsManual flag but keeps any binding on it, so a
        /// one-way binding still overwrites the value when its source changes. In Xamarin.Forms,
        /// setting a value by hand removes one-way bindings from that property.
        /// </summary>
        public void SetValue(BindableProperty property, object value) => SetValueCore(property, value, ValueSource.Manual);

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            if (targetProperty == null)
                throw new ArgumentNullException(nameof(targetProperty));
            if (binding == null)
                throw new ArgumentNullException(nameof(binding));
            var slot = GetSlot(targetProperty);
            slot.Binding?.Unapply();
            slot.Binding = new BindingExpression(this, targetProperty, (Binding)binding);
            slot.Binding.Apply(BindingContext);
        }

        /// <summary>Instance form of the string-path overload (stand-in addition so callers without <c>using Xamarin.Forms</c> compile).</summary>
        public void SetBinding(BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default,
            IValueConverter converter = null, string stringFormat = null)
        {
            SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));
        }

        public static void SetInheritedBindingContext(BindableObject bindable, object value)
        {
            bindable._slots.TryGetValue(BindingContextProperty, out var slot);
            if (slot != null && slot.IsManual)
                return;
            if (slot?.Binding != null)
            {
                bindable._inheritedContext = null;
                slot.Binding.Apply(value);
                return;
            }
            if (ReferenceEquals(bindable._inheritedContext, value))
                return;
            bindable._inheritedContext = value;
            bindable.ApplyBindings();
            bindable.OnBindingContextChanged();
        }

        /// <summary>
        /// The body is empty in this stub. In Xamarin.Forms, the base method raises the
        /// BindingContextChanged event, and this stub's BindableObject has no such event.
        /// </summary>
        protected virtual void OnBindingContextChanged()
        {
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Re-applies the bindings against the current context (not the BindingContext binding itself).</summary>
        void ApplyBindings()
        {
            foreach (var pair in _slots.ToArray())
            {
                var binding = pair.Value.Binding;
                if (binding == null || pair.Key == BindingContextProperty)
                    continue;
                binding.Apply(BindingContext);
            }
        }

        internal void SetValueCore(BindableProperty property, object value, ValueSource source)
        {
            if (property == null)
                throw new ArgumentNullException(nameof(property));
            if (!TypeConversion.TryConvert(ref value, property.ReturnType))
                return;
            if (property.ValidateValue != null && !property.ValidateValue(this, value))
                throw new ArgumentException($"Value is an invalid value for {property.PropertyName}", nameof(value));
            if (property.CoerceValue != null)
                value = property.CoerceValue(this, value);

            var slot = GetSlot(property);
            if (source == ValueSource.Style && (slot.IsManual || slot.Binding != null))
                return;
            if (source == ValueSource.Manual)
                slot.IsManual = true;

            object original = GetValue(property);
            bool same = property == BindingContextProperty
                ? ReferenceEquals(value, original) && _inheritedContext == null
                : Equals(value, original);
            if (same)
                return;

            property.PropertyChanging?.Invoke(this, original, value);
            slot.Value = value;
            slot.HasValue = true;
            if (slot.Binding != null && source != ValueSource.Binding)
                slot.Binding.ApplyToSource();
            OnPropertyChanged(property.PropertyName);
            property.PropertyChanged?.Invoke(this, original, value);
        }

        Slot GetSlot(BindableProperty property)
        {
            if (!_slots.TryGetValue(property, out var slot))
                _slots[property] = slot = new Slot();
            return slot;
        }

        static void BindingContextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            bindable._inheritedContext = null;
            bindable.ApplyBindings();
            bindable.OnBindingContextChanged();
        }
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default,
            IValueConverter converter = null, string stringFormat = null)
        {
            if (self == null)
                throw new ArgumentNullException(nameof(self));
            self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));
        }
    }
}

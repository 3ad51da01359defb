// Stand-in for Xamarin.Forms 4.8 (not served by any registry here): only the members MivoTro uses.
// Bindings: path resolution with INotifyPropertyChanged tracking, converters, string formats and modes.
using System;
using System.Collections.Concurrent;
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
        internal BindingBase()
        {
        }

        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
    }

    public sealed class Binding : BindingBase
    {
        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null,
            string stringFormat = null, object source = null)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));
            if (string.IsNullOrWhiteSpace(path))
                throw new ArgumentException("path can not be an empty string", nameof(path));
            Path = path;
            Mode = mode;
            Converter = converter;
            ConverterParameter = converterParameter;
            StringFormat = stringFormat;
            Source = source;
        }

        public string Path { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }
    }

    /// <summary>A live binding between one target property and a source path.</summary>
    internal sealed class BindingExpression
    {
        static readonly ConcurrentDictionary<(Type, string), PropertyInfo> s_properties = new ConcurrentDictionary<(Type, string), PropertyInfo>();

        readonly BindableObject _target;
        readonly BindableProperty _property;
        readonly Binding _binding;
        readonly string[] _parts;
        readonly List<(INotifyPropertyChanged Source, PropertyChangedEventHandler Handler)> _subscriptions = new List<(INotifyPropertyChanged, PropertyChangedEventHandler)>();
        bool _pushing, _changedWhilePushing;

        public BindingExpression(BindableObject target, BindableProperty property, Binding binding)
        {
            _target = target;
            _property = property;
            _binding = binding;
            var path = (binding.Path ?? ".").Trim();
            // Splitting only on '.' means an indexer step such as "Items[0]" is looked up as a
            // property with that whole name. FindProperty also skips indexed properties, so such a
            // path never resolves here, although Xamarin.Forms bindings support indexers.
            _parts = path == "." || path.Length == 0 ? new string[0] : path.Split('.').Select(p => p.Trim()).ToArray();
        }

        /// <summary>The context last passed to <see cref="Apply"/>.</summary>
        object LastContext { get; set; }

        BindingMode Mode => _binding.Mode == BindingMode.Default ? _property.DefaultBindingMode : _binding.Mode;

        object Source => _binding.Source ?? LastContext;

        public void Apply(object context)
        {
            LastContext = context;
            Unsubscribe();
            var mode = Mode;
            if (mode == BindingMode.OneWayToSource)
            {
                Resolve(subscribeLast: false, out _);
                ApplyToSource();
                return;
            }

            bool resolved = Resolve(subscribeLast: true, out object value);
            if (resolved)
            {
                if (_binding.Converter != null)
                    value = _binding.Converter.Convert(value, _property.ReturnType, _binding.ConverterParameter, CultureInfo.CurrentUICulture);
                if (value != null && _binding.StringFormat != null)
                    value = string.Format(_binding.StringFormat, value);
            }
            else
            {
                // An unresolved path always gives the property's default value here. Xamarin.Forms
                // would first use the binding's FallbackValue, and TargetNullValue for a null
                // result, but this stub's Binding has neither.
                value = _property.DefaultValue;
            }

            if (!TypeConversion.TryConvert(ref value, _property.ReturnType))
                return;
            _target.SetValueCore(_property, value, ValueSource.Binding);
        }

        public void ApplyToSource()
        {
            var mode = Mode;
            if (mode != BindingMode.TwoWay && mode != BindingMode.OneWayToSource)
                return;
            if (_parts.Length == 0)
                return;
            object owner = Source;
            for (int i = 0; i < _parts.Length - 1 && owner != null; i++)
                owner = GetPart(owner, _parts[i], out _);
            if (owner == null)
                return;
            var info = FindProperty(owner.GetType(), _parts[_parts.Length - 1]);
            if (info == null || info.SetMethod == null || !info.SetMethod.IsPublic)
                return;

            object value = _target.GetValue(_property);
            if (_binding.Converter != null)
                value = _binding.Converter.ConvertBack(value, info.PropertyType, _binding.ConverterParameter, CultureInfo.CurrentUICulture);
            if (!TypeConversion.TryConvert(ref value, info.PropertyType))
                return;
            _pushing = true;
            try
            {
                info.SetValue(owner, value);
            }
            finally
            {
                _pushing = false;
            }
            // The source changed the value again while taking it (e.g. a dialog answered at once): show that.
            if (_changedWhilePushing)
            {
                _changedWhilePushing = false;
                Apply(LastContext);
            }
        }

        public void Unapply()
        {
            Unsubscribe();
            LastContext = null;
        }

        bool Resolve(bool subscribeLast, out object value)
        {
            value = Source;
            for (int i = 0; i < _parts.Length; i++)
            {
                if (value == null)
                    return false;
                bool last = i == _parts.Length - 1;
                if ((!last || subscribeLast) && value is INotifyPropertyChanged npc)
                    Subscribe(npc, _parts[i]);
                value = GetPart(value, _parts[i], out bool found);
                if (!found)
                    return false;
            }
            return true;
        }

        void Subscribe(INotifyPropertyChanged source, string part)
        {
            PropertyChangedEventHandler handler = (sender, e) =>
            {
                if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == part)
                    OnSourceChanged();
            };
            source.PropertyChanged += handler;
            _subscriptions.Add((source, handler));
        }

        void Unsubscribe()
        {
            foreach (var (source, handler) in _subscriptions)
                source.PropertyChanged -= handler;
            _subscriptions.Clear();
        }

        void OnSourceChanged()
        {
            if (_pushing)
            {
                _changedWhilePushing = true;
                return;
            }
            Apply(LastContext);
        }

        static object GetPart(object owner, string name, out bool found)
        {
            var info = FindProperty(owner.GetType(), name);
            found = info != null && info.GetMethod != null && info.GetMethod.IsPublic;
            return found ? info.GetValue(owner) : null;
        }

        static PropertyInfo FindProperty(Type type, string name)
        {
            return s_properties.GetOrAdd((type, name), key =>
            {
                for (var t = key.Item1; t != null; t = t.BaseType)
                {
                    var info = t.GetProperty(key.Item2, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                    if (info != null && info.GetIndexParameters().Length == 0)
                        return info;
                }
                return key.Item1.GetInterfaces().Select(i => i.GetProperty(key.Item2)).FirstOrDefault(p => p != null);
            });
        }
    }

    internal static class TypeConversion
    {
        static readonly Type[] s_decimalTypes = { typeof(float), typeof(double), typeof(decimal) };

        /// <summary>Converts <paramref name="value"/> to <paramref name="type"/> the way XF bindings do; false if it cannot.</summary>
        public static bool TryConvert(ref object value, Type type)
        {
            if (value == null)
                return !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
            var valueType = value.GetType();
            if (type.IsAssignableFrom(valueType))
                return true;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsAssignableFrom(valueType))
                return true;

            var cast = FindImplicit(target, valueType, target) ?? FindImplicit(valueType, valueType, target);
            if (cast != null)
            {
                value = cast.Invoke(null, new[] { value });
                return true;
            }

            try
            {
                if (target.IsEnum)
                {
                    value = value is string text ? Enum.Parse(target, text, true) : Enum.ToObject(target, value);
                    return true;
                }
                if (value is string s && (s.EndsWith(".", StringComparison.Ordinal) || s == "-0") && s_decimalTypes.Contains(target))
                    return false;
                if (!(value is IConvertible))
                    return false;
                value = System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception ex) when (ex is InvalidCastException || ex is FormatException || ex is OverflowException || ex is ArgumentException)
            {
                return false;
            }
        }

        static MethodInfo FindImplicit(Type declaring, Type from, Type to)
        {
            return declaring.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == to
                    && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsAssignableFrom(from));
        }
    }
}

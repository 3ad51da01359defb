// Stand-in for Xamarin.Forms 4.8 (not served by any registry here): only the members MivoTro uses.
// The element tree: Element, NavigableElement, VisualElement, View, styles, resources and Application.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public class FocusEventArgs : EventArgs
    {
    }

    public abstract class Element : BindableObject
    {
        public static readonly BindableProperty AutomationIdProperty = BindableProperty.Create(nameof(AutomationId), typeof(string), typeof(Element), null);

        Element _parent;

        public string AutomationId
        {
            get => (string)GetValue(AutomationIdProperty);
            set => SetValue(AutomationIdProperty, value);
        }

        public Element Parent
        {
            get => _parent;
            set
            {
                if (_parent == value)
                    return;
                _parent = value;
                if (!(this is Page))
                    SetInheritedBindingContext(this, value?.BindingContext);
                OnParentSet();
                OnPropertyChanged();
            }
        }

        /// <summary>The children that inherit this element's binding context.</summary>
        internal virtual IEnumerable<Element> LogicalChildrenInternal => Enumerable.Empty<Element>();

        protected virtual void OnChildAdded(Element child)
        {
            child.Parent = this;
        }

        protected virtual void OnChildRemoved(Element child)
        {
            child.Parent = null;
        }

        protected virtual void OnParentSet()
        {
        }

        protected override void OnBindingContextChanged()
        {
            var context = BindingContext;
            foreach (var child in LogicalChildrenInternal.ToArray())
            {
                if (!(child is Page))
                    SetInheritedBindingContext(child, context);
            }
            base.OnBindingContextChanged();
        }

        internal void AddLogicalChild(Element child) => OnChildAdded(child);

        internal void RemoveLogicalChild(Element child) => OnChildRemoved(child);

        /// <summary>Replaces a single logical child (Content, View, Header...): removes the old one and adds the new one.</summary>
        internal void ReplaceLogicalChild(object oldValue, object newValue)
        {
            if (oldValue is Element oldChild)
                OnChildRemoved(oldChild);
            if (newValue is Element newChild)
                OnChildAdded(newChild);
        }
    }

    public abstract class NavigableElement : Element
    {
        public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(NavigableElement), null,
            propertyChanged: (b, o, n) => ((Style)n)?.ApplyTo(b));

        INavigation _navigation;

        public INavigation Navigation
        {
            get => _navigation ?? (_navigation = new NavigationProxy(this));
            internal set => _navigation = value;
        }

        public Style Style
        {
            get => (Style)GetValue(StyleProperty);
            set => SetValue(StyleProperty, value);
        }
    }

    public class VisualElement : NavigableElement
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true,
            coerceValue: CoerceIsEnabled);
        public static readonly BindableProperty InputTransparentProperty = BindableProperty.Create(nameof(InputTransparent), typeof(bool), typeof(VisualElement), false);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty MinimumWidthRequestProperty = BindableProperty.Create(nameof(MinimumWidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty MinimumHeightRequestProperty = BindableProperty.Create(nameof(MinimumHeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty ScaleProperty = BindableProperty.Create(nameof(Scale), typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty AnchorXProperty = BindableProperty.Create(nameof(AnchorX), typeof(double), typeof(VisualElement), .5d);
        public static readonly BindableProperty AnchorYProperty = BindableProperty.Create(nameof(AnchorY), typeof(double), typeof(VisualElement), .5d);

        bool _isEnabledExplicit = true;
        bool _isFocused;
        Rectangle _bounds;

        public bool IsVisible
        {
            get => (bool)GetValue(IsVisibleProperty);
            set => SetValue(IsVisibleProperty, value);
        }

        public bool IsEnabled
        {
            get => (bool)GetValue(IsEnabledProperty);
            set => SetValue(IsEnabledProperty, value);
        }

        public bool InputTransparent
        {
            get => (bool)GetValue(InputTransparentProperty);
            set => SetValue(InputTransparentProperty, value);
        }

        public Color BackgroundColor
        {
            get => (Color)GetValue(BackgroundColorProperty);
            set => SetValue(BackgroundColorProperty, value);
        }

        public double WidthRequest
        {
            get => (double)GetValue(WidthRequestProperty);
            set => SetValue(WidthRequestProperty, value);
        }

        public double HeightRequest
        {
            get => (double)GetValue(HeightRequestProperty);
            set => SetValue(HeightRequestProperty, value);
        }

        public double MinimumWidthRequest
        {
            get => (double)GetValue(MinimumWidthRequestProperty);
            set => SetValue(MinimumWidthRequestProperty, value);
        }

        public double MinimumHeightRequest
        {
            get => (double)GetValue(MinimumHeightRequestProperty);
            set => SetValue(MinimumHeightRequestProperty, value);
        }

        public double Scale
        {
            get => (double)GetValue(ScaleProperty);
            set => SetValue(ScaleProperty, value);
        }

        public double AnchorX
        {
            get => (double)GetValue(AnchorXProperty);
            set => SetValue(AnchorXProperty, value);
        }

        public double AnchorY
        {
            get => (double)GetValue(AnchorYProperty);
            set => SetValue(AnchorYProperty, value);
        }

        public bool IsFocused
        {
            get => _isFocused;
            private set
            {
                if (_isFocused == value)
                    return;
                _isFocused = value;
                OnPropertyChanged();
            }
        }

        public Rectangle Bounds
        {
            get => _bounds;
            private set
            {
                if (_bounds == value)
                    return;
                _bounds = value;
                OnPropertyChanged();
            }
        }

        public double Width => Bounds.Width;
        public double Height => Bounds.Height;

        public event EventHandler<FocusEventArgs> Unfocused;

        public event EventHandler MeasureInvalidated;

        /// <summary>The part of IsEnabled not set by the user (Button: command CanExecute).</summary>
        protected virtual bool IsEnabledCore => _isEnabledExplicit;

        protected void RefreshIsEnabledProperty() => SetValueCore(IsEnabledProperty, _isEnabledExplicit, ValueSource.Internal);

        /// <summary>
        /// Sets IsFocused and reports success at once. The library's Focus asks the platform
        /// renderer through a focus request and returns false when nothing handles it.
        /// </summary>
        public bool Focus()
        {
            IsFocused = true;
            return true;
        }

        public void Unfocus()
        {
            if (!IsFocused)
                return;
            IsFocused = false;
            Unfocused?.Invoke(this, new FocusEventArgs());
        }

        public SizeRequest Measure(double widthConstraint, double heightConstraint, MeasureFlags flags = MeasureFlags.None)
        {
            bool includeMargins = (flags & MeasureFlags.IncludeMargins) != 0;
            var margin = includeMargins && this is View view ? view.Margin : default(Thickness);
            widthConstraint = Math.Max(0, widthConstraint - margin.HorizontalThickness);
            heightConstraint = Math.Max(0, heightConstraint - margin.VerticalThickness);

            // An invisible element still gets WidthRequest and HeightRequest applied below, while
            // the library returns a zero size for it.
            var result = IsVisible ? OnMeasure(widthConstraint, heightConstraint) : new SizeRequest(Size.Zero);
            var request = result.Request;
            var minimum = result.Minimum;
            if (WidthRequest >= 0)
                request.Width = WidthRequest;
            if (HeightRequest >= 0)
                request.Height = HeightRequest;
            // An explicit minimum is taken as is, while the library still caps the minimum at the
            // request. Example: MinimumWidthRequest 80 with WidthRequest 50 gives a minimum width
            // of 80 here and 50 in the library.
            minimum.Width = MinimumWidthRequest >= 0 ? MinimumWidthRequest : Math.Min(minimum.Width, request.Width);
            minimum.Height = MinimumHeightRequest >= 0 ? MinimumHeightRequest : Math.Min(minimum.Height, request.Height);
            request.Width += margin.HorizontalThickness;
            request.Height += margin.VerticalThickness;
            minimum.Width += margin.HorizontalThickness;
            minimum.Height += margin.VerticalThickness;
            return new SizeRequest(request, minimum);
        }

        public void Layout(Rectangle bounds)
        {
            var oldSize = Bounds.Size;
            Bounds = bounds;
            if (oldSize != bounds.Size)
                OnSizeAllocated(bounds.Width, bounds.Height);
        }

        /// <summary>Stand-in: completes at once after setting <see cref="Scale"/> (XF has this as an extension method).</summary>
        public Task<bool> ScaleTo(double scale, uint length = 250, Easing easing = null)
        {
            Scale = scale;
            return Task.FromResult(true);
        }

        protected virtual SizeRequest OnMeasure(double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);

        protected virtual void OnSizeAllocated(double width, double height)
        {
        }

        protected virtual void InvalidateMeasure() => MeasureInvalidated?.Invoke(this, EventArgs.Empty);

        static object CoerceIsEnabled(BindableObject bindable, object value)
        {
            var element = (VisualElement)bindable;
            element._isEnabledExplicit = (bool)value;
            return element.IsEnabledCore;
        }
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness));

        readonly ObservableCollection<IGestureRecognizer> _gestureRecognizers = new ObservableCollection<IGestureRecognizer>();

        public View()
        {
            _gestureRecognizers.CollectionChanged += (sender, e) =>
            {
                foreach (var item in (e.OldItems?.OfType<Element>()).EmptyIfNull())
                    RemoveLogicalChild(item);
                foreach (var item in (e.NewItems?.OfType<Element>()).EmptyIfNull())
                    AddLogicalChild(item);
            };
        }

        public IList<IGestureRecognizer> GestureRecognizers => _gestureRecognizers;

        public LayoutOptions HorizontalOptions
        {
            get => (LayoutOptions)GetValue(HorizontalOptionsProperty);
            set => SetValue(HorizontalOptionsProperty, value);
        }

        public LayoutOptions VerticalOptions
        {
            get => (LayoutOptions)GetValue(VerticalOptionsProperty);
            set => SetValue(VerticalOptionsProperty, value);
        }

        public Thickness Margin
        {
            get => (Thickness)GetValue(MarginProperty);
            set => SetValue(MarginProperty, value);
        }

        internal override IEnumerable<Element> LogicalChildrenInternal => base.LogicalChildrenInternal.Concat(_gestureRecognizers.OfType<Element>());
    }

    public sealed class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
    }

    public sealed class Style
    {
        public Style(Type targetType)
        {
            // The target type is only null-checked and then dropped, so ApplyTo sets the setters
            // on any element.
            if (targetType == null)
                throw new ArgumentNullException(nameof(targetType));
        }

        public IList<Setter> Setters { get; } = new List<Setter>();

        /// <summary>Applies the setters; values set in code are kept.</summary>
        internal void ApplyTo(BindableObject target)
        {
            foreach (var setter in Setters)
            {
                if (setter.Property != null)
                    target.SetValueCore(setter.Property, setter.Value, ValueSource.Style);
            }
        }
    }

    public class ResourceDictionary : IDictionary<string, object>
    {
        readonly Dictionary<string, object> _inner = new Dictionary<string, object>();

        public object this[string index]
        {
            get
            {
                if (_inner.TryGetValue(index, out var value))
                    return value;
                throw new KeyNotFoundException($"The resource '{index}' is not present in the dictionary.");
            }
            set => _inner[index] = value;
        }

        public ICollection<string> Keys => _inner.Keys;
        public ICollection<object> Values => _inner.Values;
        public int Count => _inner.Count;
        bool ICollection<KeyValuePair<string, object>>.IsReadOnly => false;

        public void Add(string key, object value) => _inner.Add(key, value);
        public bool ContainsKey(string key) => _inner.ContainsKey(key);
        public bool Remove(string key) => _inner.Remove(key);
        public bool TryGetValue(string key, out object value) => _inner.TryGetValue(key, out value);
        public void Clear() => _inner.Clear();
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _inner.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _inner.GetEnumerator();
        void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item) => _inner.Add(item.Key, item.Value);
        bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)_inner).Contains(item);
        void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) => ((ICollection<KeyValuePair<string, object>>)_inner).CopyTo(array, arrayIndex);
        bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)_inner).Remove(item);
    }

    public class Application : Element
    {
        static Application s_current;
        Page _mainPage;
        ResourceDictionary _resources;

        public Application()
        {
            Current = this;
            PlatformHooks.MainThreadContext = PlatformHooks.MainThreadContext ?? SynchronizationContext.Current;
        }

        public static Application Current
        {
            get => s_current;
            set => s_current = value;
        }

        public Page MainPage
        {
            get => _mainPage;
            set
            {
                // Null is accepted here and clears the page, where the library's setter throws
                // ArgumentNullException.
                if (_mainPage == value)
                    return;
                var old = _mainPage;
                if (old != null)
                {
                    // Disappearing and Appearing are raised from the setter in this stub. The
                    // library's setter raises neither; the platform does when the page is hidden
                    // or shown.
                    old.SendDisappearing();
                    OnChildRemoved(old);
                }
                _mainPage = value;
                if (value != null)
                {
                    OnChildAdded(value);
                    value.SendAppearing();
                }
                OnPropertyChanged();
            }
        }

        public ResourceDictionary Resources
        {
            get => _resources ?? (_resources = new ResourceDictionary());
            set
            {
                _resources = value;
                OnPropertyChanged();
            }
        }

        internal override IEnumerable<Element> LogicalChildrenInternal
        {
            get { return _mainPage == null ? Enumerable.Empty<Element>() : new Element[] { _mainPage }; }
        }
    }

    internal static class EnumerableExtensions
    {
        public static IEnumerable<T> EmptyIfNull<T>(this IEnumerable<T> source) => source ?? Enumerable.Empty<T>();
    }
}

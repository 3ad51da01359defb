// Stand-in for Xamarin.Forms 4.8 (not served by any registry here): only the members MivoTro uses.
// Layouts. There is no layout engine: LayoutChildren/OnMeasure run only when a host calls Measure/Layout.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Xamarin.Forms
{
    public abstract class Layout : View
    {
        /// <summary>
        /// Padding has no property-changed callback in this stub, so changing it does not re-lay
        /// out the children; in Xamarin.Forms, changing a layout's Padding updates the children's
        /// layout.
        /// </summary>
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Layout), default(Thickness));

        internal readonly ObservableCollection<Element> InternalChildren = new ObservableCollection<Element>();

        protected Layout()
        {
            InternalChildren.CollectionChanged += OnInternalChildrenChanged;
        }

        public Thickness Padding
        {
            get => (Thickness)GetValue(PaddingProperty);
            set => SetValue(PaddingProperty, value);
        }

        internal override IEnumerable<Element> LogicalChildrenInternal => base.LogicalChildrenInternal.Concat(InternalChildren);

        public void LowerChild(View view)
        {
            int index = InternalChildren.IndexOf(view);
            if (index > 0)
                InternalChildren.Move(index, 0);
        }

        protected abstract void LayoutChildren(double x, double y, double width, double height);

        protected virtual void InvalidateLayout() => InvalidateMeasure();

        protected virtual void OnChildMeasureInvalidated() => InvalidateMeasure();

        protected void UpdateChildrenLayout()
        {
            var padding = Padding;
            LayoutChildren(padding.Left, padding.Top, Math.Max(0, Width - padding.HorizontalThickness), Math.Max(0, Height - padding.VerticalThickness));
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            UpdateChildrenLayout();
        }

        void OnInternalChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Move)
                return;
            foreach (var child in (e.OldItems?.OfType<Element>()).EmptyIfNull())
            {
                if (child is VisualElement visual)
                    visual.MeasureInvalidated -= OnChildMeasureInvalidated;
                RemoveLogicalChild(child);
            }
            foreach (var child in (e.NewItems?.OfType<Element>()).EmptyIfNull())
            {
                AddLogicalChild(child);
                if (child is VisualElement visual)
                    visual.MeasureInvalidated += OnChildMeasureInvalidated;
            }
            if (e.NewItems != null || e.OldItems != null)
                InvalidateLayout();
        }

        void OnChildMeasureInvalidated(object sender, EventArgs e) => OnChildMeasureInvalidated();
    }

    /// <summary>Typed view of a layout's children (XF's ElementCollection&lt;T&gt;).</summary>
    internal class ElementCollection<T> : IList<T> where T : Element
    {
        readonly ObservableCollection<Element> _inner;

        public ElementCollection(ObservableCollection<Element> inner)
        {
            _inner = inner;
        }

        public T this[int index]
        {
            get => (T)_inner[index];
            set => _inner[index] = value;
        }

        public int Count => _inner.Count;
        public bool IsReadOnly => false;

        public void Add(T item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            if (!_inner.Contains(item))
                _inner.Add(item);
        }

        public void Clear()
        {
            foreach (var item in _inner.ToList())
                _inner.Remove(item);
        }

        public bool Contains(T item) => _inner.Contains(item);
        public void CopyTo(T[] array, int arrayIndex) => _inner.Cast<T>().ToList().CopyTo(array, arrayIndex);
        public IEnumerator<T> GetEnumerator() => _inner.Cast<T>().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public int IndexOf(T item) => _inner.IndexOf(item);
        public void Insert(int index, T item) => _inner.Insert(index, item);
        public bool Remove(T item) => _inner.Remove(item);
        public void RemoveAt(int index) => _inner.RemoveAt(index);
    }

    public abstract class Layout<T> : Layout where T : View
    {
        readonly ElementCollection<T> _children;

        protected Layout()
        {
            _children = CreateChildren();
        }

        public IList<T> Children => _children;

        internal virtual ElementCollection<T> CreateChildren() => new ElementCollection<T>(InternalChildren);

        /// <summary>
        /// This body is empty, and StackLayout, Grid and AbsoluteLayout inherit it without
        /// overriding, so none of them ever positions its children here. In Xamarin.Forms, each of
        /// those layouts arranges its children in its own LayoutChildren.
        /// </summary>
        protected override void LayoutChildren(double x, double y, double width, double height)
        {
        }
    }

    public class StackLayout : Layout<View>
    {
        /// <summary>
        /// Orientation and Spacing only store their values here and never invalidate the layout. In
        /// Xamarin.Forms, changing either one invalidates the StackLayout.
        /// </summary>
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(StackLayout), StackOrientation.Vertical);
        public static readonly BindableProperty SpacingProperty = BindableProperty.Create(nameof(Spacing), typeof(double), typeof(StackLayout), 6d);

        public StackOrientation Orientation
        {
            get => (StackOrientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        public double Spacing
        {
            get => (double)GetValue(SpacingProperty);
            set => SetValue(SpacingProperty, value);
        }
    }

    public interface IDefinition
    {
    }

    public sealed class RowDefinition : BindableObject, IDefinition
    {
        public static readonly BindableProperty HeightProperty = BindableProperty.Create(nameof(Height), typeof(GridLength), typeof(RowDefinition), GridLength.Star);

        public GridLength Height
        {
            get => (GridLength)GetValue(HeightProperty);
            set => SetValue(HeightProperty, value);
        }
    }

    public sealed class ColumnDefinition : BindableObject, IDefinition
    {
        public static readonly BindableProperty WidthProperty = BindableProperty.Create(nameof(Width), typeof(GridLength), typeof(ColumnDefinition), GridLength.Star);

        public GridLength Width
        {
            get => (GridLength)GetValue(WidthProperty);
            set => SetValue(WidthProperty, value);
        }
    }

    public class DefinitionCollection<T> : IList<T> where T : IDefinition
    {
        /// <summary>
        /// This is a plain list: adding, replacing or removing a definition, or changing its size,
        /// raises no event and leaves the Grid as it was. Xamarin.Forms' definition collection
        /// reports such changes so that the Grid invalidates its layout.
        /// </summary>
        readonly List<T> _internalList = new List<T>();

        internal DefinitionCollection()
        {
        }

        public T this[int index]
        {
            get => _internalList[index];
            set => _internalList[index] = value;
        }

        public int Count => _internalList.Count;
        public bool IsReadOnly => false;
        public void Add(T item) => _internalList.Add(item);
        public void Clear() => _internalList.Clear();
        public bool Contains(T item) => _internalList.Contains(item);
        public void CopyTo(T[] array, int arrayIndex) => _internalList.CopyTo(array, arrayIndex);
        public IEnumerator<T> GetEnumerator() => _internalList.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _internalList.GetEnumerator();
        public int IndexOf(T item) => _internalList.IndexOf(item);
        public void Insert(int index, T item) => _internalList.Insert(index, item);
        public bool Remove(T item) => _internalList.Remove(item);
        public void RemoveAt(int index) => _internalList.RemoveAt(index);
    }

    public sealed class RowDefinitionCollection : DefinitionCollection<RowDefinition>
    {
    }

    public sealed class ColumnDefinitionCollection : DefinitionCollection<ColumnDefinition>
    {
    }

    public class Grid : Layout<View>
    {
        public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0, validateValue: (b, v) => (int)v >= 0);
        public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1, validateValue: (b, v) => (int)v >= 1);
        public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0, validateValue: (b, v) => (int)v >= 0);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1, validateValue: (b, v) => (int)v >= 1);
        /// <summary>
        /// RowSpacing, ColumnSpacing and both definition properties have no property-changed
        /// callbacks here, so setting them does not invalidate the Grid, unlike in Xamarin.Forms.
        /// </summary>
        public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create(nameof(RowSpacing), typeof(double), typeof(Grid), 6d);
        public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create(nameof(ColumnSpacing), typeof(double), typeof(Grid), 6d);
        public static readonly BindableProperty ColumnDefinitionsProperty = BindableProperty.Create(nameof(ColumnDefinitions), typeof(ColumnDefinitionCollection), typeof(Grid), null,
            defaultValueCreator: b => new ColumnDefinitionCollection());
        public static readonly BindableProperty RowDefinitionsProperty = BindableProperty.Create(nameof(RowDefinitions), typeof(RowDefinitionCollection), typeof(Grid), null,
            defaultValueCreator: b => new RowDefinitionCollection());

        public interface IGridList<T> : IList<T> where T : View
        {
            void Add(View view, int left, int top);
            void Add(View view, int left, int right, int top, int bottom);
        }

        sealed class GridElementCollection : ElementCollection<View>, IGridList<View>
        {
            public GridElementCollection(ObservableCollection<Element> inner) : base(inner)
            {
            }

            public void Add(View view, int left, int top)
            {
                if (left < 0)
                    throw new ArgumentOutOfRangeException(nameof(left));
                if (top < 0)
                    throw new ArgumentOutOfRangeException(nameof(top));
                Add(view, left, left + 1, top, top + 1);
            }

            public void Add(View view, int left, int right, int top, int bottom)
            {
                if (left < 0)
                    throw new ArgumentOutOfRangeException(nameof(left));
                if (top < 0)
                    throw new ArgumentOutOfRangeException(nameof(top));
                if (left >= right)
                    throw new ArgumentOutOfRangeException(nameof(right));
                if (top >= bottom)
                    throw new ArgumentOutOfRangeException(nameof(bottom));
                if (view == null)
                    throw new ArgumentNullException(nameof(view));
                SetRow(view, top);
                SetRowSpan(view, bottom - top);
                SetColumn(view, left);
                SetColumnSpan(view, right - left);
                Add(view);
            }
        }

        public new IGridList<View> Children => (IGridList<View>)base.Children;

        public ColumnDefinitionCollection ColumnDefinitions
        {
            get => (ColumnDefinitionCollection)GetValue(ColumnDefinitionsProperty);
            set => SetValue(ColumnDefinitionsProperty, value);
        }

        public RowDefinitionCollection RowDefinitions
        {
            get => (RowDefinitionCollection)GetValue(RowDefinitionsProperty);
            set => SetValue(RowDefinitionsProperty, value);
        }

        public double ColumnSpacing
        {
            get => (double)GetValue(ColumnSpacingProperty);
            set => SetValue(ColumnSpacingProperty, value);
        }

        public double RowSpacing
        {
            get => (double)GetValue(RowSpacingProperty);
            set => SetValue(RowSpacingProperty, value);
        }

        public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);
        public static void SetColumnSpan(BindableObject bindable, int value) => bindable.SetValue(ColumnSpanProperty, value);
        public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);
        public static void SetRowSpan(BindableObject bindable, int value) => bindable.SetValue(RowSpanProperty, value);

        internal override ElementCollection<View> CreateChildren() => new GridElementCollection(InternalChildren);
    }

    public class AbsoluteLayout : Layout<View>
    {
        public static readonly BindableProperty LayoutFlagsProperty = BindableProperty.CreateAttached("LayoutFlags", typeof(AbsoluteLayoutFlags), typeof(AbsoluteLayout), AbsoluteLayoutFlags.None);
        public static readonly BindableProperty LayoutBoundsProperty = BindableProperty.CreateAttached("LayoutBounds", typeof(Rectangle), typeof(AbsoluteLayout), new Rectangle(0, 0, -1, -1));

        public interface IAbsoluteList<T> : IList<T> where T : View
        {
            void Add(View view, Rectangle bounds, AbsoluteLayoutFlags flags = AbsoluteLayoutFlags.None);
        }

        sealed class AbsoluteElementCollection : ElementCollection<View>, IAbsoluteList<View>
        {
            public AbsoluteElementCollection(ObservableCollection<Element> inner) : base(inner)
            {
            }

            public void Add(View view, Rectangle bounds, AbsoluteLayoutFlags flags = AbsoluteLayoutFlags.None)
            {
                SetLayoutBounds(view, bounds);
                SetLayoutFlags(view, flags);
                Add(view);
            }
        }

        public new IAbsoluteList<View> Children => (IAbsoluteList<View>)base.Children;

        public static void SetLayoutFlags(BindableObject bindable, AbsoluteLayoutFlags flags) => bindable.SetValue(LayoutFlagsProperty, flags);
        public static void SetLayoutBounds(BindableObject bindable, Rectangle bounds) => bindable.SetValue(LayoutBoundsProperty, bounds);

        internal override ElementCollection<View> CreateChildren() => new AbsoluteElementCollection(InternalChildren);
    }

    public class ScrollView : Layout
    {
        View _content;

        public View Content
        {
            get => _content;
            set
            {
                if (_content == value)
                    return;
                if (_content != null)
                    InternalChildren.Remove(_content);
                _content = value;
                if (value != null)
                    InternalChildren.Add(value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// This body is empty, so Content is never measured or positioned. Xamarin.Forms'
        /// ScrollView lays out its content in the scrollable area.
        /// </summary>
        protected override void LayoutChildren(double x, double y, double width, double height)
        {
        }
    }

    public class TemplatedView : Layout
    {
        /// <summary>
        /// This body is empty, so ContentView's content is never sized or placed. Xamarin.Forms'
        /// TemplatedView lays out each of its children to fill the area inside the padding.
        /// </summary>
        protected override void LayoutChildren(double x, double y, double width, double height)
        {
        }
    }

    public class ContentView : TemplatedView
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentView), null,
            propertyChanged: (b, o, n) =>
            {
                var self = (ContentView)b;
                if (o != null)
                    self.InternalChildren.Remove((View)o);
                if (n != null)
                    self.InternalChildren.Add((View)n);
            });

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }
    }
}

// Stand-in for Xamarin.Forms 4.8 (not served by any registry here): only the members MivoTro uses.
// Cells, templates and item views. Each item gets its cell/view at once (no virtualisation).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Xamarin.Forms
{
    public class ElementTemplate
    {
        readonly Func<object> _loadTemplate;

        internal ElementTemplate(Type type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));
            _loadTemplate = () => Activator.CreateInstance(type);
        }

        internal ElementTemplate(Func<object> loadTemplate)
        {
            _loadTemplate = loadTemplate ?? throw new ArgumentNullException(nameof(loadTemplate));
        }

        public object CreateContent()
        {
            if (_loadTemplate == null)
                throw new InvalidOperationException("LoadTemplate should not be null");
            return _loadTemplate();
        }
    }

    public class DataTemplate : ElementTemplate
    {
        public DataTemplate(Type type) : base(type)
        {
        }

        public DataTemplate(Func<object> loadTemplate) : base(loadTemplate)
        {
        }
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object group, object item)
        {
            Group = group;
            Item = item;
        }

        public object Group { get; private set; }
        public object Item { get; private set; }
    }

    public abstract class Cell : Element
    {
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(Cell), true);

        public bool IsEnabled
        {
            get => (bool)GetValue(IsEnabledProperty);
            set => SetValue(IsEnabledProperty, value);
        }

        public event EventHandler Tapped;

        protected internal virtual void OnTapped() => Tapped?.Invoke(this, EventArgs.Empty);
    }

    public class ViewCell : Cell
    {
        View _view;

        public View View
        {
            get => _view;
            set
            {
                if (_view == value)
                    return;
                var old = _view;
                _view = value;
                ReplaceLogicalChild(old, value);
                OnPropertyChanged();
            }
        }

        internal override IEnumerable<Element> LogicalChildrenInternal
        {
            get { return _view == null ? base.LogicalChildrenInternal : base.LogicalChildrenInternal.Concat(new Element[] { _view }); }
        }
    }

    public class TextCell : Cell
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TextCell), null);
        public static readonly BindableProperty DetailProperty = BindableProperty.Create(nameof(Detail), typeof(string), typeof(TextCell), null);

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string Detail
        {
            get => (string)GetValue(DetailProperty);
            set => SetValue(DetailProperty, value);
        }
    }

    /// <summary>Keeps the cells/views of an items view in step with its ItemsSource (and the groups in it).</summary>
    internal sealed class ItemsTracker
    {
        readonly Action _rebuild;
        readonly List<INotifyCollectionChanged> _sources = new List<INotifyCollectionChanged>();

        public ItemsTracker(Action rebuild)
        {
            _rebuild = rebuild;
        }

        public void Track(IEnumerable<object> sources)
        {
            foreach (var source in _sources)
                source.CollectionChanged -= OnCollectionChanged;
            _sources.Clear();
            _sources.AddRange(sources.OfType<INotifyCollectionChanged>());
            foreach (var source in _sources)
                source.CollectionChanged += OnCollectionChanged;
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => _rebuild();

        /// <summary>Takes the old visual made for <paramref name="item"/>, if any, so it can be reused.</summary>
        public static T Reuse<T>(Dictionary<object, Queue<T>> old, object item) where T : class
        {
            return item != null && old.TryGetValue(item, out var queue) && queue.Count > 0 ? queue.Dequeue() : null;
        }

        public static Dictionary<object, Queue<T>> Index<T>(IEnumerable<T> visuals) where T : BindableObject
        {
            var index = new Dictionary<object, Queue<T>>(ReferenceEqualityComparer.Instance);
            foreach (var visual in visuals.Where(v => v.BindingContext != null))
            {
                if (!index.TryGetValue(visual.BindingContext, out var queue))
                    index[visual.BindingContext] = queue = new Queue<T>();
                queue.Enqueue(visual);
            }
            return index;
        }
    }

    public abstract class ItemsView<TVisual> : View where TVisual : BindableObject
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView<TVisual>), null,
            propertyChanged: (b, o, n) => ((ItemsView<TVisual>)b).RebuildItems());
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsView<TVisual>), null,
            propertyChanged: (b, o, n) => ((ItemsView<TVisual>)b).RebuildItems(true));

        internal List<TVisual> Items = new List<TVisual>();
        internal readonly ItemsTracker Tracker;

        internal ItemsView()
        {
            Tracker = new ItemsTracker(() => RebuildItems());
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        /// <summary>Stand-in: one visual per item (for ListView with grouping: each group's header cell followed by its item cells).</summary>
        public IReadOnlyList<TVisual> TemplatedItems => Items;

        protected abstract TVisual CreateDefault(object item);

        internal abstract void RebuildItems(bool templateChanged = false);

        /// <summary>Creates (or reuses) the visual for one item: BindingContext = item, Parent = this view.</summary>
        internal TVisual CreateVisual(Dictionary<object, Queue<TVisual>> old, object item)
        {
            var visual = ItemsTracker.Reuse(old, item);
            if (visual != null)
                return visual;
            var content = ItemTemplate?.CreateContent();
            visual = content as TVisual ?? (content is View view && typeof(TVisual) == typeof(Cell) ? new ViewCell { View = view } as TVisual : null) ?? CreateDefault(item);
            visual.BindingContext = item;
            if (visual is Element element)
                element.Parent = this;
            return visual;
        }
    }

    public class ListView : ItemsView<Cell>
    {
        /// <summary>
        /// The value is only stored: the stub reads it nowhere, so BeginRefresh and SendRefreshing
        /// still refresh when it is false. In Xamarin.Forms, a false value turns off the
        /// pull-to-refresh gesture.
        /// </summary>
        public static readonly BindableProperty IsPullToRefreshEnabledProperty = BindableProperty.Create(nameof(IsPullToRefreshEnabled), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(ListView), false, BindingMode.TwoWay);
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(object), typeof(ListView), null,
            propertyChanged: (b, o, n) => ((ListView)b).ReplaceLogicalChild(o, n));
        public static readonly BindableProperty FooterProperty = BindableProperty.Create(nameof(Footer), typeof(object), typeof(ListView), null,
            propertyChanged: (b, o, n) => ((ListView)b).ReplaceLogicalChild(o, n));
        /// <summary>
        /// This property has no property-changed callback, so setting SelectedItem, whether
        /// directly or through NotifyRowTapped, raises no ItemSelected event. Xamarin.Forms'
        /// ListView raises ItemSelected when the selection changes.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ListView), null, BindingMode.OneWayToSource);
        public static readonly BindableProperty HasUnevenRowsProperty = BindableProperty.Create(nameof(HasUnevenRows), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty RowHeightProperty = BindableProperty.Create(nameof(RowHeight), typeof(int), typeof(ListView), -1);
        public static readonly BindableProperty GroupHeaderTemplateProperty = BindableProperty.Create(nameof(GroupHeaderTemplate), typeof(DataTemplate), typeof(ListView), null,
            propertyChanged: (b, o, n) => ((ListView)b).RebuildItems());
        public static readonly BindableProperty IsGroupingEnabledProperty = BindableProperty.Create(nameof(IsGroupingEnabled), typeof(bool), typeof(ListView), false,
            propertyChanged: (b, o, n) => ((ListView)b).RebuildItems());

        readonly HashSet<Cell> _headerCells = new HashSet<Cell>();
        readonly Dictionary<Cell, object> _groupOfCell = new Dictionary<Cell, object>();
        BindingBase _groupDisplayBinding;

        public object Header
        {
            get => GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public object Footer
        {
            get => GetValue(FooterProperty);
            set => SetValue(FooterProperty, value);
        }

        public DataTemplate GroupHeaderTemplate
        {
            get => (DataTemplate)GetValue(GroupHeaderTemplateProperty);
            set => SetValue(GroupHeaderTemplateProperty, value);
        }

        public BindingBase GroupDisplayBinding
        {
            get => _groupDisplayBinding;
            set
            {
                _groupDisplayBinding = value;
                OnPropertyChanged();
                RebuildItems();
            }
        }

        /// <summary>
        /// Here this is a plain auto-property: setting it raises no PropertyChanged and changes no
        /// cell. Xamarin.Forms' ListView raises PropertyChanged for it.
        /// </summary>
        public BindingBase GroupShortNameBinding { get; set; }

        public bool IsGroupingEnabled
        {
            get => (bool)GetValue(IsGroupingEnabledProperty);
            set => SetValue(IsGroupingEnabledProperty, value);
        }

        public bool HasUnevenRows
        {
            get => (bool)GetValue(HasUnevenRowsProperty);
            set => SetValue(HasUnevenRowsProperty, value);
        }

        public int RowHeight
        {
            get => (int)GetValue(RowHeightProperty);
            set => SetValue(RowHeightProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public bool IsPullToRefreshEnabled
        {
            get => (bool)GetValue(IsPullToRefreshEnabledProperty);
            set => SetValue(IsPullToRefreshEnabledProperty, value);
        }

        public bool IsRefreshing
        {
            get => (bool)GetValue(IsRefreshingProperty);
            set => SetValue(IsRefreshingProperty, value);
        }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        public event EventHandler Refreshing;

        internal override IEnumerable<Element> LogicalChildrenInternal
        {
            get { return base.LogicalChildrenInternal.Concat(new[] { Header, Footer }.OfType<Element>()); }
        }

        /// <summary>Stand-in: true for the group header cells in <see cref="ItemsView{TVisual}.TemplatedItems"/>.</summary>
        public bool IsGroupHeader(Cell cell) => _headerCells.Contains(cell);

        public void BeginRefresh()
        {
            SetValueCore(IsRefreshingProperty, true, ValueSource.Internal);
            Refreshing?.Invoke(this, EventArgs.Empty);
        }

        public void EndRefresh() => SetValueCore(IsRefreshingProperty, false, ValueSource.Internal);

        /// <summary>Stand-in for the user's pull-to-refresh gesture (XF: IListViewController.SendRefreshing).</summary>
        public void SendRefreshing() => BeginRefresh();

        /// <summary>Stand-in for a user tap on the row of <paramref name="item"/>: sets SelectedItem, calls the cell's OnTapped, raises ItemTapped.</summary>
        public void NotifyRowTapped(object item)
        {
            var cell = Items.FirstOrDefault(c => !_headerCells.Contains(c) && Equals(c.BindingContext, item));
            SetValueCore(SelectedItemProperty, item, ValueSource.Internal);
            cell?.OnTapped();
            object group = cell != null && _groupOfCell.TryGetValue(cell, out var g) ? g : null;
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(group, item));
        }

        protected override Cell CreateDefault(object item) => new TextCell { Text = item?.ToString() };

        internal override void RebuildItems(bool templateChanged = false)
        {
            var oldItems = Items;
            var old = templateChanged ? new Dictionary<object, Queue<Cell>>() : ItemsTracker.Index(oldItems.Where(c => !_headerCells.Contains(c)));
            var items = new List<Cell>();
            var groups = new List<object>();
            _headerCells.Clear();
            _groupOfCell.Clear();
            foreach (var entry in (ItemsSource?.Cast<object>()).EmptyIfNull().ToList())
            {
                if (!IsGroupingEnabled)
                {
                    items.Add(CreateVisual(old, entry));
                    continue;
                }
                groups.Add(entry);
                var header = CreateGroupHeader(entry);
                _headerCells.Add(header);
                items.Add(header);
                foreach (var item in ((entry as IEnumerable)?.Cast<object>()).EmptyIfNull().ToList())
                {
                    var cell = CreateVisual(old, item);
                    _groupOfCell[cell] = entry;
                    items.Add(cell);
                }
            }
            Items = items;
            Tracker.Track(new object[] { ItemsSource }.Concat(groups));
            foreach (var cell in oldItems.Except(items))
                cell.Parent = null;
            OnPropertyChanged(nameof(TemplatedItems));
        }

        Cell CreateGroupHeader(object group)
        {
            var cell = GroupHeaderTemplate?.CreateContent() as Cell;
            if (cell == null)
            {
                var textCell = new TextCell();
                if (GroupDisplayBinding != null)
                    textCell.SetBinding(TextCell.TextProperty, GroupDisplayBinding);
                else
                    textCell.Text = group?.ToString();
                cell = textCell;
            }
            cell.BindingContext = group;
            cell.Parent = this;
            return cell;
        }
    }

    public abstract class ItemsView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView), null,
            propertyChanged: (b, o, n) => ((ItemsView)b).RebuildItems(false));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsView), null,
            propertyChanged: (b, o, n) => ((ItemsView)b).RebuildItems(true));

        List<View> _itemViews = new List<View>();
        readonly ItemsTracker _tracker;

        protected ItemsView()
        {
            _tracker = new ItemsTracker(() => RebuildItems(false));
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        /// <summary>Stand-in: one view per item of ItemsSource, made from ItemTemplate (BindingContext = the item).</summary>
        public IReadOnlyList<View> ItemViews => _itemViews;

        void RebuildItems(bool templateChanged)
        {
            var oldViews = _itemViews;
            var old = templateChanged ? new Dictionary<object, Queue<View>>() : ItemsTracker.Index(oldViews);
            var views = new List<View>();
            foreach (var item in (ItemsSource?.Cast<object>()).EmptyIfNull().ToList())
            {
                var view = ItemsTracker.Reuse(old, item);
                if (view == null)
                {
                    var content = ItemTemplate?.CreateContent();
                    view = content as View ?? (content as ViewCell)?.View ?? new Label { Text = item?.ToString() };
                    view.BindingContext = item;
                    view.Parent = this;
                }
                views.Add(view);
            }
            _itemViews = views;
            _tracker.Track(new object[] { ItemsSource });
            foreach (var view in oldViews.Except(views))
                view.Parent = null;
            OnPropertyChanged(nameof(ItemViews));
        }
    }

    public class CarouselView : ItemsView
    {
        /// <summary>
        /// Position has no property-changed callback here, so setting it changes no other state and
        /// is not limited to the number of items. Xamarin.Forms' CarouselView also updates
        /// CurrentItem and raises PositionChanged when Position changes.
        /// </summary>
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselView), 0, BindingMode.TwoWay);

        public int Position
        {
            get => (int)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }
    }
}

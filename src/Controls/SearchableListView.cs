/*
 * Builds a composite Xamarin.Forms control that stacks a search area above a ListView. The search
 * area holds a SearchBar followed by any extra views. Bindable properties on this control are
 * bound into the inner SearchBar and ListView, so pages bind to the control rather than to its
 * children. Pressing the search button or clearing the search text raises SearchRequested. List
 * taps raise ItemTapped and pull-to-refresh raises ListRefreshing, each through its own WeakEvent
 * source. Assigning ListingSource sends the collection either down a grouping path or straight
 * into ItemsSource.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Collections.Generic;

using Autofac;
using Xamarin.Forms;

using MivoTro.Core;
using MivoTro.Utility;

namespace MivoTro.Controls
{
    public class SearchableListView : StackLayout
    {
        /// <summary>
        /// Handlers for the three public events are kept in these sources through custom add/remove
        /// accessors instead of compiler-generated delegate fields; the On... methods raise them.
        /// </summary>
        WeakEvent<ItemTappedEventArgs>.Source _itemTappedEvent = new WeakEvent<ItemTappedEventArgs>.Source();
        WeakEvent<EventArgs>.Source _searchRequestedEvent = new WeakEvent<EventArgs>.Source();
        WeakEvent<EventArgs>.Source _listRefreshingEvent = new WeakEvent<EventArgs>.Source();

        StackLayout uxSearchLayout;
        SearchBar uxSearchBar;
        ListView uxListView;
        /// <summary>
        /// Extra views shown after the search bar inside uxSearchLayout; the constructor starts it
        /// as an empty ObservableCollection.
        /// </summary>
        ICollection<View> _searchViews;

        /// <summary>
        /// The constructor binds the inner SearchBar's Text to this property, so the search text is
        /// read and set here rather than on the bar.
        /// </summary>
        public static readonly BindableProperty SearchTextProperty =
            BindableProperty.Create<SearchableListView, string>(x => x.SearchText, defaultValue: string.Empty);

        /// <summary>
        /// Both refresh properties are bound onto the inner ListView in the constructor; only the
        /// pull-to-refresh one is declared TwoWay by default.
        /// </summary>
        public static readonly BindableProperty IsListRefreshingProperty = BindableProperty.Create<SearchableListView, bool>(x => x.IsListRefreshing, false);
        public static readonly BindableProperty IsListPullToRefreshEnabledProperty = BindableProperty.Create<SearchableListView, bool>(x => x.IsListPullToRefreshEnabled, false, BindingMode.TwoWay);

        /// <summary>
        /// Every change, including to null, goes through the propertyChanged callback below and on
        /// to the ListView.
        /// </summary>
        public static readonly BindableProperty ListingSourceProperty =
            BindableProperty.Create(
                "ListingSource",
                typeof(IEnumerable),
                typeof(SearchableListView),
                null,
                BindingMode.TwoWay,
                propertyChanged: ListingSourcePropertyBindingPropertyChanged);

        /// <summary>
        /// BindableProperty requires a static callback, so this casts the owner back and hands on
        /// only the new value, ignoring the old one.
        /// </summary>
        static void ListingSourcePropertyBindingPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (SearchableListView)bindable;
            control.BindingListingSourcePropertyUpdateToUi((IEnumerable)newValue);
        }

        #region Exposed Properties

        public string SearchText
        {
            get { return (string)GetValue(SearchTextProperty); }
            set { SetValue(SearchTextProperty, value); }
        }

        /// <summary>
        /// Unlike SearchText, this and the similar pass-through properties below are plain CLR
        /// properties that read or write the inner views directly, so they cannot be binding
        /// targets.
        /// </summary>
        public string SearchPlaceholder
        {
            get
            {
                return uxSearchBar.Placeholder;
            }
            set
            {
                uxSearchBar.Placeholder = value;
            }
        }

        public IEnumerable ListingSource
        {
            get { return (IEnumerable)GetValue(ListingSourceProperty); }
            set { SetValue(ListingSourceProperty, value); }
        }

        public DataTemplate ListingTemplate
        {
            get
            {
                return UxListView.ItemTemplate;
            }
            set
            {
                UxListView.ItemTemplate = value;
            }
        }

        public bool ListHasUnevenRows
        {
            get
            {
                return UxListView.HasUnevenRows;
            }
            set
            {
                UxListView.HasUnevenRows = value;
            }
        }

        public int ListRowHeight
        {
            get
            {
                return UxListView.RowHeight;
            }
            set
            {
                UxListView.RowHeight = value;
            }
        }

        public bool IsListPullToRefreshEnabled
        {
            get { return (bool)GetValue(IsListPullToRefreshEnabledProperty); }
            set { SetValue(IsListPullToRefreshEnabledProperty, value); }
        }

        public bool IsListRefreshing
        {
            get { return (bool)GetValue(IsListRefreshingProperty); }
            set { SetValue(IsListRefreshingProperty, value); }
        }

        /// <summary>
        /// Read in UxListView_ItemTapped; when false, which is the default, each tap clears the
        /// ListView's selection before ItemTapped is raised.
        /// </summary>
        public bool IsItemSelectable
        {
            get;
            set;
        }

        public bool IsSearchBarVisible
        {
            get
            {
                return uxSearchBar.IsVisible;
            }
            set
            {
                uxSearchBar.IsVisible = value;
            }
        }

        public ICollection<View> SearchViews
        {
            get
            {
                return _searchViews;
            }
            set
            {
                // Assigning the same instance again does nothing, so its views are not added
                // twice.
                if (_searchViews != value)
                {
                    var collection = _searchViews as INotifyCollectionChanged;

                    if (collection != null)
                    {
                        collection.CollectionChanged -= SearchViews_CollectionChanged;
                        // Clearing and re-adding the search bar leaves only the bar in the layout
                        // before the new collection's views are appended.
                        uxSearchLayout.Children.Clear();
                        uxSearchLayout.Children.Add(uxSearchBar);
                    }

                    _searchViews = value;

                    collection = _searchViews as INotifyCollectionChanged;

                    if (collection != null)
                    {
                        collection.CollectionChanged += SearchViews_CollectionChanged;
                    }

                    // Existing items are appended once here; later additions and removals arrive
                    // through SearchViews_CollectionChanged.
                    foreach (var newItem in _searchViews)
                    {
                        uxSearchLayout.Children.Add(newItem);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Handlers go into _itemTappedEvent; the two events below follow the same pattern with
        /// their own sources.
        /// </summary>
        public event EventHandler<ItemTappedEventArgs> ItemTapped
        {
            add
            {
                _itemTappedEvent.Add(value);
            }
            remove
            {
                _itemTappedEvent.Remove(value);
            }
        }

        public event EventHandler<EventArgs> SearchRequested
        {
            add
            {
                _searchRequestedEvent.Add(value);
            }
            remove
            {
                _searchRequestedEvent.Remove(value);
            }
        }

        public event EventHandler<EventArgs> ListRefreshing
        {
            add
            {
                _listRefreshingEvent.Add(value);
            }
            remove
            {
                _listRefreshingEvent.Remove(value);
            }
        }

        /// <summary>
        /// Returns an empty string and ignores writes while uxSearchBar is null; equal values are
        /// skipped so the AutomationId is not reassigned.
        /// </summary>
        public string SearchBarAutomationId
        {
            get
            {
                if (uxSearchBar != null)
                {
                    return uxSearchBar.AutomationId;
                }

                return string.Empty;
            }
            set
            {
                if (uxSearchBar == null)
                {
                    return;
                }

                if (uxSearchBar.AutomationId == value)
                {
                    return;
                }

                uxSearchBar.AutomationId = value;
            }
        }

        public string ListViewAutomationId
        {
            get
            {
                if (UxListView != null)
                {
                    return UxListView.AutomationId;
                }

                return string.Empty;
            }
            set
            {
                if (UxListView == null)
                {
                    return;
                }

                if (UxListView.AutomationId == value)
                {
                    return;
                }

                UxListView.AutomationId = value;
            }
        }

        /// <summary>
        /// Setting this only replaces the field; the bindings and event handlers are attached in
        /// the constructor to whatever instance is held at that time.
        /// </summary>
        public ListView UxListView
        {
            get
            {
                return uxListView;
            }
            set
            {
                uxListView = value;
            }
        }

        public SearchableListView()
        {
            // The search bar is the first child of uxSearchLayout and SearchViews appends after
            // it; this layout is added before the list, so it sits on top.
            Children.Add(uxSearchLayout = new StackLayout
                {
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children = { 
                        (uxSearchBar = new SearchBar
                        { 
                            Style = UxSearchBarStyle(),
                            BackgroundColor = Color.White,
                        }),
                    },
                }
            );

            Children.Add(UxListView = new ListView { BackgroundColor = Color.White, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand });

            // Using this control as the binding source ties the bar's Text to SearchText
            // regardless of the BindingContext.
            uxSearchBar.SetBinding(SearchBar.TextProperty, new Binding("SearchText", source: this));

            uxSearchBar.SearchButtonPressed += UxSearchBar_SearchButtonPressed;
            // TextChanged is used only to detect clearing; see UxSearchBar_TextChanged.
            uxSearchBar.TextChanged += UxSearchBar_TextChanged;

            // ListView bindings
            UxListView.SetBinding(
                ListView.IsPullToRefreshEnabledProperty,
                new Binding("IsListPullToRefreshEnabled", source: this)); 

            UxListView.SetBinding(
                ListView.IsRefreshingProperty,
                new Binding("IsListRefreshing", source: this)); 

            UxListView.ItemTapped += UxListView_ItemTapped;
            UxListView.Refreshing += UxListView_Refreshing;

            // Assigned only after uxSearchLayout exists, because the setter adds views to it and
            // subscribes to collection changes.
            SearchViews = new ObservableCollection<View>();

            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;

            BackgroundColor = Color.Transparent;
            Padding = 0;
        }

        /// <summary>
        /// These call the ListView's BeginRefresh/EndRefresh directly, as an alternative to setting
        /// IsListRefreshing.
        /// </summary>
        public void ListBeginRefresh()
        {
            UxListView.BeginRefresh();
        }

        public void ListEndRefresh()
        {
            UxListView.EndRefresh();
        }

        protected virtual void OnListItemTapped(ItemTappedEventArgs e)
        {
            _itemTappedEvent.RaiseEvent(this, e);
        }

        protected virtual void OnListRefreshing()
        {
            _listRefreshingEvent.RaiseEvent(this, EventArgs.Empty);
        }

        protected virtual void OnSearchRequested()
        {
            _searchRequestedEvent.RaiseEvent(this, EventArgs.Empty);
        }

        void UxSearchBar_SearchButtonPressed(object sender, EventArgs e)
        {
            OnSearchRequested();
        }

        /// <summary>
        /// Only a null or empty text raises SearchRequested, such as when the bar is cleared;
        /// typing "ab" raises nothing until the search button is pressed.
        /// </summary>
        void UxSearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(uxSearchBar.Text))
            {
                OnSearchRequested();
            }
        }

        /// <summary>
        /// Builds the bar's style in code so the search bar fills the width of the search layout.
        /// </summary>
        private Style UxSearchBarStyle()
        {
            var result = new Style(typeof(SearchBar));

            result.Setters.Add(
                new Setter
                {
                    Property = View.HorizontalOptionsProperty,
                    Value = LayoutOptions.FillAndExpand
                });

            return result;
        }

        /// <summary>
        /// Removals are applied before additions, so a Replace event with one old and one new item
        /// swaps the view. New items are always appended at the end of the layout, whatever their
        /// index in the collection, and an event with neither list set changes nothing here.
        /// </summary>
        private void SearchViews_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (View oldItem in e.OldItems)
                {
                    uxSearchLayout.Children.Remove(oldItem);
                }
            }

            if (e.NewItems != null)
            {
                foreach (View newItem in e.NewItems)
                {
                    uxSearchLayout.Children.Add(newItem);
                }
            }
        }

        /// <summary>
        /// Selection is cleared before handlers run, so with IsItemSelectable false they see
        /// SelectedItem as null; the tapped item is still available in e.Item.
        /// </summary>
        void UxListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (!IsItemSelectable)
            {
                UxListView.SelectedItem = null;
            }

            OnListItemTapped(e);
        }
            
        void UxListView_Refreshing(object sender, EventArgs e)
        {
            OnListRefreshing();
        }

        /// <summary>
        /// A source implementing IListViewItemGroupingSource goes to SetItemGroupingSource with
        /// false as the second argument. Anything else, null included, becomes ItemsSource directly
        /// and grouping is switched off.
        /// </summary>
        private void BindingListingSourcePropertyUpdateToUi(IEnumerable value)
        {
            var groupingSource = value as IListViewItemGroupingSource;

            if (groupingSource != null)
            {
                UxListView.SetItemGroupingSource(groupingSource, false);
            }
            else
            {
                UxListView.ItemsSource = value;
                UxListView.IsGroupingEnabled = false;
            }
        }
    }
}

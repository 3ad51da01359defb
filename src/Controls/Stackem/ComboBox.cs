/*
 * Shows a tappable row with a value label, a sub-value label, a forward icon and a gray underline.
 * Tapping it pushes a chooser page holding either a shared searchable list or a new custom view.
 * Tapping an item there stores it as SelectedItem, re-raises ItemTapped from this control and pops
 * the chooser. The list's refresh state and source are bound to IsComboListRefreshing and
 * ListingSource, and its refresh request comes back out as RefreshingEvent. The label texts come
 * from DisplayValueName, DisplaySubValueName and PlaceHolderText, not from the selected item.
 */
using System;
using MivoTro.ExtensionMethods;
using MivoTro.Utility;
using Xamarin.Forms;

namespace MivoTro.Controls.Stackem
{
    public class ComboBox : StackLayout, IComboBoxListView, IItemCreator
    {
        #region Private Members

        /// <summary>
        /// The one list view that every chooser page reuses when no CustomItemListViewType is set.
        /// It is created and bound in the constructor, so it keeps its source and refresh state
        /// between openings.
        /// </summary>
        private SearchableListView uxSearchableListView;
        /// <summary>
        /// Handlers of the public events live in these WeakEvent sources rather than plain delegate
        /// fields. The nested chooser page raises the created event through this field directly.
        /// </summary>
        private WeakEvent<EventArgs>.Source _itemCreatedEvent = new WeakEvent<EventArgs>.Source();
        private WeakEvent<ItemTappedEventArgs>.Source _itemTappedEvent = new WeakEvent<ItemTappedEventArgs>.Source();
        private WeakEvent<EventArgs>.Source _refreshingEvent = new WeakEvent<EventArgs>.Source();

        private TapGestureRecognizer tapGestureRecognizer;
        private Label uxValue;
        private Label uxSubValue;
        private Image uxActionIcon;

        private string _placeHolderText = string.Empty;

        /// <summary>
        /// Walks ListingSource and writes newValue back to SelectedItem only when it is the same
        /// object reference as an entry, because == on object compares references. A null source, a
        /// value not in the source, or an equal but distinct copy leaves the loop with no action.
        /// </summary>
        private static void SelectedItemPropertyBindingPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var combox = (ComboBox)bindable;

            var listSource = combox.ListingSource;

            if(listSource != null)
            {
                foreach(var val in listSource)
                {
                    if (val == newValue)
                    {
                        combox.SelectedItem = newValue;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Puts the new string straight into the value label, falling back to PlaceHolderText when
        /// it is null or empty. For example, "Red" shows "Red", and "" shows the current
        /// placeholder.
        /// </summary>
        private static void DisplayValueNamePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var comboBox = (ComboBox)bindable;

            if(string.IsNullOrEmpty((string)newValue))
            {
                comboBox.uxValue.Text = comboBox.PlaceHolderText;
                return;
            }
            
            comboBox.uxValue.Text = (string)newValue;
        }

        /// <summary>
        /// Copies the string as is, so null gives an empty sub-value label with no placeholder
        /// fallback.
        /// </summary>
        private static void DisplaySubValueNamePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var comboBox = (ComboBox)bindable;

            comboBox.uxSubValue.Text = (string)newValue;
        }
        #endregion // Private Members

        #region Public Members
        /// <summary>
        /// The binding is two-way so a bound source receives selections. The CLR setter is private,
        /// so outside code changes the value only through a binding.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create<ComboBox, object>(p => p.SelectedItem, null, BindingMode.TwoWay, null, SelectedItemPropertyBindingPropertyChanged);


        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            private set { SetValue(SelectedItemProperty, value); }
        }

        public static readonly BindableProperty DisplayValueNameProperty = BindableProperty.Create<ComboBox, string>(p => p.DisplayValueName, null, BindingMode.TwoWay, null, DisplayValueNamePropertyChanged);

        public string DisplayValueName
        {
            get
            {
                return (string)GetValue(DisplayValueNameProperty);
            }
            set
            {
                SetValue(DisplayValueNameProperty, value);
            }
        }

        public static readonly BindableProperty DisplaySubValueNameProperty = BindableProperty.Create<ComboBox, string>(p => p.DisplaySubValueName, string.Empty, BindingMode.TwoWay, null, DisplaySubValueNamePropertyChanged);

        public string DisplaySubValueName
        {
            get
            {
                return (string)GetValue(DisplaySubValueNameProperty);
            }
            set
            {
                SetValue(DisplaySubValueNameProperty, value);
            }
        }

        /// <summary>
        /// Two-way because the constructor binds the list view's refresh flag to this property, so
        /// changes flow both between the list and whoever binds here.
        /// </summary>
        public static readonly BindableProperty IsComboListRefreshingProperty = BindableProperty.Create<ComboBox, bool>(p => p.IsComboListRefreshing, false, BindingMode.TwoWay);

        /// <summary>
        /// The constructor binds the list view's source to this property, so a new collection set
        /// here reaches the chooser list with no extra code.
        /// </summary>
        public static readonly BindableProperty ListingSourceProperty = BindableProperty.Create<ComboBox, System.Collections.IEnumerable>(p => p.ListingSource, null, BindingMode.OneWay);

        public System.Collections.IEnumerable ListingSource
        {
            get
            {
                return (System.Collections.IEnumerable)GetValue(ListingSourceProperty);
            }
            set
            {
                SetValue(ListingSourceProperty, value);
            }
        }

        /// <summary>
        /// Passes through to the shared list view and does not affect a custom view created from
        /// CustomItemListViewType.
        /// </summary>
        public DataTemplate ListingTemplate
        {
            get
            {
                return uxSearchableListView.ListingTemplate;
            }
            set
            {

                uxSearchableListView.ListingTemplate = value;
            }
        }

        public bool IsListPullToRefreshEnabled
        {
            get
            {
                return uxSearchableListView.IsListPullToRefreshEnabled;
            }
            set
            {
                uxSearchableListView.IsListPullToRefreshEnabled = value;
            }
        }

        public bool IsComboListRefreshing
        {
            get
            {
                return (bool)GetValue(IsComboListRefreshingProperty);
            }
            set
            {
                SetValue(IsComboListRefreshingProperty, value);
            }
        }

        /// <summary>
        /// Must name a View subclass with a public parameterless constructor. A new instance is
        /// created on every opening and replaces the shared list.
        /// </summary>
        public Type CustomItemListViewType { get; set; }

        public Type AddNewItemPageType { get; set; }

        public bool IsAllowCreateItem { get; set; }

        /// <summary>
        /// Copied to the shared list each time the chooser opens, because at construction time it
        /// is still false.
        /// </summary>
        public bool IsSearchBarVisible { get; set; }

        public event EventHandler<EventArgs> ItemCreated
        {
            add { _itemCreatedEvent.Add(value); }
            remove { _itemCreatedEvent.Remove(value); }
        }

        public new event EventHandler<ItemTappedEventArgs> ItemTapped
        {
            add { _itemTappedEvent.Add(value); }
            remove { _itemTappedEvent.Remove(value); }
        }

        public event EventHandler<EventArgs> RefreshingEvent
        {
            add { _refreshingEvent.Add(value); }
            remove { _refreshingEvent.Remove(value); }
        }
        #endregion

        /// <summary>
        /// A different value overwrites the value label and clears the sub-value label, even if an
        /// item is currently shown. Assigning the same text does nothing.
        /// </summary>
        public string PlaceHolderText
        {
            get
            {
                return _placeHolderText;
            }
            set
            {
                if(_placeHolderText != value)
                {
                    _placeHolderText = value;
                    uxValue.Text = value;
                    uxSubValue.Text = string.Empty;
                }
            }
        }

        /// <summary>
        /// Forwards to the value label's AutomationId. The null checks make it read as empty and
        /// ignore writes if the label does not exist.
        /// </summary>
        public string ValueAutomationId
        {
            get
            {
                return uxValue == null ? string.Empty : uxValue.AutomationId;
            }
            set
            {
                if (uxValue == null)
                    return;
                if (uxValue.AutomationId == value)
                    return;
                uxValue.AutomationId = value;
            }
        }

        public string SelectorTitle { get; set; }

        /// <summary>
        /// The list is given IsSearchBarVisible here while that property still holds its default
        /// false, so ActivateComboBox copies it again later.
        /// </summary>
        public ComboBox()
        {
            uxSearchableListView = new SearchableListView
            {
                ListHasUnevenRows = true,
                IsSearchBarVisible = IsSearchBarVisible,
                IsListPullToRefreshEnabled = true
            };

            // Uses this control as the binding source, so no BindingContext is needed, and the
            // refresh flags of the list and this control stay in step in both directions.
            uxSearchableListView.SetBinding(SearchableListView.IsListRefreshingProperty, new Binding(nameof(IsComboListRefreshing), BindingMode.TwoWay, source: this)); ;
            uxSearchableListView.SetBinding(SearchableListView.ListingSourceProperty, new Binding(nameof(ListingSource), BindingMode.OneWay, source: this));

            uxSearchableListView.ListRefreshing += UxSearchableListView_ListRefreshing;

            uxSearchableListView.ItemTapped += ComboBoxStackem_ItemTapped;

            uxValue = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Controls.ApolloStyle.ApolloColors.PrimaryBrightGreen,
                FontSize = Controls.ApolloStyle.ApolloFontSizes.Normal,
                Text = _placeHolderText
            };

            uxSubValue = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Controls.ApolloStyle.ApolloColors.PrimaryBrightGreen,
                FontSize = Controls.ApolloStyle.ApolloFontSizes.Normal
            };

            uxActionIcon = new Image
            {
                HorizontalOptions = LayoutOptions.End,
                HeightRequest = Controls.ApolloStyle.ApolloImageSizes.StandardIcon,
                WidthRequest = Controls.ApolloStyle.ApolloImageSizes.StandardIcon,
                Source = Controls.ApolloStyle.ApolloImages.IconActionNext,
                VerticalOptions = LayoutOptions.Center
            };

            Children.Add(new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    uxValue,
                    uxSubValue,
                    uxActionIcon
                }
            });

            // The underline is a gray BoxView one unit high that fills the row's width.
            Children.Add(new BoxView { HeightRequest = 1, BackgroundColor = Color.Gray, HorizontalOptions = LayoutOptions.FillAndExpand });

            // The recognizer sits on this whole layout, so a tap anywhere on the row or the
            // underline opens the chooser.
            tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += ValueTapGestureRecognizer_Tapped;
            GestureRecognizers.Add(tapGestureRecognizer);
        }

        private void UxSearchableListView_ListRefreshing(object sender, EventArgs e)
        {
            _refreshingEvent.RaiseEvent(this, EventArgs.Empty);
        }

        private void ValueTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            ActivateComboBox();
        }

        /// <summary>
        /// The method is async void because it is called from a tap handler. PushAsync needs this
        /// control to sit inside a navigation stack. A CustomItemListViewType that is not a View
        /// fails the cast here.
        /// </summary>
        private async void ActivateComboBox()
        {
            ItemChooserPage itemChooserPage;
            uxSearchableListView.IsSearchBarVisible = IsSearchBarVisible;

            if (CustomItemListViewType != null)
            {
                var customListView = (View)Activator.CreateInstance(CustomItemListViewType);

                itemChooserPage = ItemChooserPageConstructor(customListView);
            }
            else
            {
                itemChooserPage = ItemChooserPageConstructor(uxSearchableListView);
            }

            await Navigation.PushAsync(itemChooserPage);
        }

        /// <summary>
        /// Titles the page with SelectorTitle. It hooks the content's ItemTapped or ItemCreated
        /// only when the content implements IComboBoxListView or IItemCreator; other content can be
        /// shown but cannot report a selection back.
        /// </summary>
        private ItemChooserPage ItemChooserPageConstructor(View contentView)
        {
            var itemChooserPage = new ItemChooserPage(this)
            {
                Title = SelectorTitle,
                Content = contentView
            };

            var id = (contentView as IComboBoxListView);
            if (id != null)
            {
                id.ItemTapped += ComboBoxStackem_ItemTapped;
            }

            var ic = (contentView as IItemCreator);
            if (ic != null)
            {
                ic.ItemCreated += ComboBoxStackem_ItemCreated;
            }

            return itemChooserPage;
        }

        /// <summary>
        /// SelectedItem is stored first, so ItemTapped handlers already see the new selection. Only
        /// then is the top page popped, which assumes the chooser is still on top.
        /// </summary>
        private async void ComboBoxStackem_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            SelectedItem = e.Item;

            // raise the ItemTapped event of the ComboBox
            _itemTappedEvent.RaiseEvent(this, e);

            // pop the page off the navigation stack
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Re-raises the content's creation event with this control as the sender, keeping the
        /// original args.
        /// </summary>
        private void ComboBoxStackem_ItemCreated(object sender, EventArgs e)
        {
            _itemCreatedEvent.RaiseEvent(this, e);
        }

        private string GetItemDisplayText(object item)
        {
            if (item == null)
                return PlaceHolderText;

            if (!string.IsNullOrEmpty(DisplayValueName))
            {
                return item.GetPropertyValue(DisplayValueName)?.ToString();
            }

            return item.ToString();
        }

        private string GetItemDescriptionDisplayText(object item)
        {
            if (item == null)
                return string.Empty;

            if (!string.IsNullOrEmpty(DisplaySubValueName))
            {
                return item.GetPropertyValue(DisplaySubValueName)?.ToString();
            }

            return item.ToString();
        }

        /// <summary>
        /// The page pushed by ActivateComboBox. It holds a back-reference so its "+" toolbar item
        /// can raise the owner's ItemCreated.
        /// </summary>
        private class ItemChooserPage : ContentPage
        {
            private ComboBox _comboBox;

            public bool IsAllowCreateItem { get; set; }

            public ItemChooserPage(ComboBox comboBox)
            {
                _comboBox = comboBox;
                // Copied once, so the toolbar item reflects the owner's setting at the moment the
                // page is built.
                IsAllowCreateItem = comboBox.IsAllowCreateItem;

                if (IsAllowCreateItem)
                {
                    var uxAddToolbarItem = new ToolbarItem
                    {
                        Text = "+"
                    };
                    ToolbarItems.Add(uxAddToolbarItem);

                    uxAddToolbarItem.Clicked += UxAddToolbarItem_Clicked;
                }

                this.Style = Sage.ContentPageStyle;
            }

            private void UxAddToolbarItem_Clicked(object sender, EventArgs e)
            {
                // Can reach the owner's private event source because this class is nested inside
                // it. Raises with the owner as sender and empty args.
                _comboBox._itemCreatedEvent.RaiseEvent(_comboBox, EventArgs.Empty);
            }
        }
    }
}

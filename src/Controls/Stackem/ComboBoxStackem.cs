/*
 * Shows the chosen item's text and a forward icon in the value area of a single-row field, and
 * opens a chooser page when the caption or the value is clicked. The chooser holds either the
 * shared searchable list or a new instance of CustomItemListViewType. A tap there sets
 * SelectedItem, re-raises ItemTapped from this control and pops the page. Setting SelectedItem to
 * an object found in ListingSource also updates the label through GetItemDisplayText, which reads
 * DisplayValueFieldName by property name.
 */
using MivoTro.ExtensionMethods;
using MivoTro.Utility;
using System;
using System.Collections;
using Xamarin.Forms;

namespace MivoTro.Controls.Stackem
{
    public class ComboBoxStackem : SingleRowValueFieldStackem, IComboBoxListView, IItemCreator
    {
        #region Private Members

        private SearchableListView uxSearchableListView;
        private WeakEvent<EventArgs>.Source _itemCreatedEvent = new WeakEvent<EventArgs>.Source();
        private WeakEvent<ItemTappedEventArgs>.Source _itemTappedEvent = new WeakEvent<ItemTappedEventArgs>.Source();

        private Label uxValue;
        private Image uxActionIcon;

        private string _placeHolderText = string.Empty;

        /// <summary>
        /// The value is stored and shown only when it is the same reference as an entry of
        /// ListingSource; otherwise the label keeps its previous text. For example, with
        /// DisplayValueFieldName "Name", tapping an entry whose Name is "Blue" shows "Blue".
        /// </summary>
        private static void SelectedItemPropertyBindingPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var combox = (ComboBoxStackem)bindable;

            var listSource = combox.ListingSource;

            if(listSource != null)
            {
                foreach(var val in listSource)
                {
                    if (val == newValue)
                    {
                        combox.SelectedItem = newValue;
                        combox.uxValue.Text = combox.GetItemDisplayText(newValue);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Forwards source changes made through bindings to the list view, because bindings call
        /// SetValue and bypass the CLR setter.
        /// </summary>
        private static void ListingSourcePropertyBindingPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var combox = (ComboBoxStackem)bindable;

            combox.uxSearchableListView.ListingSource = (IEnumerable)newValue;
        }
        #endregion // Private Members

        #region Public Members
        /// <summary>
        /// OneWayToSource: the control pushes its selection out to the bound property but does not
        /// take a selection from the binding.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create<ComboBoxStackem, object>(p => p.SelectedItem, null, BindingMode.OneWayToSource, null, SelectedItemPropertyBindingPropertyChanged);


        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            private set { SetValue(SelectedItemProperty, value); }
        }

        public static readonly BindableProperty ListingSourceProperty = BindableProperty.Create<ComboBoxStackem, IEnumerable>(p => p.ListingSource, null, BindingMode.OneWay, propertyChanged: ListingSourcePropertyBindingPropertyChanged);

        public IEnumerable ListingSource
        {
            get
            {
                return (IEnumerable)GetValue(ListingSourceProperty);
            }
            set
            {
                // When the value changes, SetValue already reaches the list view through the
                // change callback. This extra assignment also covers re-setting the same
                // collection.
                SetValue(ListingSourceProperty, value);
                uxSearchableListView.ListingSource = value;
            }
        }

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

        public Type CustomItemListViewType { get; set; }

        public Type AddNewItemPageType { get; set; }

        /// <summary>
        /// Read when a chooser page is built, so a change applies from the next opening.
        /// </summary>
        public bool IsAllowCreateItem { get; set; }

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
        #endregion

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
                }
            }
        }

        /// <summary>
        /// Names the item property to display. When it is empty, the item's ToString() is shown.
        /// </summary>
        public string DisplayValueFieldName { get; set; }

        public string SelectorTitle { get; set; }

        /// <summary>
        /// IsSearchBarVisible is still false here, so ActivateComboBox copies it to the list again
        /// before each opening.
        /// </summary>
        public ComboBoxStackem()
        {
            uxSearchableListView = new SearchableListView
            {
                ListHasUnevenRows = true,
                IsSearchBarVisible = IsSearchBarVisible
            };

            uxSearchableListView.ItemTapped += ComboBoxStackem_ItemTapped;

            uxValue = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Controls.ApolloStyle.ApolloColors.PrimaryBrightGreen,
                FontSize = Controls.ApolloStyle.ApolloFontSizes.Normal,
                Text = _placeHolderText
            };

            uxActionIcon = new Image
            {
                HorizontalOptions = LayoutOptions.End,
                HeightRequest = Controls.ApolloStyle.ApolloImageSizes.StandardIcon,
                WidthRequest = Controls.ApolloStyle.ApolloImageSizes.StandardIcon,
                Source = Controls.ApolloStyle.ApolloImages.IconActionNext,
                VerticalOptions = LayoutOptions.Center
            };

            // Placed in the base class's value area with the text first and the icon second.
            ValueViews.Add(uxValue);
            ValueViews.Add(uxActionIcon);
        }

        /// <summary>
        /// Clicking the caption or the value opens the chooser in the same way.
        /// </summary>
        protected override void OnCaptionClicked()
        {
            ActivateComboBox();
        }

        protected override void OnValueClicked()
        {
            ActivateComboBox();
        }

        /// <summary>
        /// Reuses uxSearchableListView unless a custom type is set, in which case a new View is
        /// created on each opening. PushAsync needs an enclosing navigation stack.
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
        /// Hooks this control to the content's tap and create events only when it implements the
        /// matching interface.
        /// </summary>
        private ItemChooserPage ItemChooserPageConstructor(View contentView)
        {
            var itemChooserPage = new ItemChooserPage(this)
            {
                Title = SelectorTitle,
                Content = contentView
            };

            var id = (contentView as IComboBoxListView);
            if(id != null)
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
        /// Setting SelectedItem first runs the change callback, which updates the label, so
        /// ItemTapped handlers see the new selection before the chooser is popped.
        /// </summary>
        private async void ComboBoxStackem_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // update displayed value
            SelectedItem = e.Item;

            // raise the ItemTapped event of the Comboboxstackem
            _itemTappedEvent.RaiseEvent(this, e);
            
            // pop the page off the navigation stack
            await Navigation.PopAsync();
        }

        private void ComboBoxStackem_ItemCreated(object sender, EventArgs e)
        {
            _itemCreatedEvent.RaiseEvent(this, e);
        }

        /// <summary>
        /// Null gives the placeholder. With a field name set, the named property's value becomes
        /// the text, and a null property value yields null text.
        /// </summary>
        private string GetItemDisplayText(object item)
        {
            if (item == null)
                return PlaceHolderText;

            if(!string.IsNullOrEmpty(DisplayValueFieldName))
            {
                return item.GetPropertyValue(DisplayValueFieldName)?.ToString();
            }

            return item.ToString();
        }

        /// <summary>
        /// Adds a "+" toolbar item only when the owner allows creating items.
        /// </summary>
        private class ItemChooserPage : ContentPage
        {
            private ComboBoxStackem _comboBoxStackem;

            public bool IsAllowCreateItem { get; set; }

            public ItemChooserPage(ComboBoxStackem comboBoxStackem)
            {
                _comboBoxStackem = comboBoxStackem;
                IsAllowCreateItem = comboBoxStackem.IsAllowCreateItem;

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
                // Passes the toolbar click's own args through to ItemCreated handlers, with the
                // owner as the sender.
                _comboBoxStackem._itemCreatedEvent.RaiseEvent(_comboBoxStackem, e);
            }
        }
    }
}

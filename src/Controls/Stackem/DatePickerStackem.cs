using System;
using Xamarin.Forms;
using MivoTro.Controls.ApolloStyle;
using MivoTro.Utility;
using MivoTro.Core;

namespace MivoTro.Controls.Stackem
{
    /// <summary>
    /// Form element for picking a date.
    /// </summary>
    public class DatePickerStackem : Grid
    {
        /// <summary>
        /// Bindable property for Value property.
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.Create("Value", typeof(DateTime), typeof(DatePickerStackem), DateTime.Now, BindingMode.TwoWay, null, OnValuePropertyChanges);

        /// <summary>
        /// The value of the object.
        /// </summary>
        public DateTime Value
        {
            get { return (DateTime)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// The text caption of the form field.
        /// </summary>
        public string Caption
        {
            get { return uxCaption.Text; }
            set { uxCaption.Text = value; }
        }

        /// <summary>
        /// Function to execute when the date changes.
        /// </summary>
        public System.Func<System.DateTime, bool> OnDateChanged { get; set; }

        /// <summary>
        /// The date picker control.
        /// </summary>
        private CustomDatePicker uxDatePicker;

        /// <summary>
        /// The caption control.
        /// </summary>
        private Label uxCaption;

        /// <summary>
        /// Prevents infinite recursion of the Value property by the bindings to the two sub-components.
        /// </summary>
        private ReentrantPreventer _bindingDatePickerDatePropertyReentrantPreventer;

        /// <summary>
        /// Lays the caption and the picker out as two equal-height star rows in a single column,
        /// with the caption on top.
        /// </summary>
        public DatePickerStackem()
        {
            _bindingDatePickerDatePropertyReentrantPreventer = new ReentrantPreventer();

            // Build the editor interface.
            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
            };
            ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
            };

            Children.Add(
                uxCaption = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = ApolloFontSizes.Normal,
                    TextColor = ApolloColors.PrimaryDarkGray
                }, 0, 0);
            // Children.Add(view, column, row): the picker goes in column 0, row 1, directly under
            // the caption.
            Children.Add(
                uxDatePicker = new CustomDatePicker
                {
                    TextColor = ApolloColors.PrimaryBrightGreen,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                }, 0, 1);
            uxDatePicker.DateSelected += UxDatePicker_DateSelected;
            // Value is copied from the picker only when the picker loses focus, so bindings on
            // Value see the chosen date after focus leaves the picker, not on each selection.
            uxDatePicker.Unfocused += UxDatePicker_Unfocused;

            // Set up the element alignment/sizing.
            Padding = 0;
            // Zero row spacing keeps the picker directly under its caption.
            RowSpacing = 0;
        }
        
        private void UxDatePicker_Unfocused(object sender, FocusEventArgs e)
        {
            // Writing Value raises OnValuePropertyChanges, which sets the picker back to the date
            // it already holds.
            Value = uxDatePicker.Date;
        }

        private void UxDatePicker_DateSelected(object sender, DateChangedEventArgs e)
        {
        }

        /// <summary>
        /// Updates the DatePicker.Date when the Value bindable property changes.
        /// </summary>
        /// <param name="value">The DateTime to apply.</param>
        private void BindingDatePickerDatePropertyUpdateToUi(DateTime value)
        {
            _bindingDatePickerDatePropertyReentrantPreventer.Guard(() =>
            {
                uxDatePicker.Date = value;
            });
        }

        /// <summary>
        /// Updates the Value DateTime bindable property when the DatePicker.Date property changes.
        /// </summary>
        /// <param name="date">The date to apply.</param>
        private void BindingDatePickerDatePropertyUpdateFromUi(DateTime date)
        {
            _bindingDatePickerDatePropertyReentrantPreventer.Guard(() =>
            {
                Value = date;
            });
        }

        /// <summary>
        /// Pushes every change of Value into the picker, including changes made through a binding.
        /// </summary>
        private static void OnValuePropertyChanges(BindableObject bindable, object oldValue, object newValue)
        {
            DatePickerStackem stack = ((DatePickerStackem)bindable);
            var picker = stack.uxDatePicker;
            // The cast assumes the property only ever holds a DateTime, which the bindable
            // property's declared type enforces.
            picker.Date = (DateTime)newValue;
        }

    }
}

using System;
using Xamarin.Forms;
using MivoTro.Core;
using MivoTro.Utility;
using MivoTro.Controls.ApolloStyle;

namespace MivoTro.Controls.Stackem
{
    /// <summary>
    /// Stackem for entering numeric values on a form.
    /// </summary>
    public class NumericEntryStackem : EntryStackem
    {
        /// <summary>
        /// The value for this stackem control.
        /// If the min and max value constraints are met, only then is the value validated and stored in this object.
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.Create("Value", typeof(decimal?), typeof(NumericEntryStackem), null, BindingMode.TwoWay, null, ValuePropertyBindingPropertyChanged, null, ValuePropertyBindingCoerceValue);
        /// <summary>
        /// Called only when the coerced value differs from the old one; for example, typing "5"
        /// then "5." with no decimals keeps 5 and does not redraw. The text is written inside the
        /// guard so the resulting TextChanged does not parse it back into Value.
        /// </summary>
        private static void ValuePropertyBindingPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            NumericEntryStackem stackem = (NumericEntryStackem)bindable;

            stackem.UpdateDisplayFromValue((decimal?)newValue);
        }
        /// <summary>
        /// Runs before every store. Below MinValue stores MinValue, and above MaxValue stores
        /// MaxValue. In range, the value is rounded to DecimalPlaces with Math.Round's default
        /// to-even rule, so at one place 2.25 becomes 2.2 and 2.35 becomes 2.4. Null stores
        /// DefaultValue unless nulls are allowed.
        /// </summary>
        private static object ValuePropertyBindingCoerceValue(BindableObject bindable, object value)
        {
            NumericEntryStackem stackem = (NumericEntryStackem)bindable;

            decimal? decimalValue = (decimal?)value;
            if (decimalValue != null)
            {
                if (decimalValue < stackem.MinValue)
                {
                    // The guard is held while typing, so a too-small partial entry such as "1"
                    // with MinValue 10 keeps its text; the stored 10 appears when focus is lost.
                    if (!stackem._valuePropertyReentrantPreventer.IsGuarding)
                        stackem.uxEntry.Text = stackem.ConvertValueToDisplay(stackem.MinValue);
                    return stackem.MinValue;
                }
                else if (decimalValue > stackem.MaxValue)
                {
                    // Above the maximum, the text is replaced at once, even while typing.
                    stackem.uxEntry.Text = stackem.ConvertValueToDisplay(stackem.MaxValue);
                    return stackem.MaxValue;
                }
                else
                {
                    return Math.Round((decimal)decimalValue, stackem.DecimalPlaces);
                }
            }
            else if (!stackem._allowNullValue)
            {
                // The entry text stays empty until focus is lost.
                return stackem._defaultValue;
            }
            return null;
        }

        /// <summary>
        /// The lowest value to allow entry of.
        /// </summary>
        public static readonly BindableProperty MinValueProperty = BindableProperty.Create("MinValue", typeof(decimal), typeof(NumericEntryStackem), decimal.MinValue, BindingMode.TwoWay, null, MinValuePropertyBindingPropertyChanged, null, MinValuePropertyBindingCoerceValue);
        /// <summary>
        /// A lifted comparison is false for null, so a null Value stays null.
        /// </summary>
        private static void MinValuePropertyBindingPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            NumericEntryStackem stackem = (NumericEntryStackem)bindable;
            decimal minValue = (decimal)newValue;
            
            // Ensure values are updated if needed.
            if(stackem.Value < minValue)
                stackem.Value = minValue;
        }
        /// <summary>
        /// Rounded to the current DecimalPlaces with the same rule as Value.
        /// </summary>
        private static object MinValuePropertyBindingCoerceValue(BindableObject bindable, object value)
        {
            NumericEntryStackem stackem = (NumericEntryStackem)bindable;

            return Math.Round((decimal)value, stackem.DecimalPlaces);
        }

        /// <summary>
        /// The highest value to allow entry of
        /// </summary>
        public static readonly BindableProperty MaxValueProperty = BindableProperty.Create("MaxValue", typeof(decimal), typeof(NumericEntryStackem), decimal.MaxValue, BindingMode.TwoWay, null, MaxValuePropertyBindingPropertyChanged, null, MaxValuePropertyBindingCoerceValue);
        private static void MaxValuePropertyBindingPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            NumericEntryStackem stackem = (NumericEntryStackem)bindable;
            decimal maxValue = (decimal)newValue;

            // Ensure values are updated if needed.
            if (stackem.Value > maxValue)
                stackem.Value = maxValue;
        }
        private static object MaxValuePropertyBindingCoerceValue(BindableObject bindable, object value)
        {
            NumericEntryStackem stackem = (NumericEntryStackem)bindable;

            return Math.Round((decimal)value, stackem.DecimalPlaces);
        }

        /// <summary>
        /// Raised when the decimal value changes.
        /// </summary>
        public event EventHandler<TextChangedEventArgs> TextChanged
        {
            // Raised on every text change, after Value has been updated from that text. This
            // includes text written by this class when Value changes, and the value itself may be
            // unchanged.
            add { _textChangedEvent.Add(value); }
            remove { _textChangedEvent.Remove(value); }
        }

        /// <summary>
        /// The current value of the stackem.
        /// </summary>
        public decimal? Value
        {
            get { return (decimal?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// The lowest value to allow entry of.
        /// </summary>
        public decimal MinValue
        {
            get { return (decimal)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        /// <summary>
        /// The highest value to allow entry of
        /// </summary>
        public decimal MaxValue
        {
            get { return (decimal)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }



        /// <summary>
        /// The default value - filled in when the stackem is created.
        /// </summary>
        public decimal DefaultValue
        {
            get { return _defaultValue; }
            set
            {
                // An out-of-range value takes the bound, which its own coercion has already
                // rounded. Set MinValue and MaxValue first, since this checks the bounds as they
                // are now. Setting the current value (0 initially) does nothing, so assigning 0
                // does not reapply it.
                if(_defaultValue != value)
                {
                    if (value < MinValue)
                        _defaultValue = MinValue;
                    else if (value > MaxValue)
                        _defaultValue = MaxValue;
                    else
                        _defaultValue = Math.Round(value, DecimalPlaces);
                    if (!_allowNullValue)
                        Value = _defaultValue;
                }
            }
        }

        /// <summary>
        /// The number of decimal places to show/allow entry of after the decimal point.
        /// </summary>
        public int DecimalPlaces
        {
            get { return _decimalPlaces; }
            set
            {
                // Reducing places calls Math.Round with the new count, which throws outside 0 to
                // 28.
                if (_decimalPlaces != value)
                {
                    // Only a reduction rounds. Bounds and values are rounded while the old count
                    // is still stored, so the coercion's rounding to the old count leaves them
                    // unchanged. Going from 2 to 1 places turns Value 2.25 into 2.2 and shows
                    // "2.2".
                    if (_decimalPlaces > value)
                    {
                        // If less precision is used, update related values to match as best as possible.
                        MinValue = Math.Round(MinValue, value);
                        MaxValue = Math.Round(MaxValue, value);
                        _defaultValue = Math.Round(_defaultValue, value);
                        if(Value.HasValue)
                            Value = Math.Round(Value.Value, value);
                    }
                    // Stored after the rounding, so later coercions use the new count.
                    _decimalPlaces = value;

                    // Update the display so extra decimals are removed for confirmation of changes.
                    UpdateDisplayFromValue(Value);
                }
            }
        }

        /// <summary>
        /// Function to execute when the text of the entry box changes.
        /// </summary>
        private WeakEvent<TextChangedEventArgs>.Source _textChangedEvent = new WeakEvent<TextChangedEventArgs>.Source();
        
        /// <summary>
        /// Toggles to prevent updates of the Value/Text properties from causing infinite recursion.
        /// </summary>
        private ReentrantPreventer _valuePropertyReentrantPreventer = new ReentrantPreventer();

        /// <summary>
        /// If true, then allow the decimal value to be null.  Otherwise a value is always required.
        /// </summary>
        private bool _allowNullValue;
        
        /// <summary>
        /// The default value to set for the control, if null values are not allowed.
        /// </summary>
        private decimal _defaultValue;
        
        /// <summary>
        /// The number of decimal placevs to show/accept for input after the decimal point.
        /// </summary>
        private int _decimalPlaces;

        /// <param name="hasUnitsDescription">Whether the stackem shows its own units description; it shows none, so callers place their own label beside it.</param>
        public NumericEntryStackem(bool allowNullValue = false, bool hasUnitsDescription = false)
        {
            uxEntry.TextChanged += UxEntry_TextChanged;
            uxEntry.Unfocused += UxEntry_Unfocused;
            uxEntry.Keyboard = Xamarin.Forms.Keyboard.Numeric;

            _allowNullValue = allowNullValue;
            // With the defaults, Value starts at 0 and shows "0": DefaultValue is still 0, the
            // bounds are decimal.MinValue and decimal.MaxValue, and DecimalPlaces is 0.
            if(!_allowNullValue)
                Value = DefaultValue;
        }
        
        /// <summary>
        /// Converts the value held by the object into a display string value.
        /// </summary>
        /// <param name="value">The Value property.  It is the value property due to possible null values/defaults.</param>
        /// <returns>The display value.</returns>
        protected virtual string ConvertValueToDisplay(decimal? value)
        {
            // The "F" format uses the current culture; for example, 3.5 with two places gives
            // "3.50".
            return (value != null) ? ((decimal)value).ToString("F" + DecimalPlaces) : string.Empty;
        }

        /// <summary>
        /// Converts the display string into the value the Value property should be.
        /// </summary>
        /// <param name="displayText">The display string.</param>
        /// <returns>The value.</returns>
        protected virtual decimal? ConvertDisplayToValue(string displayText)
        {
            if (!string.IsNullOrEmpty(displayText))
            {
                try
                {
                    // Parsed with the current culture. Text that fails, such as "-" or ".", yields
                    // null, which coercion turns into DefaultValue when nulls are disallowed.
                    return decimal.Parse(displayText);
                }
                catch { }
            }
            return null;
        }

        /// <summary>
        /// Updates the display property (text) based on the underlying value stored by the stackem.
        /// </summary>
        /// <param name="value">The value.</param>
        private void UpdateDisplayFromValue(decimal? value)
        {
            _valuePropertyReentrantPreventer.Guard(() =>
            {
                uxEntry.Text = ConvertValueToDisplay(value);
            });
        }

        /// <summary>
        /// Updates the test property based on the underlying value stored by the stackem.
        /// </summary>
        /// <param name="text">The text.</param>
        private void UpdateValueFromDisplay(string text)
        {
            // Value is set while the guard is held; coercion tests this to leave the text of a
            // below-minimum entry alone.
            _valuePropertyReentrantPreventer.Guard(() =>
            {
                Value = ConvertDisplayToValue(text);
            });
        }

        /// <summary>
        /// Handles the TextChanged event on the underlying entry box.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event arguments.</param>
        private void UxEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Value is updated before handlers are raised, so they read the parsed value.
            UpdateValueFromDisplay(uxEntry.Text);
            _textChangedEvent.RaiseEvent(this, e);
        }

        /// <summary>
        /// Handles the Unfocused event on the underlying entry box.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event arguments.</param>
        private void UxEntry_Unfocused(object sender, FocusEventArgs e)
        {
            // Rewrites the text from the stored Value, replacing partial, empty or clamped input.
            // With MinValue 10 and no decimals, a typed "5" becomes "10".
            UpdateDisplayFromValue(Value);
        }
    }
}

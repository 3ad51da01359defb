using Xamarin.Forms;
using MivoTro.Controls.ApolloStyle;

namespace MivoTro.Controls.Stackem
{
    /// <summary>
    /// Stackem with a text label containing information within a form.
    /// </summary>
    public class LabelStackem : SingleRowValueFieldStackem
    {
        /// <summary>
        /// Bindable property for the Text property.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(LabelStackem), string.Empty, BindingMode.TwoWay, null, TextPropertyChanged);

        /// <summary>
        /// The text to display in the info field.
        /// </summary>
        public string Text
        {
            // The setter is private, so outside code changes Text only through a binding or
            // SetValue on TextProperty.
            get { return (string)GetValue(TextProperty); }
            private set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// The internal label control used to display information.
        /// </summary>
        private Label uxLabel;

        public LabelStackem()
        {
            ValueViews.Add(uxLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.CharacterWrap,
				TextColor = ApolloColors.PrimaryBrightGreen,
				FontSize = ApolloFontSizes.Normal
            });
        }

        /// <summary>
        /// Monitors for changes to the text property and passes them down to the underlying label control.
        /// </summary>
        /// <param name="bindable">The LabelStackem being bound to.</param>
        /// <param name="oldValue">The old text value.</param>
        /// <param name="newValue">The new text value.</param>
        private static void TextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Only raised when Text actually changes, and it mirrors the new string into the inner
            // label.
            LabelStackem stackem = (LabelStackem)bindable;
            stackem.uxLabel.Text = (string)newValue;
        }
    }
}

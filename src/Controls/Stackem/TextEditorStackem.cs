/*
 * Extends the value-field row with a multi-line editor and stacks two rows vertically: the Stackem
 * caption row on top and the values layout holding the editor below it. The bindable Text property
 * and the editor's text are copied in both directions, and each edit invalidates the layout so the
 * height can follow the content.
 */
using MivoTro.Controls.ApolloStyle;
using System;
using System.Linq;
using Xamarin.Forms;

namespace MivoTro.Controls.Stackem
{
    public class TextEditorStackem : ValueFieldStackem
    {
        /// <summary>
        /// The property-changed callback pushes values set from outside, such as through a two-way
        /// binding, into the editor.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            nameof(Text), typeof(string), typeof(TextEditorStackem), null, BindingMode.TwoWay,
            null, (bindable, oldValue, newValue) => ((TextEditorStackem)bindable).uxEditor.Text = (string)newValue);

        private Editor uxEditor;

        public TextEditorStackem()
        {
            ValueViews.Add(uxEditor = new Editor
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                FontSize = ApolloFontSizes.Normal,
                HeightRequest = 50
            });

            uxEditor.TextChanged += UxEditor_TextChanged;
        }

        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            // Only the editor's TextChanged handler writes Text from inside the class; outside
            // code changes it through the binding or SetValue on TextProperty.
            private set
            {
                SetValue(TextProperty, value);
            }
        }

        protected override void OnCaptionClicked()
        {
            base.OnCaptionClicked();

            // Focus is requested only when the editor is not already focused, so tapping the
            // caption moves input into the editor.
            if (!uxEditor.IsFocused)
            {
                uxEditor.Focus();
            }
        }

        /// <summary>
        /// Width is the wider of the caption row and the values layout, and height is their sum.
        /// The single-size SizeRequest reports that same size as both request and minimum.
        /// </summary>
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            Size baseRequest, valueRequest;
            MeasureChildren(widthConstraint, heightConstraint, out baseRequest, out valueRequest);

            double requestWidth = baseRequest.Width > valueRequest.Width ? baseRequest.Width : valueRequest.Width;
            double requestHeight = baseRequest.Height + valueRequest.Height;

            Size requestResult = new Size(requestWidth, requestHeight);

            return new SizeRequest(requestResult);
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            Size baseRequest, valueRequest;
            MeasureChildren(width, height, out baseRequest, out valueRequest);

            double offsetX = 0;
            double offsetY = 0;

            base.LayoutChildren(x + offsetX, y + offsetY, width, baseRequest.Height);
            offsetY += baseRequest.Height;

            ValueViewsLayout.Layout(new Rectangle(x + offsetX, y + offsetY, width, valueRequest.Height));
        }

        private void MeasureChildren(double width, double height, out Size baseRequest, out Size valueRequest)
        {
            baseRequest = base.OnMeasure(width, height).Request;
            // The values layout gets the height the caption row leaves, but never less than 10:
            // height 100 with a 35-high caption row leaves 65, while height 30 gives 10.
            valueRequest = ValueViewsLayout.Measure(width, System.Math.Max(height - baseRequest.Height, 10), MeasureFlags.None).Request;
        }

        private void UxEditor_TextChanged(object sender, TextChangedEventArgs e)
        {
            Text = e.NewTextValue;
            // Re-measuring after every edit lets the stack take the editor's new height.
            InvalidateLayout();
        }
    }
}

/*
 * Stacks two labels with no spacing: a caption, and under it a smaller, word-wrapped text. Each
 * bindable property pushes its new value into the labels from its changed callback. Caption sets
 * the caption label. Text sets the text label and shows or hides it. Reverse rebuilds the order of
 * the stack. The labels exist from construction on, so later property changes find them in place.
 */
using MivoTro.Controls.ApolloStyle;
using Xamarin.Forms;

namespace MivoTro.Controls
{
    /// <summary>
    /// A caption with a line of text under it; Reverse puts the text above the caption.
    /// </summary>
    public class CaptionText : ContentView
    {
        public static readonly BindableProperty CaptionProperty =
            BindableProperty.Create("Caption", typeof(string), typeof(CaptionText), null,
                propertyChanged: (bindable, oldValue, newValue) => ((CaptionText)bindable).uxCaption.Text = (string)newValue);

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create("Text", typeof(string), typeof(CaptionText), null,
                propertyChanged: (bindable, oldValue, newValue) => ((CaptionText)bindable).UpdateText());

        public static readonly BindableProperty ReverseProperty =
            BindableProperty.Create("Reverse", typeof(bool), typeof(CaptionText), false,
                propertyChanged: (bindable, oldValue, newValue) => ((CaptionText)bindable).UpdateOrder());

        readonly StackLayout uxLayout;
        readonly Label uxCaption;
        readonly Label uxText;

        // Gets or sets the caption.
        public string Caption
        {
            get { return (string)GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value); }
        }

        // Gets or sets the text shown with the caption; hidden while empty.
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        // Gets or sets a value indicating whether the text is shown above the caption.
        public bool Reverse
        {
            get { return (bool)GetValue(ReverseProperty); }
            set { SetValue(ReverseProperty, value); }
        }

        public CaptionText()
        {
            uxCaption = new Label
            {
                FontSize = ApolloFontSizes.Normal,
                TextColor = ApolloColors.PrimaryDarkGray,
                LineBreakMode = LineBreakMode.TailTruncation,
            };
            // Three points smaller than the caption and hidden until Text holds something, so an
            // empty text takes no room in the stack.
            uxText = new Label
            {
                FontSize = ApolloFontSizes.Normal - 3,
                TextColor = ApolloColors.PrimaryMidGray,
                LineBreakMode = LineBreakMode.WordWrap,
                IsVisible = false,
            };
            // Caption first and text second is the order for Reverse false; UpdateOrder rebuilds
            // it whenever Reverse changes.
            Content = uxLayout = new StackLayout
            {
                Padding = 0,
                Spacing = 0,
                Children = { uxCaption, uxText }
            };
        }

        void UpdateText()
        {
            uxText.Text = Text;
            // A null or empty Text hides the label, so the control shrinks to the caption alone.
            uxText.IsVisible = !string.IsNullOrEmpty(Text);
        }

        void UpdateOrder()
        {
            // Clearing and re-adding the same two labels swaps their order without recreating
            // them, so their text and visibility carry over; for example, Reverse true gives the
            // children [text, caption].
            uxLayout.Children.Clear();
            uxLayout.Children.Add(Reverse ? uxText : uxCaption);
            uxLayout.Children.Add(Reverse ? uxCaption : uxText);
        }
    }
}

/*
 * Stacks a caption label over a value label. On tap, it offers the items of OptionSource in an
 * action sheet of the nearest enclosing page and stores the chosen item in SelectedOption. The
 * value label shows PlaceHolderText while nothing is selected. Otherwise it shows the option's
 * display text: the property named by DisplayValueName, read by reflection, or ToString when that
 * name is empty. Changes to SelectedOption, DisplayValueName or PlaceHolderText each refresh the
 * value label. The options are read at tap time, so the dialog lists the source's contents at that
 * moment.
 */
using System;
using System.Collections;
using System.Linq;
using MivoTro.Controls.ApolloStyle;
using Xamarin.Forms;

namespace MivoTro.Controls
{
    /// <summary>
    /// Shows a caption and the selected option; tapping it lets the user pick another option from a dialog.
    /// </summary>
    public class SimpleChoiceBox : StackLayout
    {
        public static readonly BindableProperty OptionSourceProperty =
            BindableProperty.Create("OptionSource", typeof(IEnumerable), typeof(SimpleChoiceBox), null);

        /// <summary>
        /// Two-way by default, so a pick made in the dialog flows back to the bound source.
        /// </summary>
        public static readonly BindableProperty SelectedOptionProperty =
            BindableProperty.Create("SelectedOption", typeof(object), typeof(SimpleChoiceBox), null, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((SimpleChoiceBox)bindable).UpdateValue());

        readonly Label uxCaption;
        readonly Label uxValue;
        string _displayValueName;
        string _placeHolderText;

        // Gets or sets the options to choose from.
        public IEnumerable OptionSource
        {
            get { return (IEnumerable)GetValue(OptionSourceProperty); }
            set { SetValue(OptionSourceProperty, value); }
        }

        // Gets or sets the chosen option.
        public object SelectedOption
        {
            get { return GetValue(SelectedOptionProperty); }
            set { SetValue(SelectedOptionProperty, value); }
        }

        // Gets or sets the caption shown above the value; hidden while empty.
        public string Caption
        {
            get { return uxCaption.Text; }
            set
            {
                uxCaption.Text = value;
                uxCaption.IsVisible = !string.IsNullOrEmpty(value);
            }
        }

        public string CaptionAutomationId
        {
            get { return uxCaption.AutomationId; }
            set { uxCaption.AutomationId = value; }
        }

        public string ValueAutomationId
        {
            get { return uxValue.AutomationId; }
            set { uxValue.AutomationId = value; }
        }

        // Gets or sets the title of the dialog listing the options.
        public string DialogTitle { get; set; }

        // Gets or sets the name of the option property to display; the option's ToString() when empty.
        public string DisplayValueName
        {
            get { return _displayValueName; }
            set
            {
                _displayValueName = value;
                UpdateValue();
            }
        }

        // Gets or sets the text shown while no option is chosen.
        public string PlaceHolderText
        {
            get { return _placeHolderText; }
            set
            {
                _placeHolderText = value;
                UpdateValue();
            }
        }

        public SimpleChoiceBox()
        {
            Spacing = 0;
            // Hidden until Caption is given a non-empty value.
            Children.Add(uxCaption = new Label
            {
                FontSize = ApolloFontSizes.Normal,
                TextColor = ApolloColors.PrimaryDarkGray,
                IsVisible = false,
            });
            Children.Add(uxValue = new Label
            {
                FontSize = ApolloFontSizes.Normal,
                TextColor = ApolloColors.PrimaryBrightGreen,
                LineBreakMode = LineBreakMode.TailTruncation,
            });

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += async (sender, e) =>
            {
                // A snapshot taken at tap time; with no options, or with no enclosing page, the
                // tap does nothing.
                var options = OptionSource?.Cast<object>().ToList();
                var page = FindPage();
                if (options == null || options.Count == 0 || page == null)
                {
                    return;
                }

                var texts = options.Select(DisplayText).ToArray();
                // The reply text is mapped back to an option by its position, so when two options
                // share a display text the first of them is picked. A reply that matches no
                // option's text gives -1 and leaves SelectedOption unchanged.
                var index = Array.IndexOf(texts, await page.DisplayActionSheet(DialogTitle, "Cancel", null, texts));
                if (index >= 0)
                {
                    SelectedOption = options[index];
                }
            };
            GestureRecognizers.Add(tapGestureRecognizer);
        }

        string DisplayText(object option)
        {
            if (option == null || string.IsNullOrEmpty(DisplayValueName))
            {
                return option?.ToString();
            }

            // Looks up the property on the option's runtime type; a missing property or a null
            // value yields null. For example, DisplayValueName "Name" on an option whose Name is
            // "Annual" yields "Annual".
            return option.GetType().GetProperty(DisplayValueName)?.GetValue(option)?.ToString();
        }

        Page FindPage()
        {
            // Walks up the Parent chain and returns null when the box sits inside no page.
            var element = Parent;
            while (element != null && !(element is Page))
            {
                element = element.Parent;
            }

            return (Page)element;
        }

        void UpdateValue()
        {
            uxValue.Text = SelectedOption == null ? PlaceHolderText : DisplayText(SelectedOption);
        }
    }
}

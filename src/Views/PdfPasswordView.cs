/*
 * Builds in code a PDF password settings screen with two cards, one to set or change the password
 * and one to remove it, stacked in a scroll view. The entry text and both button commands are
 * bound by name to PdfPasswordViewModel members, so they resolve against whatever binding context
 * the page is given. When the view model reports a successful operation through
 * IViewModelOperationSucceededListener, the page shows its message in a plain alert.
 */
using Acr.UserDialogs;
using MivoTro.Controls;
using MivoTro.Controls.ApolloStyle;
using MivoTro.Interfaces;
using MivoTro.ViewModels;
using Xamarin.Forms;

namespace MivoTro.Views
{
    public class PdfPasswordView
        : BasePage, IViewModelOperationSucceededListener
    {
        public PdfPasswordView()
        {
            // Each card uses two star columns of 0.1 and 0.9. After padding and the 15-unit column
            // spacing, the icon column gets a tenth of the remaining width and the text column
            // nine tenths.
            var setChangeLayout = new Grid
            {
                Padding = new Thickness(15, 15, 15, 15),
                ColumnSpacing = 15,
                RowSpacing = 15,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,

                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                },
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.9, GridUnitType.Star) },
                }
            };

            // Grid.Children.Add(view, left, right, top, bottom) treats right and bottom as
            // exclusive, so 0, 2, 0, 1 places the title in row 0 spanning both columns.
            setChangeLayout.Children.Add(new Label { Text = "Set or Change", Style = Sage.TitleTextStyle }, 0, 2, 0, 1);
            setChangeLayout.Children.Add(new Label { Text = "PDF documents downloaded prior to this change will remain with old setting.", Style = Sage.FloatingTextStyle }, 0, 2, 1, 2);

            setChangeLayout.Children.Add(new Image { Source = ApolloImages.IconPdf, WidthRequest = ApolloImageSizes.StandardIcon, HeightRequest = ApolloImageSizes.StandardIcon, Aspect = Aspect.AspectFit, VerticalOptions = LayoutOptions.Center },
                0,
                1,
                3,
                4);

            // IsPassword masks the typed characters, and the AutomationId gives UI tests a fixed
            // handle on this field.
            var pdfPasswordEntry = new Entry
            {
                TextColor = ApolloColors.PrimaryBrightGreen,
                IsPassword = true,
                AutomationId = "uxPdfPin"
            };

            // Zero spacing keeps the caption directly above the entry, so the two read as one
            // labelled field.
            var setChangeFlSpacingLayout = new StackLayout
            {
                Spacing = 0,
                Padding = 0,

                Children =
                {
                    new Label { Text = "New PDF Password", Style = Sage.FloatingTextStyle },
                    pdfPasswordEntry,
                }
            };

            setChangeLayout.Children.Add(setChangeFlSpacingLayout, 1, 2, 3, 4);

            var changePasswordButton = new ExtendedButton { Text = "Change PDF Password", Style = Sage.ButtonStyle, VerticalOptions = LayoutOptions.Center, AutomationId = "uxNewPdfPinButton" };
            // The button occupies only column 1 of row 4, so it lines up under the entry rather
            // than under the icon.
            setChangeLayout.Children.Add(changePasswordButton, 1, 2, 4, 5);

            // The remove card repeats the same padding, spacing and column split so that both
            // cards align, and it has one row fewer because it holds no entry.
            var removeLayout = new Grid
            {
                Padding = new Thickness(15, 15, 15, 15),
                ColumnSpacing = 15,
                RowSpacing = 15,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,

                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                },
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.9, GridUnitType.Star) },
                }
            };

            removeLayout.Children.Add(new Label { Text = "Remove", Style = Sage.TitleTextStyle }, 0, 2, 0, 1);
            removeLayout.Children.Add(new Label { Text = "PDF documents downloaded prior to this change will remain with old setting.", Style = Sage.FloatingTextStyle }, 0, 2, 1, 2);

            removeLayout.Children.Add(new Image { Source = ApolloImages.IconPermenantDelete, WidthRequest = ApolloImageSizes.StandardIcon, HeightRequest = ApolloImageSizes.StandardIcon, Aspect = Aspect.AspectFit, VerticalOptions = LayoutOptions.Center },
                0,
                1,
                3,
                4);
            var removePasswordButton = new ExtendedButton { Text = "Remove PDF Password", Style = Sage.ButtonStyle , AutomationId = "uxRemovePdfPinButton" };
            removeLayout.Children.Add(removePasswordButton, 1, 2, 3, 4);

            // The outer stack puts 15 units between the two cards, and the scroll view lets them
            // scroll when the screen is shorter than their combined height.
            var scrollView = new ScrollView
            {
                AutomationId = "uxScrollView",
                Padding = new Thickness(5, 5, 5, 5),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = new StackLayout
                {
                    Padding = 0,
                    Spacing = 15,

                    Children =
                    {
                        setChangeLayout,
                        removeLayout
                    }
                }
            };

            Content = scrollView;

            // Bindings use nameof, so renaming a view model property breaks the build instead of
            // silently breaking the path. They resolve against the page's BindingContext,
            // including one assigned after construction.
            pdfPasswordEntry.SetBinding(Entry.TextProperty, nameof(PdfPasswordViewModel.PdfPassword));
            changePasswordButton.SetBinding(Xamarin.Forms.Button.CommandProperty, nameof(PdfPasswordViewModel.ResetPasswordCommand));
            removePasswordButton.SetBinding(Button.CommandProperty, nameof(PdfPasswordViewModel.RemovePasswordCommand));
        }

        /// <summary>
        /// Shows only the reported message. operationName and operationArguments are not used, so
        /// every success looks the same.
        /// </summary>
        public async System.Threading.Tasks.Task OnViewModelOperationSucceeded(string operationName, string operationMessage, params object[] operationArguments)
        {
            await DisplayAlert("Success", operationMessage, "OK");
        }
    }
}

/*
 * Builds the session page entirely in code as a scrolling stack of two white cards. The upper card
 * shows the active user's photo, user name and company, and it is hidden when HasActiveSession is
 * false. The lower card lists switch user, remove user and register device rows, each of which
 * runs a command when tapped. Every value and command comes from a binding path, so the binding
 * context must expose EmployeePhoto, UserName, CompanyName, CanSwitchSession, HasActiveSession and
 * the three command names. As an operation-succeeded listener, the page reports a finished
 * operation with a Success alert.
 */
using System;
using MivoTro.Controls;
using MivoTro.Controls.ApolloStyle;
using MivoTro.Converters;
using MivoTro.ExtensionMethods;
using MivoTro.ViewModels;
using Xamarin.Forms;

namespace MivoTro.Views
{
    /// <summary>
    /// Implements the listener interface so that a view model can report a completed operation to
    /// this page.
    /// </summary>
    public class SessionView : BasePage, ViewModels.IViewModelOperationSucceededListener
    {
        /// <summary>
        /// All layout is created here once; data arrives later through bindings on the page's
        /// binding context.
        /// </summary>
        public SessionView()
        {
            // Sets the icon used for this page's menu button inside a NavigationPage.
            NavigationPage.SetMenuIcon(this, ApolloImages.IconMore);

            //View content for Current profile
            var currentGrid = new Grid
            {
                Padding = new Thickness(15, 15, 15, 15),
                ColumnSpacing = 15,
                RowSpacing = 15,
                BackgroundColor = Color.White,
                RowDefinitions =
                {
                    //Current header
                    new RowDefinition { Height = GridLength.Auto },
                    //Profile
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = GridLength.Auto}, //Will hold the image
                    new ColumnDefinition {Width = GridLength.Star}, //Will hold the content
                }
            };

            //View Content for current profile layout
            currentGrid.Children.Add(new Label
            {
                Text = "Current",
                Style = Sage.TitleTextStyle,
            }, 0, 2, 0, 1);

            // Grid.Children.Add takes left, right, top and bottom, so 0,1,1,2 puts the photo in
            // column 0, row 1, and the Auto column sizes to its 90-unit width. Source is given a
            // fixed icon and is also bound to EmployeePhoto.
            currentGrid.Children.Add(new ImageCircle
            {
                HeightRequest = 90,
                WidthRequest = 90,
                Aspect = Aspect.AspectFit,

                Source = ApolloImages.IconPeople,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = ApolloColors.PrimaryLightGray,
                BorderWidth = 5,
            }.Bind(Image.SourceProperty, "EmployeePhoto"), 0,1,1,2);

            // The values 1,2,1,2 place this stack in column 1, row 1, beside the photo, where the
            // Star column takes the remaining width. Each label formats its value through
            // StringFormatConverter, so a UserName of A reads "User Name: A".
            currentGrid.Children.Add(new StackLayout
            {
                Spacing = 0,
                Padding = 0,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children =
                    {
                        //User Name
                        new Label
                        {
                            // Tail truncation keeps long values on one line and ends them with an
                            // ellipsis.
                            Style = Sage.TextStyle,
                            LineBreakMode = LineBreakMode.TailTruncation,
                        }.Bind(Label.TextProperty, "UserName", BindingMode.Default, new StringFormatConverter("User Name: {0}")),

                        //CompanyName
                        new Label
                        {
                            Style = Sage.TextStyle,
                            LineBreakMode = LineBreakMode.TailTruncation,
                        }.Bind(Label.TextProperty, "CompanyName", BindingMode.Default, new StringFormatConverter("Company: {0}"))
                    }
            }, 1, 2, 1, 2);

            //View content for options
            var optionsGrid = new Grid
            {
                Padding = new Thickness(15, 15, 15, 15),
                ColumnSpacing = 15,
                RowSpacing = 15,
                BackgroundColor = Color.White,
                RowDefinitions =
                {
                    //Options header
                    new RowDefinition { Height = GridLength.Auto },
                    //Change User
                    new RowDefinition { Height = GridLength.Auto },
                    //Remove User
                    new RowDefinition { Height = GridLength.Auto },
                    //Register Device
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}, //Will hold the image
                    new ColumnDefinition {Width = new GridLength(9, GridUnitType.Star)}, //Will hold the content
                }
            };

            //Options for the options content layout
            optionsGrid.Children.Add(new Label
            {
                Text = "Options",
                Style = Sage.TitleTextStyle
            }, 0, 2, 0, 1);

            // The 1:9 star widths give the icon column one tenth of the width left after spacing,
            // for example 30 of 300. This icon and the switch row share the CanSwitchSession
            // binding, so both appear or hide together.
            optionsGrid.Children.Add(new Image
            {
                Source = ApolloImages.IconChangeUser,
                WidthRequest = ApolloImageSizes.StandardIcon,
                HeightRequest = ApolloImageSizes.StandardIcon,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
            }.Bind(Image.IsVisibleProperty, "CanSwitchSession"), 0, 1, 1, 2);

            //Option Change User
            var changeUserLayout = new StackLayout
            {
                AutomationId = "uxChangeUserLayout",
                Padding = 0,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new CaptionText
                    {
                        // StartAndExpand lets the caption take the spare width, which pushes the
                        // arrow image to the row's right end.
                        Caption = "Switch User",
                        Text = "Switch to a different user session.",
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                    }, new Image
                    {
                        Source = ApolloImages.IconActionNext,
                        WidthRequest = ApolloImageSizes.StandardIcon,
                        HeightRequest = ApolloImageSizes.StandardIcon,
                        Aspect = Aspect.AspectFit,
                        VerticalOptions = LayoutOptions.Center,
                    }
                }
            }.BouncyTapped("ChangeSessionCommand").Bind(StackLayout.IsVisibleProperty, "CanSwitchSession");
            // Column 1, row 1, next to the icon added above at 0,1,1,2.
            optionsGrid.Children.Add(changeUserLayout, 1, 2, 1, 2);

            // Unlike the switch row, the remove and register rows and their icons carry no
            // visibility binding, so they are always shown.
            optionsGrid.Children.Add(new Image
            {
                Source = ApolloImages.IconPermenantDelete,
                WidthRequest = ApolloImageSizes.StandardIcon,
                HeightRequest = ApolloImageSizes.StandardIcon,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
            }, 0, 1, 2, 3);

            //Option Remove User
            var removeUserLayout = new StackLayout
            {
                AutomationId = "uxRemoveUserLayout",
                Padding = 0,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new CaptionText
                    {
                        // The row is hooked to RemoveSessionCommand by name through BouncyTapped.
                        Caption = "Remove User",
                        Text = "Remove user session from this device.",
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                    }, new Image
                    {
                        Source = ApolloImages.IconActionNext,
                        WidthRequest = ApolloImageSizes.StandardIcon,
                        HeightRequest = ApolloImageSizes.StandardIcon,
                        Aspect = Aspect.AspectFit,
                        VerticalOptions = LayoutOptions.Center,
                    }
                }
            }.BouncyTapped("RemoveSessionCommand");
            // Uses the same row bounds, 2 to 3, as the delete icon, so the two line up.
            optionsGrid.Children.Add(removeUserLayout, 1, 2, 2, 3);

            optionsGrid.Children.Add(new Image
            {
                Source = ApolloImages.IconDevice,
                WidthRequest = ApolloImageSizes.StandardIcon,
                HeightRequest = ApolloImageSizes.StandardIcon,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
            }, 0, 1, 3, 4);

            //Option Register Device
            var registerDeviceLayout = new StackLayout
            {
                AutomationId = "uxRegisterDeviceLayout",
                Padding = 0,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new CaptionText
                    {
                        Caption = "Register Device",
                        Text = "Register this device to a different user.",
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                    }, new Image
                    {
                        Source = ApolloImages.IconActionNext,
                        WidthRequest = ApolloImageSizes.StandardIcon,
                        HeightRequest = ApolloImageSizes.StandardIcon,
                        Aspect = Aspect.AspectFit,
                        VerticalOptions = LayoutOptions.Center,
                    }
                }
            }.BouncyTapped("RegisterDeviceCommand");
            // Row 3, matching the device icon at 0,1,3,4.
            optionsGrid.Children.Add(registerDeviceLayout, 1, 2, 3, 4);

            // The ScrollView lets both cards scroll when they are taller than the screen, and
            // FillAndExpand stretches it across the page width.
            Content = new ScrollView
            {
                AutomationId = "uxScrollView",
                //Content for session view   
                Content = new StackLayout
                {
                    Padding = new Thickness(5, 5, 5, 5),
                    Spacing = 10,
                    Children =
                    {
                        currentGrid,
                        optionsGrid,
                    }
                },
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            // Hides the whole current-profile card, header included, when HasActiveSession is
            // false, which leaves only the options card visible.
            currentGrid.SetBinding(VisualElement.IsVisibleProperty, "HasActiveSession");
        }

        /// <summary>
        /// Shows operationMessage under a fixed Success title with an OK button; the returned task
        /// completes when the user dismisses the alert.
        /// </summary>
        public async System.Threading.Tasks.Task OnViewModelOperationSucceeded(string operationName, string operationMessage, params object[] operationArguments)
        {
            await this.DisplayAlert("Success", operationMessage, "OK");
        }
    }
}

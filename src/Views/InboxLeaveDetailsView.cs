/*
 * Builds a page from which an approver reviews one leave request and acts on it. The page shows
 * who applied, the leave type, the dates, the reason and comment, the units to be deducted against
 * the units available, the attachments, an approver comment box and Approve, Reject and Resubmit
 * buttons. Nearly every value and button binds by property name to the page's BindingContext, so
 * that object must expose those names. Attachment buttons are not bound; Init creates them, so it
 * must run after the BindingContext has been set to an InboxLeaveDetailsViewModel. Success
 * callbacks from the view model appear as a plain alert.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MivoTro.Controls;
using MivoTro.Controls.ApolloStyle;
using MivoTro.Converters;
using MivoTro.Enums;
using MivoTro.ExtensionMethods;
using MivoTro.ViewModels;
using Xamarin.Forms;
using static MivoTro.Sage;

namespace MivoTro.Views
{
    /// <summary>
    /// Implements the success-listener interface so the view model's operation results can be shown
    /// to the user as an alert.
    /// </summary>
    public class InboxLeaveDetailsView : BasePage, IViewModelOperationSucceededListener
    {
        /// <summary>
        /// Assigned in Init, and only when the BindingContext is an InboxLeaveDetailsViewModel;
        /// otherwise it stays null.
        /// </summary>
        private InboxLeaveDetailsViewModel _viewModel;

        /// <summary>
        /// Captured by an assignment inside the attachments layout initializer, so Init can add
        /// buttons to it after construction.
        /// </summary>
        private FlowLayout uxAttachments;
        public InboxLeaveDetailsView()
        {
            // Shows the employee, the leave type and the date range; long values are cut at the
            // end.
            var header = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Padding = 10,
                Spacing = 20,
                Children =
                {
                    new Image{HeightRequest = 50, WidthRequest = 50, Aspect = Aspect.AspectFit, Source = ApolloImages.IconEmployees, VerticalOptions = LayoutOptions.Center},
                    new StackLayout
                    {
                        Children =
                        {
                            new Label{Style = ControlLargeLabelStyle, FontAttributes = FontAttributes.Bold, LineBreakMode = LineBreakMode.TailTruncation}.Bind(Label.TextProperty, "EmployeeDescription"),
                            new Label{Style = ControlLargeLabelStyle, FontAttributes = FontAttributes.Bold, LineBreakMode = LineBreakMode.TailTruncation}.Bind(Label.TextProperty, "LeaveType"),
                            new StackLayout
                            {
                                Orientation = StackOrientation.Horizontal,
                                Children =
                                {
                                    new Image{WidthRequest = 15, HeightRequest = 15, Aspect = Aspect.AspectFit, Source = ApolloImages.IconCalendar, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center},
                                    new Label{Style = TextStyle, FontAttributes = FontAttributes.Bold, LineBreakMode = LineBreakMode.TailTruncation}.Bind(Label.TextProperty, "DateRange")
                                }
                            }
                        }
                    }
                }
            };

            // Uses three columns (star, auto, star) and two rows, with labels on the left and
            // right and units under each. Children without a position go to cell 0,0; the
            // three-number form is column then row, and the four-number form is left, right, top,
            // bottom. So {1, 2, 0, 2} places the 1-wide BoxView in the Auto middle column across
            // both rows as a divider. Each amount is followed by a second label bound to
            // EntitlementUnit.
            var leaveDetails = new Grid
            {
                BackgroundColor = Color.White,
                Padding = 0,
                ColumnSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = GridLength.Star},
                    new ColumnDefinition {Width = GridLength.Auto},
                    new ColumnDefinition {Width = GridLength.Star}
                },
                RowDefinitions =
                {
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto}
                },
                HorizontalOptions = LayoutOptions.Fill,
                Children =
                {
                    new Label {HorizontalOptions = LayoutOptions.Center, Text = "To be deducted", Style = TextStyle},
                    {new StackLayout {Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center, Children = {new Label {Style = TextStyle, FontAttributes = FontAttributes.Bold, TextColor = ApolloColors.SecondaryBlue}.Bind(Label.TextProperty, "UnitsTaken"), new Label {Style = TextStyle, FontAttributes = FontAttributes.Bold}.Bind(Label.TextProperty, "EntitlementUnit")}}, 0, 1},
                    {new Label {HorizontalOptions = LayoutOptions.Center, Text = "Available", Style = TextStyle}, 2, 0},
                    {new BoxView {BackgroundColor = ApolloColors.PrimaryLightGray, WidthRequest = 1, VerticalOptions = LayoutOptions.FillAndExpand}, 1, 2, 0, 2},
                    {new StackLayout {Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center, Children = {new Label {Style = TextStyle, FontAttributes = FontAttributes.Bold, TextColor = ApolloColors.SecondaryBlue}.Bind(Label.TextProperty, "UnitsAvailable"), new Label {Style = TextStyle, FontAttributes = FontAttributes.Bold}.Bind(Label.TextProperty, "EntitlementUnit")}}, 2, 1}
                }
            };

            // Holds the "Attachments" title, a Yes/No status label driven by HasAttachment, and
            // the FlowLayout that Init fills with one button per attachment.
            var attachments = new StackLayout
            {
                Padding = new Thickness(15, 15, 15, 15),
                Spacing = 10,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    new StackLayout
                    {
                        // FillAndExpand here, and on the title label, takes up the free width, so
                        // the status label set to End sits at the right edge.
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            new Label{Text="Attachments", Style = TitleTextStyle, HorizontalOptions = LayoutOptions.FillAndExpand},
                            new Label{Style = TextStyle, TextColor = ApolloColors.SecondaryBlue, HorizontalOptions = LayoutOptions.End, AutomationId = "uxHasAttachments"}.Bind(Label.TextProperty, "HasAttachment", converter: BooleanConverter.ToObject("Yes", "No")).Bind(IsVisibleProperty, "HasAttachment", converter: BooleanConverter.InvertValue())
                        }
                    },
                    (uxAttachments = new FlowLayout())
                }
            };

            // Shows the reason and applicant comment, then a separator, then the
            // deducted/available grid. The info icon calls the MoreInfoCommand binding when
            // tapped.
            var leaveInformation = new StackLayout
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(15, 15, 15, 15),
                Spacing = 15,
                Children =
                {
                    new StackLayout{ Padding = 0,
                                     Orientation = StackOrientation.Horizontal,
                                     Children =
                                         {
                                             new Label{Text = "Leave Details", Style = TitleTextStyle, HorizontalOptions = LayoutOptions.FillAndExpand},
                                             new Image{Source = ApolloImages.IconInfo,
                                                   HeightRequest = ApolloImageSizes.SmallButtonIcon,
                                                   WidthRequest = 40,
                                                   Aspect = Aspect.AspectFit
                                                  }.BouncyTapped("MoreInfoCommand")
                                         }
                        },
                        new CaptionText{Caption = "Reason", Reverse = true}.Bind(CaptionText.TextProperty, "LeaveReason"),
                        new CaptionText{Caption = "Comment", Reverse = true}.Bind(CaptionText.TextProperty, "ApplicantComment"),
                        new BoxView{HeightRequest = 1,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    BackgroundColor = ApolloColors.PrimaryLightGray,
                                    Margin = new Thickness(15,0)},
                    leaveDetails
                }
            };

            // Declared outside the initializer so the assignment inside it can capture the Editor
            // for the iOS tweak after the layout is built.
            Editor uxComments;
            // Stacks, from top to bottom: the header, leave information, attachments, approver
            // comment and the button row. EndAndExpand on the button row takes the leftover height
            // above it, so on short content the buttons sit low on the page. The Resubmit button
            // shows only while CanResubmit is true.
            var innerLayout = new StackLayout
            {
                Padding = new Thickness(5, 5, 5, 5),
                Spacing = 10,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
				{
                    header,
                    leaveInformation,
                    attachments,
					new StackLayout {
						BackgroundColor = Color.White,
						Padding = new Thickness(15,15,15,15),
						Spacing = 15,
						Children = {
							new Label{Text="Approver's Comment", Style = TitleTextStyle},
                            (uxComments = new Editor{HeightRequest = 60, TextColor = ApolloColors.PrimaryBrightGreen, FontSize = ApolloFontSizes.Normal, AutomationId = "uxComments", HorizontalOptions = LayoutOptions.FillAndExpand}).Bind(Editor.TextProperty, "InboxComments")
						}
					},
					new StackLayout
					{
						Orientation = StackOrientation.Horizontal,
						VerticalOptions = LayoutOptions.EndAndExpand,
						Children =
						{
							new ExtendedButton{Text = "Approve", Style=ButtonStyle, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.End, AutomationId = "uxApprove"}.Bind(Button.CommandProperty, "ApproveCommand"),
							new ExtendedButton{Text = "Reject", Style=ButtonStyle, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.End, AutomationId = "uxReject"}.Bind(Button.CommandProperty, "RejectCommand"),
							new ExtendedButton{Text = "Resubmit", Style=ButtonStyle, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.End, AutomationId = "uxResubmit"}.Bind(Button.CommandProperty, "ResubmitCommand").Bind(IsVisibleProperty, "CanResubmit")
						}
					}
				}
            };

            // The ScrollView wraps the whole layout, so tall content such as many attachments can
            // still be scrolled to the buttons.
            Content = (new ScrollView { Content = innerLayout });

            // Only iOS gets the light gray Editor background; other platforms keep their default.
            if (Device.RuntimePlatform == Device.iOS)
            {
                uxComments.BackgroundColor = ApolloColors.PrimaryLightGray;
            }
        }

        /// <summary>
        /// Runs the base initialisation first, then builds attachment buttons from the view model.
        /// If the BindingContext is not an InboxLeaveDetailsViewModel, nothing is added and
        /// _viewModel is left as it was. The FlowLayout is not cleared first, so each call adds
        /// another button for every entry.
        /// </summary>
        public override void Init()
        {
            base.Init();
            var vm = BindingContext as InboxLeaveDetailsViewModel;
            if (vm != null)
            {
                _viewModel = vm;
                // Iterates over a copied list of keys rather than over the live dictionary view,
                // then looks up each value by key.
                foreach (var item in _viewModel.Attachments.Keys.ToList())
                {
                    var attachementButton = new AttachmentButton(_viewModel.Attachments[item]);
                    uxAttachments.Children.Add(attachementButton);
                }
            }
        }

        /// <summary>
        /// Uses the operation name as the alert title, falling back to "Success" when it is null or
        /// empty. For example, ("", "Leave approved") shows the title "Success" and the message
        /// "Leave approved".
        /// </summary>
        public async Task OnViewModelOperationSucceeded(string operationName, string operationMessage, params object[] operationArguments)
        {
            await DisplayAlert(string.IsNullOrEmpty(operationName) ? "Success" : operationName, operationMessage, "OK");
        }

        /// <summary>
        /// A styled button for one attachment; its text, command and color come from the
        /// attachment's view model, not the page.
        /// </summary>
        private class AttachmentButton : ExtendedButton
        {
            public AttachmentButton(InboxLeaveDetailsViewModel.InboxLeaveAttachmentViewModel attachment)
            {
                AutomationId = "AttachmentButton";
                // Gray is only the starting color; the ColorStatus binding below replaces it once
                // it resolves.
                BackgroundColor = Color.Gray;
                FontSize = 10;
                TextColor = Color.White;
                HeightRequest = 35;
                MaxWidth = 250;
                TruncateMode = TextVisualTruncateMode.Middle;
                VerticalOptions = LayoutOptions.Center;
                Margin = 1;

                this.Bind(TextProperty, "DocumentName");
                this.Bind(CommandProperty, "ActionCommand");
                this.Bind(BackgroundColorProperty, "ColorStatus");

                // Setting the context explicitly means the three bindings above resolve against
                // this attachment, not against the page's BindingContext inherited through the
                // layout.
                BindingContext = attachment;
            }
        }
    }
}

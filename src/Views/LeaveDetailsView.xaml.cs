/*
 * Shows one leave request as a page built entirely in code: a scrolling two-column grid with a
 * status banner, captions for the request's fields, a flowing row of attachment buttons and a
 * resubmit button. The constructor builds the controls and attaches bindings by property path, so
 * their values come from whatever binding context the page is later given. Init must run once the
 * ViewModel property holds a LeaveDetailsViewModel. It subscribes to the attachment container's
 * added and removed events and then creates a button for each attachment already present. A
 * dictionary keyed by document id connects each attachment to its button so that a removal event
 * can find the right child, and clicking a button asks the view model to open that document.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MivoTro.EventArguments;
using MivoTro.Models;
using MivoTro.ViewModels;
using MivoTro.Controls;
using MivoTro.Controls.ApolloStyle;
using System.Threading.Tasks;
using MivoTro.Enums;
using static MivoTro.Sage;

namespace MivoTro.Views
{
    /// <summary>
    /// As an IViewModelOperationSucceededListener, the page turns a view model's success report
    /// into a modal alert.
    /// </summary>
    public class LeaveDetailsView : BasePage, IViewModelOperationSucceededListener
    {
        /// <summary>
        /// This is null until Init runs, and AttachmentButton reaches it through its parent when
        /// clicked.
        /// </summary>
        private LeaveDetailsViewModel _viewModel;
        /// <summary>
        /// Each document id maps to the one button showing it; adding a second button for the same
        /// id throws from Dictionary.Add.
        /// </summary>
        private Dictionary<string, AttachmentButton> _attachmentButtonLut;
        /// <summary>
        /// This is assigned inside the constructor's object initializer, so it exists before Init
        /// adds any buttons to it.
        /// </summary>
        private FlowLayout uxAttachments;

        public async  Task OnViewModelOperationSucceeded(string operationName, string operationMessage, params object[] operationArguments)
        {
            // When operationName is null or empty, "Success" becomes the alert title, and the
            // alert is awaited until the user taps OK.
            await DisplayAlert(string.IsNullOrEmpty(operationName) ? "Success" : operationName, operationMessage, "OK");
        }

        public LeaveDetailsView()
        {
            _attachmentButtonLut = new Dictionary<string, AttachmentButton>();
            StackLayout statusLayout;
            Label statusLabel;
            Image warningImage, errorImage;
            CaptionText referenceNumberCaption, leaveTypeCaption, leaveReasonCaption, fromCaption, toCaption, unitsTakenCaption, commentsCaption;
            Button resubmitButton;

            // The grid has nine rows: eight Auto rows and a final Star row that takes the leftover
            // height, so the resubmit button with EndAndExpand sits at the bottom. Children given
            // four numbers use left, right, top and bottom, so 0, 2, 0, 1 spans both columns of
            // row 0. From and To use the two-number form of column and row, which places them side
            // by side in row 4.
            Content = new ScrollView
            {
                Padding = new Thickness(5, 5, 5, 5),
                Content = new Grid
                {
                    Padding = new Thickness(15, 15, 15, 15),
                    ColumnSpacing = 15,
                    RowSpacing = 15,
                    BackgroundColor = Color.White,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    RowDefinitions =
                    {
                        new RowDefinition {Height = GridLength.Auto},
                        new RowDefinition {Height = GridLength.Auto},
                        new RowDefinition {Height = GridLength.Auto},
                        new RowDefinition {Height = GridLength.Auto},
                        new RowDefinition {Height = GridLength.Auto},
                        new RowDefinition {Height = GridLength.Auto},
                        new RowDefinition {Height = GridLength.Auto},
                        new RowDefinition {Height = GridLength.Auto},
                        new RowDefinition {Height = GridLength.Star}
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star)},
                        new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star)}
                    },
                    Children =
                    {
                        {
                            (statusLayout = new StackLayout
                            {
                                Orientation=StackOrientation.Horizontal,
                                Padding=10,
                                Spacing=10,
                                Children=
                                {
                                    (warningImage = new Image
                                    {
                                        HeightRequest = ApolloImageSizes.StandardIcon,
                                        WidthRequest = ApolloImageSizes.StandardIcon,
                                        Aspect = Aspect.AspectFit,
                                        Source = ApolloImages.IconStatusWarning,
                                        VerticalOptions = LayoutOptions.CenterAndExpand
                                    }),
                                    (errorImage = new Image
                                    {
                                        HeightRequest = ApolloImageSizes.StandardIcon,
                                        WidthRequest = ApolloImageSizes.StandardIcon,
                                        Aspect = Aspect.AspectFit,
                                        Source = ApolloImages.IconStatusError,
                                        VerticalOptions = LayoutOptions.CenterAndExpand
                                    }),
                                    (statusLabel = new Label
                                    {
                                        Style=FloatingTextStyle,
                                        TextColor = Color.Black,
                                        LineBreakMode = LineBreakMode.WordWrap,
                                        VerticalOptions = LayoutOptions.CenterAndExpand
                                    })
                                }
                            }), 0, 2, 0, 1
                        },
                        {
                            (referenceNumberCaption = new CaptionText
                            {
                                Caption = "Ref#",
                                Reverse = true
                            }), 0, 2, 1, 2
                        },
                        {
                            (leaveTypeCaption = new CaptionText
                            {
                                Caption=  "Leave Type",
                                Reverse = true
                            }), 0, 2, 2, 3
                        },
                        {
                            (leaveReasonCaption = new CaptionText
                            {
                                Caption=  "Leave Reason",
                                Reverse = true
                            }), 0, 2, 3, 4
                        },
                        {
                            (fromCaption = new CaptionText
                            {
                                Caption = "From",
                                Reverse = true
                            }), 0, 4
                        },
                        {
                            (toCaption = new CaptionText
                            {
                                Caption = "To",
                                Reverse = true
                            }), 1, 4
                        },
                        {
                            (unitsTakenCaption = new CaptionText
                            {
                                Caption=  "Units Taken",
                                Reverse = true
                            }), 0, 2, 5, 6
                        },
                        {
                            (commentsCaption = new CaptionText
                            {
                                Caption=  "Comments",
                                Reverse = true
                            }), 0, 2, 6, 7
                        },
                        {
                            new StackLayout
                            {
                                Spacing=0,
                                Children=
                                {
                                    new Label{Text="Attachment",Style=FloatingTextStyle},
                                    (uxAttachments = new FlowLayout())
                                }
                            }, 0, 2, 7, 8
                        },
                        {
                            (resubmitButton = new ExtendedButton
                            {
                                VerticalOptions=LayoutOptions.EndAndExpand,
                                HorizontalOptions=LayoutOptions.Center,
                                Text="Ignore Warning(s) And Submit",
                                Style=ButtonStyle,
                                AutomationId="uxResubmit"
                            }), 0, 2, 8, 9
                        }
                    }
                }
            };

            // Each path is resolved against the page's binding context when it is set.
            // "Leave.Description", for example, reads the Leave property and then its Description.
            leaveTypeCaption.SetBinding(CaptionText.TextProperty, "Leave.Description");
            referenceNumberCaption.SetBinding(CaptionText.TextProperty, "Leave.ReferenceNumber");
            // Here the format string renders the date as a two-digit day, an abbreviated month
            // name and a four-digit year.
            fromCaption.SetBinding(CaptionText.TextProperty, "Leave.StartDate", stringFormat: "{0:dd MMM yyyy}");
            toCaption.SetBinding(CaptionText.TextProperty, "Leave.EndDate", stringFormat: "{0:dd MMM yyyy}");
            leaveReasonCaption.SetBinding(CaptionText.TextProperty, "LeaveTypeReason");
            unitsTakenCaption.SetBinding(CaptionText.TextProperty, "UnitsTakenDisplay");
            commentsCaption.SetBinding(CaptionText.TextProperty, "Leave.Comments");
            // The banner's visibility and each icon are bound to separate flags, so whether the
            // warning icon, the error icon, both or neither appear depends only on the view
            // model's values.
            statusLayout.SetBinding(VisualElement.IsVisibleProperty, "StatusIsVisible");
            warningImage.SetBinding(VisualElement.IsVisibleProperty, "StatusWarning");
            errorImage.SetBinding(VisualElement.IsVisibleProperty, "StatusError");
            statusLabel.SetBinding(Label.TextProperty, "StatusDescription");
            // Binding a command lets the command's CanExecute decide whether the button is
            // enabled.
            resubmitButton.SetBinding(Button.CommandProperty, "ReSubmitCommand");
            statusLayout.SetBinding(VisualElement.BackgroundColorProperty, "StatusBackgroundColor");
        }

        public override void Init()
        {
            // Because of the as cast, any other view model type yields null, and the next line
            // would then throw a NullReferenceException.
            _viewModel = ViewModel as LeaveDetailsViewModel;
            // Handlers are attached before the existing attachments are listed. Calling Init a
            // second time would add duplicate handlers and re-add existing ids, which makes
            // AddAttachmentButton throw.
            _viewModel.AttachmentContainer.AttachmentAdded += ViewModel_AttachmentAdded;
            _viewModel.AttachmentContainer.AttachmentRemoved += ViewModel_AttachmentRemoved;
            foreach (LeaveAttachment attachment in _viewModel.AttachmentContainer.Attachments)
            {
                AddAttachmentButton(attachment);
            }
        }

        void ViewModel_AttachmentAdded(object sender, LeaveAttachmentEventArgs e)
        {
            // The button is created from the attachment carried in the event arguments, the same
            // path Init uses for existing attachments.
            AddAttachmentButton(e.Attachment);
        }

        void ViewModel_AttachmentRemoved(object sender, LeaveAttachmentEventArgs e)
        {
            // This forwards the event's attachment; its DocumentId is the only value used to find
            // the button.
            RemoveAttachmentButton(e.Attachment);
        }

        void AddAttachmentButton(LeaveAttachment attachment)
        {
            AttachmentButton button = new AttachmentButton(this, attachment);
            // The dictionary entry is added before the button is shown, so a duplicate id throws
            // here and the button never reaches the layout.
            _attachmentButtonLut.Add(attachment.DocumentId, button);
            uxAttachments.Children.Add(button);

        }

        void RemoveAttachmentButton(LeaveAttachment attachment)
        {
            // Ids without a button are ignored, so a removal event for an unknown attachment does
            // nothing.
            if (_attachmentButtonLut.ContainsKey(attachment.DocumentId))
            {
                // The stored instance is needed here because the layout removes children by
                // reference. Only after that is the dictionary entry dropped.
                uxAttachments.Children.Remove(_attachmentButtonLut[attachment.DocumentId]);
                _attachmentButtonLut.Remove(attachment.DocumentId);
            }
        }

        /// <summary>
        /// As a nested class, the button can read the parent page's private view model field.
        /// </summary>
        private class AttachmentButton : ExtendedButton
        {
            private readonly LeaveDetailsView _parent;
            /// <summary>
            /// Only the document id is kept; the attachment object itself survives only as the
            /// binding context set in the constructor.
            /// </summary>
            private readonly string _attachmentDocumentId;

            public AttachmentButton(LeaveDetailsView parent, LeaveAttachment attachment)
            {
               _parent = parent;
                _attachmentDocumentId = attachment.DocumentId;
                this.BackgroundColor = Color.Gray;
                this.FontSize = 10;
                this.TextColor = Color.White;
                this.HeightRequest = 35;
                // Together with middle truncation, this cap makes long names shorten in the middle
                // instead of widening the button.
                this.MaxWidth = 250;
                this.Margin = new Thickness(1);
                this.TruncateMode = TextVisualTruncateMode.Middle;
                this.VerticalOptions = LayoutOptions.Center;
                this.Clicked += AttachmentButton_Clicked;
                // The text comes from the attachment's DocumentName once the binding context on
                // the next line is set.
                this.SetBinding(Button.TextProperty, "DocumentName");
                this.BindingContext = attachment;
            }

            void AttachmentButton_Clicked(object sender, EventArgs e)
            {
                // This only works after Init has set _viewModel; the id given is the one captured
                // when the button was created.
                _parent._viewModel.AttachmentView(_attachmentDocumentId);
            }
            
        }
    }
}

/*
 * Builds a Xamarin.Forms page for entering a leave application. The page holds a status box, leave
 * type and reason pickers, a from/to date pair, a units entry, an attachments strip, a comments
 * editor and Draft/Submit buttons, all inside a pull-to-refresh scroll view. The constructor
 * creates the controls and binds them by property name to a LeaveApplicationViewModel, whose
 * instance is captured only later, in Init. Init wires taps, combo refresh events and the view
 * model's attachment container events, then creates a button for each existing attachment.
 * Attachment buttons are kept in a lookup keyed by document id, so that add and remove events keep
 * the strip in step with the container, and Dispose undoes Init's subscriptions.
 */
using MivoTro.Controls;
using MivoTro.Controls.ApolloStyle;
using MivoTro.Controls.Stackem;
using MivoTro.EventArguments;
using MivoTro.Interfaces;
using MivoTro.Models;
using MivoTro.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using StyleManager = MivoTro.Sage;

namespace MivoTro.Views
{
    /// <summary>
    /// Implements the listener used to report successful operations and the chooser used to pick
    /// one of several string options, both through the page's own dialogs.
    /// </summary>
    public class LeaveApplicationView : BasePage, IViewModelOperationSucceededListener, ISelectionChooser
    {
        /// <summary>
        /// Supplies the document picker that is opened when the new-attachment icon is tapped.
        /// </summary>
        private IDocumentSelector _documentSelector;
        /// <summary>
        /// Cast from ViewModel in Init and null until then, so nothing that dereferences it may run
        /// before Init.
        /// </summary>
        private LeaveApplicationViewModel _viewModel;
        private StackLayout uxMainLayout;
        private NumericEntryStackem uxUnitsTaken;
        private DatePickerStackem uxStartDate;
        private DatePickerStackem uxEndDate;
        private ComboBox uxLeaveTypeComboBox;
        private ComboBox uxLeaveReasonComboBox;
        private Label uxLeaveUnitDescription;
        private Button uxSubmitButton;
        private Button uxDraftButton;
        private Editor uxCommentTextEditor;
        private Grid uxGrid;
        private Image uxImage;
        private PullToRefreshLayout uxRefreshLayout;
        private StackLayout uxStatusLayout;
        private Label uxStatusDetails;
        private Image uxStatusWarning;
        private Image uxStatusError;
        private FlowLayout uxAttachments;
        private TapGestureRecognizer attachmentTapped;
        /// <summary>
        /// Maps each attachment's DocumentId to the button shown for it, so a removal event can
        /// find the exact button to take out of uxAttachments. Ids must be unique, because
        /// Dictionary.Add throws on a repeated key.
        /// </summary>
        private Dictionary<string, AttachmentButton> _attachmentButtonLut = new Dictionary<string, AttachmentButton>();

        /// <summary>
        /// Only builds and binds controls here; handlers that need the view model instance are
        /// attached in Init.
        /// </summary>
        public LeaveApplicationView(IDocumentSelector documentSelector)
        {
            _documentSelector = documentSelector;

            // A single auto-height row with two equal star columns, so the From and To pickers
            // each take half the width.
            uxGrid = new Grid
            {
                RowSpacing = 5d,
                ColumnSpacing = 10d,
                RowDefinitions = { new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) } },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)}
                }
            };

            // Children.Add(view, column, row) puts From in column 0 and To in column 1 of row 0.
            uxGrid.Children.Add(uxStartDate = new DatePickerStackem() { Caption = "From", AutomationId = nameof(uxStartDate) }, 0, 0);
            uxGrid.Children.Add(uxEndDate = new DatePickerStackem() { Caption = "To", AutomationId = nameof(uxEndDate) }, 1, 0);

            uxMainLayout = new StackLayout
            {
                Padding = new Thickness(15d, 15d, 15d, 15d),
                BackgroundColor = Color.White,
                Spacing = 20d,
                Children = {
                    // This StackLayout is the Status Box
                    new StackLayout
                    {
                        // Horizontal status box holding a warning icon, an error icon and wrapping
                        // text. Its visibility, its background and which icon shows are all driven
                        // by the bindings set further down.
                        Orientation = StackOrientation.Horizontal,
                        Padding = 10,
                        Spacing = 10,
                        Children =
                        {
                            (uxStatusWarning = new Image
                            {
                                HeightRequest = ApolloImageSizes.StandardIcon,
                                WidthRequest = ApolloImageSizes.StandardIcon,
                                Aspect = Aspect.AspectFit,
                                Source = ApolloImages.IconStatusWarning,
                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                AutomationId = nameof(uxStatusWarning)
                            }),
                            (uxStatusError = new Image
                            {
                                HeightRequest = ApolloImageSizes.StandardIcon,
                                WidthRequest = ApolloImageSizes.StandardIcon,
                                Aspect = Aspect.AspectFit,
                                Source = ApolloImages.IconStatusError,
                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                AutomationId = nameof(uxStatusError)
                            }),
                            (uxStatusDetails = new Label
                            {
                                Style = StyleManager.FloatingTextStyle,
                                TextColor = Color.Black,
                                LineBreakMode = LineBreakMode.WordWrap,
                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                AutomationId = nameof(uxStatusDetails)
                            })
                        },
                    }.Assign(out uxStatusLayout),

                    (uxLeaveTypeComboBox = new ComboBox
                    {
                        ListingTemplate = new DataTemplate(typeof(LeaveTypeCell)),
                        DisplayValueName = @"LongDescription",
                        PlaceHolderText = @"< Select Leave Type >",
                        SelectorTitle = @"Select Leave Type",
                        IsSearchBarVisible = false,
                        ValueAutomationId = nameof(uxLeaveTypeComboBox)
                    }),
                    (uxLeaveReasonComboBox = new ComboBox
                    {
                        ListingTemplate = new DataTemplate(typeof(LeaveTypeReasonCell)),
                        DisplayValueName = @"Description",
                        PlaceHolderText = @"< Select Leave Reason >",
                        SelectorTitle = @"Select Leave Reason",
                        IsSearchBarVisible = false,
                        ValueAutomationId = nameof(uxLeaveReasonComboBox)
                    }),
                    uxGrid,

                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Padding = 0,
                        Spacing = 0,
                        Children =
                        {
                            (uxUnitsTaken = new NumericEntryStackem(hasUnitsDescription: false)
                            {
                                Padding = 0,
                                Caption = @"I am taking ",
                                MinValue = 0m,
                                DefaultValue = 0m,
                                DecimalPlaces = 2,
                                EntryAutomationId = nameof(uxUnitsTaken)
                            }),
                            (uxLeaveUnitDescription = new Label
                            {
                                FontSize = ApolloFontSizes.Normal,
                                VerticalTextAlignment = TextAlignment.Center,
                                AutomationId = nameof(uxLeaveUnitDescription)
                            })
                        }
                    },

                    new Grid().Assign(out Grid attachmentsGrid)
                    .Also(
                        assign: grid => {
                            // The star column holds the flowing attachment buttons and takes
                            // whatever width the icon column leaves.
                            grid.ColumnDefinitions.Add(
                                new ColumnDefinition()
                                {
                                    Width = GridLength.Star
                                }
                            );
                            // The auto column sizes itself to the 40-unit new-attachment icon
                            // placed at column 1.
                            grid.ColumnDefinitions.Add(
                                new ColumnDefinition()
                                {
                                    Width = GridLength.Auto
                                }
                            );
                            // One auto row, so the grid grows as the flow layout wraps buttons
                            // onto more lines.
                            grid.RowDefinitions.Add(
                                new RowDefinition()
                                {
                                    Height = GridLength.Auto
                                }
                            );

                            grid.VerticalOptions = LayoutOptions.Center;
                            grid.HorizontalOptions = LayoutOptions.Fill;
                        }
                    ),

                    new StackLayout
                    {
                        Children =
                        {
                            new Label { Text = @"Comments", Style = StyleManager.TextStyle },
                            (uxCommentTextEditor = new Editor
                            {
                                HeightRequest = 60d,
                                TextColor = ApolloColors.PrimaryBrightGreen,
                                FontSize = ApolloFontSizes.Normal,
                                AutomationId = nameof(uxCommentTextEditor)
                            })
                        }
                    },
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        VerticalOptions = LayoutOptions.EndAndExpand,
                        HorizontalOptions = LayoutOptions.Center,
                        Children =
                        {
                            (uxDraftButton = new ExtendedButton
                            {
                                Text = @"Draft",
                                Style = StyleManager.ButtonStyle,
                                BackgroundColor = Color.Gray,
                                AutomationId = nameof(uxDraftButton)
                            }),
                            (uxSubmitButton = new ExtendedButton
                            {
                                Text = @"Submit Leave Application",
                                Style = StyleManager.ButtonStyle,
                                AutomationId = nameof(uxSubmitButton)
                            })
                        }
                    }
                }
            };

            // The fully qualified name fixes which FlowLayout type is created; it fills the star
            // column at row 0.
            attachmentsGrid.Children.Add(uxAttachments = new global::MivoTro.Controls.FlowLayout() { }, 0, 0);
            // The add icon sits at column 1, aligned to the end, and is shown only while the view
            // model's CanAttachDocument allows it.
            attachmentsGrid.Children.Add(uxImage = new Image
            {
                BackgroundColor = Color.Transparent,
                Source = ApolloImages.IconNewAttachment,
                HorizontalOptions = LayoutOptions.End,
                HeightRequest = 40d,
                WidthRequest = 40d,
                AutomationId = nameof(uxImage)
            }, 1, 0);

            // The scroll view sits inside the pull-to-refresh layout, so pulling down triggers the
            // bound RefreshCommand and the spinner follows IsLoading.
            uxRefreshLayout = new PullToRefreshLayout()
            {
                IsPullToRefreshEnabled = true,
                Content = new ScrollView
                {
                    Padding = new Thickness(5, 5, 5, 5),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Content = uxMainLayout
                }
            };

            // On iOS the editor gets a light gray background set in code; other platforms keep
            // their default.
            if (Device.RuntimePlatform == Device.iOS)
            {
                uxCommentTextEditor.BackgroundColor = ApolloColors.PrimaryLightGray;
            }

            Content = uxRefreshLayout;

            // Binding paths here are plain property names. nameof only reads the member name and
            // never evaluates _viewModel, so these calls are valid while the field is still null.
            // Values arrive once the page's binding context exposes these properties.
            uxStatusLayout.SetBinding(StackLayout.IsVisibleProperty, nameof(_viewModel.StatusIsVisible));
            uxStatusLayout.SetBinding(StackLayout.BackgroundColorProperty, nameof(_viewModel.StatusBackgroundColor));
            uxStatusWarning.SetBinding(Image.IsVisibleProperty, nameof(_viewModel.StatusWarning));
            uxStatusError.SetBinding(Image.IsVisibleProperty, nameof(_viewModel.StatusError));
            uxStatusDetails.SetBinding(Label.TextProperty, nameof(_viewModel.StatusDescription));
            uxLeaveTypeComboBox.SetBinding(ComboBox.ListingSourceProperty, nameof(_viewModel.LeaveTypesAndBalances));
            uxLeaveTypeComboBox.SetBinding(ComboBox.SelectedItemProperty, nameof(_viewModel.SelectedLeaveType));
            // Binds DisplayValueName to the value found at this nested path instead of a fixed
            // name, so the literal set in the initializer holds only until the binding supplies a
            // value.
            uxLeaveTypeComboBox.SetBinding(ComboBox.DisplayValueNameProperty, @"SelectedLeaveType.LongDescription");
            uxLeaveTypeComboBox.SetBinding(ComboBox.IsComboListRefreshingProperty, nameof(_viewModel.IsLeaveTypeListRefreshing));
            // The reason picker is shown only while DisplayLeaveReason is true; its list,
            // selection and refresh spinner follow the view model like the type picker.
            uxLeaveReasonComboBox.SetBinding(VisualElement.IsVisibleProperty, nameof(_viewModel.DisplayLeaveReason));
            uxLeaveReasonComboBox.SetBinding(ComboBox.ListingSourceProperty, nameof(_viewModel.LeaveTypeReasons));
            uxLeaveReasonComboBox.SetBinding(ComboBox.SelectedItemProperty, nameof(_viewModel.SelectedLeaveTypeReason));
            uxLeaveReasonComboBox.SetBinding(ComboBox.DisplayValueNameProperty, @"SelectedLeaveTypeReason.Description");
            uxLeaveReasonComboBox.SetBinding(ComboBox.IsComboListRefreshingProperty, nameof(_viewModel.IsLeaveReasonListRefreshing));
            // Both dates are bound to the view model; no ordering between From and To is enforced
            // in this page.
            uxStartDate.SetBinding(DatePickerStackem.ValueProperty, nameof(_viewModel.StartDate));
            uxEndDate.SetBinding(DatePickerStackem.ValueProperty, nameof(_viewModel.EndDate));
            // MinValue 0 and two decimal places are fixed in the initializer; only the current
            // value and the upper limit come from the view model.
            uxUnitsTaken.SetBinding(NumericEntryStackem.ValueProperty, nameof(_viewModel.UnitsTaken));
            uxUnitsTaken.SetBinding(NumericEntryStackem.MaxValueProperty, nameof(_viewModel.UnitsTakenMaxValue));
            uxLeaveUnitDescription.SetBinding(Label.TextProperty, nameof(_viewModel.UnitsDescription));
            uxCommentTextEditor.SetBinding(Editor.TextProperty, nameof(_viewModel.Comments));
            uxImage.SetBinding(IsVisibleProperty, nameof(_viewModel.CanAttachDocument));
            // Submit and Draft run commands exposed by the view model, and Submit is also enabled
            // or disabled through SubmitIsEnabled.
            uxSubmitButton.SetBinding(Button.CommandProperty, nameof(_viewModel.SubmitCommand));
            uxSubmitButton.SetBinding(IsEnabledProperty, nameof(_viewModel.SubmitIsEnabled));
            uxDraftButton.SetBinding(Button.CommandProperty, nameof(_viewModel.SaveDraftCommand));
            uxRefreshLayout.SetBinding(PullToRefreshLayout.IsRefreshingProperty, nameof(_viewModel.IsLoading));
            uxRefreshLayout.SetBinding(PullToRefreshLayout.RefreshCommandProperty, nameof(_viewModel.RefreshCommand));

            this.Style = StyleManager.ContentPageStyle;
        }

        /// <summary>
        /// Must run after ViewModel is set and before Dispose, which unsubscribes from the same
        /// objects. The as cast yields null for any other view model type, and the dereferences
        /// below would then throw.
        /// </summary>
        public override void Init()
        {
            _viewModel = ViewModel as LeaveApplicationViewModel;

            // A tap on the new-attachment icon opens the document picker through UxImage_Tapped.
            attachmentTapped = new TapGestureRecognizer();
            attachmentTapped.Tapped += UxImage_Tapped;
            uxImage.GestureRecognizers.Add(attachmentTapped);

            // Refreshing either combo's list asks the view model to reload that list.
            uxLeaveTypeComboBox.RefreshingEvent += UxLeaveTypeComboBox_RefreshingEvent;
            uxLeaveReasonComboBox.RefreshingEvent += UxLeaveReasonComboBox_RefreshingEvent;

            // Subscribing before the loop below means existing attachments get buttons from the
            // loop, while later additions and removals arrive through these events.
            _viewModel.AttachmentContainer.AttachmentAdded += ViewModel_AttachmentAdded;
            _viewModel.AttachmentContainer.AttachmentRemoved += ViewModel_AttachmentRemoved;

            // Creates a button for each attachment already in the container.
            foreach (LeaveAttachment attachment in _viewModel.AttachmentContainer.Attachments)
            {
                this.AddAttachmentButton(attachment);
            }
        }

        /// <summary>
        /// Ignores operationName and operationArguments, shows operationMessage in a single-button
        /// alert, and completes once the alert is dismissed.
        /// </summary>
        public async Task OnViewModelOperationSucceeded(string operationName, string operationMessage, params object[] operationArguments)
        {
            await DisplayAlert("Success", operationMessage, "OK");
        }

        /// <summary>
        /// Shows an untitled action sheet with no destructive option. The result is the chosen
        /// option text, or "Cancel" when the cancel button is used.
        /// </summary>
        public async Task<string> SelectChoiceAsync(params string[] options)
        {
            return await DisplayActionSheet(string.Empty, "Cancel", null, options);
        }

        /// <summary>
        /// Raised when the reason combo's list is refreshed; the reload itself happens in the view
        /// model.
        /// </summary>
        private void UxLeaveReasonComboBox_RefreshingEvent(object sender, EventArgs e)
        {
            this._viewModel.RefreshLeaveReasons();
        }

        private void UxLeaveTypeComboBox_RefreshingEvent(object sender, EventArgs e)
        {
            this._viewModel.RefreshLeaveTypes();
        }

        /// <summary>
        /// The Task from SelectDocumentAsync is not awaited, so the tap handler returns at once.
        /// The icon and this page are passed to the selector, together with a callback that hands
        /// the picked document to AttachmentAdd. The strip itself changes only when the container
        /// raises AttachmentAdded.
        /// </summary>
        private void UxImage_Tapped(object sender, System.EventArgs e)
        {
            _documentSelector.SelectDocumentAsync(
                "Pick Attachment",
                uxImage,
                this,
                async (doc) => {
                    await this._viewModel.AttachmentAdd(doc);
                }
            );
        }

        /// <summary>
        /// Together with the removal handler, keeps the button strip matching the container's
        /// attachments.
        /// </summary>
        private void ViewModel_AttachmentAdded(object sender, LeaveAttachmentEventArgs e)
        {
            AddAttachmentButton(e.Attachment);
        }

        private void ViewModel_AttachmentRemoved(object sender, LeaveAttachmentEventArgs e)
        {
            RemoveAttachmentButton(e.Attachment);
        }

        /// <summary>
        /// Records the button under the attachment's DocumentId, then adds it to the flow layout. A
        /// second attachment with the same DocumentId throws at the lookup Add, before anything is
        /// shown.
        /// </summary>
        private void AddAttachmentButton(LeaveAttachment attachment)
        {
            AttachmentButton button = new AttachmentButton(this, attachment);
            _attachmentButtonLut.Add(attachment.DocumentId, button);
            uxAttachments.Children.Add(button);
        }

        /// <summary>
        /// An id with no button, because it was never added or was already removed, is ignored. The
        /// button is taken out of the layout before its lookup entry is dropped, because the entry
        /// is what finds it.
        /// </summary>
        private void RemoveAttachmentButton(LeaveAttachment attachment)
        {
            if (_attachmentButtonLut.ContainsKey(attachment.DocumentId))
            {
                uxAttachments.Children.Remove(_attachmentButtonLut[attachment.DocumentId]);
                _attachmentButtonLut.Remove(attachment.DocumentId);
            }

        }

        /// <summary>
        /// On iOS tablets sets the main layout spacing, to the same 20 used at construction.
        /// </summary>
        private void DeviceSizing()
        {
            if (Device.RuntimePlatform == Device.iOS && Device.Idiom == TargetIdiom.Tablet)
            {
                uxMainLayout.Spacing = 20d;
            }
        }

        /// <summary>
        /// Only when disposing: removes the gesture and unhooks every handler attached in Init, so
        /// the container no longer holds references back to this page. This depends on Init having
        /// set attachmentTapped and _viewModel.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                uxImage.GestureRecognizers.Remove(attachmentTapped);

                attachmentTapped.Tapped -= UxImage_Tapped;

                uxLeaveTypeComboBox.RefreshingEvent -= UxLeaveTypeComboBox_RefreshingEvent;
                uxLeaveReasonComboBox.RefreshingEvent -= UxLeaveReasonComboBox_RefreshingEvent;

                _viewModel.AttachmentContainer.AttachmentAdded -= ViewModel_AttachmentAdded;
                _viewModel.AttachmentContainer.AttachmentRemoved -= ViewModel_AttachmentRemoved;
            }

            base.Dispose(disposing);
        }




        /// <summary>
        /// Private class.  AttachmentButton allows for quick visual identification of an
        /// attachment for a document.
        /// </summary>
        private class AttachmentButton : ExtendedButton
        {
            /// <summary>
            /// A back-reference used to show the action sheet on the page and to reach the page's
            /// view model.
            /// </summary>
            private readonly LeaveApplicationView _parent;
            /// <summary>
            /// Only the id is kept; both view and delete identify the attachment to the view model
            /// by this id.
            /// </summary>
            private readonly string _attachmentDocumentId;

            /// <summary>
            /// Sets styling, the click handler and the text binding; placement in the strip is done
            /// by the parent.
            /// </summary>
            public AttachmentButton(
                LeaveApplicationView parent,
                LeaveAttachment attachment)
            {
                _parent = parent;
                _attachmentDocumentId = attachment.DocumentId;

                BackgroundColor = Color.Gray;
                FontSize = 10d;
                TextColor = Color.White;
                HeightRequest = 35d;
                // MaxWidth 250 with middle truncation shortens long names from the middle, keeping
                // the start and the end of the name visible.
                MaxWidth = 250d;
                Margin = 1d;
                TruncateMode = Enums.TextVisualTruncateMode.Middle;
                VerticalOptions = LayoutOptions.Center;

                Clicked += AttachmentButton_Clicked;

                // Text binds to DocumentName on the attachment, which becomes the binding context
                // on the next line.
                this.SetBinding(Button.TextProperty, nameof(attachment.DocumentName));
                this.BindingContext = attachment;

                // Every attachment button shares this AutomationId.
                AutomationId = "uxAttachmentButton";
            }

            /// <summary>
            /// An async void event handler: it awaits the action sheet, then dispatches on the
            /// exact text of the choice.
            /// </summary>
            private async void AttachmentButton_Clicked(
                object sender,
                EventArgs e)
            {
                string response = await _parent.DisplayActionSheet(string.Empty, "Cancel", null, new string[] { "View Attachment", "Delete Attachment" });

                // Cases must match the option strings passed above. "Cancel", and any other result
                // including null, runs no action. Deleting only asks the view model; the button
                // disappears when the container raises AttachmentRemoved.
                switch (response)
                {
                    case "View Attachment":
                        _parent._viewModel.AttachmentView(_attachmentDocumentId);
                        break;
                    case "Delete Attachment":
                        _parent._viewModel.AttachmentDelete(_attachmentDocumentId);
                        break;
                    case "Cancel":
                        break;
                }
            }
        }



        /// <summary>
        /// Private Class - LeaveTypeCell is a ViewCell that is designed to convey the data that is within it and the function of the row that the cell is on
        /// </summary>
        private class LeaveTypeCell : ViewCell
        {
            /// <summary>
            /// Two rows and two equal columns. Row 0 holds the type description across both
            /// columns; row 1 holds the balance on the left and the pending text, aligned to the
            /// end, on the right.
            /// </summary>
            public LeaveTypeCell()
            {
                Grid grid = new Grid
                {
                    Padding = new Thickness(16, 10, 16, 10),
                    RowSpacing = 0,
                    BackgroundColor = Color.White,

                    RowDefinitions = {
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                    },

                    ColumnDefinitions = {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                    },

                    AutomationId = "uxView"
                };

                Label type = new Label { Style = StyleManager.ItemViewCellLabelStyle, LineBreakMode = LineBreakMode.TailTruncation, VerticalTextAlignment = TextAlignment.End, AutomationId = "uxLeaveType" };
                // Children.Add(view, left, right, top, bottom) covers columns 0 to 2 and rows 0 to
                // 1, so this label spans both columns of the first row.
                grid.Children.Add(type, 0, 2, 0, 1);
                Label balance = new Label { Style = StyleManager.ItemDescriptionViewCellLabelStyle, VerticalTextAlignment = TextAlignment.Start, AutomationId = "uxLeaveBalance" };
                grid.Children.Add(balance, 0, 1);
                Label entitlement = new Label { Style = StyleManager.ItemDescriptionViewCellLabelStyle, VerticalTextAlignment = TextAlignment.Start, HorizontalOptions = LayoutOptions.End, AutomationId = "uxEntitlement" };
                grid.Children.Add(entitlement, 1, 1);

                View = grid;

                // Paths resolve against each list item, which is the cell's binding context; the
                // label named entitlement shows PendingDescription.
                type.SetBinding(Label.TextProperty, @"Description");
                balance.SetBinding(Label.TextProperty, @"BalanceDescription");
                entitlement.SetBinding(Label.TextProperty, @"PendingDescription");

            }
        }


        /// <summary>
        /// Private Class - LeaveTypeReasonCell is the ViewCell that is designed to hold the visual design of a view within a LeaveTypeReasonList.
        /// </summary>
        private class LeaveTypeReasonCell : ViewCell
        {
            /// <summary>
            /// One row with two auto columns: the reason description first, then its code.
            /// </summary>
            public LeaveTypeReasonCell()
            {
                Grid _grid = new Grid
                {
                    Padding = new Thickness(16, 10, 16, 10),
                    BackgroundColor = Color.White,
                    RowSpacing = 0,

                    RowDefinitions = {
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                    },

                    ColumnDefinitions = {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto ) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto ) }
                    },

                    AutomationId = "uxView"
                };

                Label description = new Label { Style = StyleManager.ItemViewCellLabelStyle, VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.StartAndExpand, AutomationId = "uxLeaveDescriptionLabel" };
                _grid.Children.Add(description, 0, 0);
                Label leaveReasonCode = new Label { Style = StyleManager.ItemDescriptionViewCellLabelStyle, VerticalTextAlignment = TextAlignment.Center, AutomationId = "uxLeaveReasonCodeLabel" };
                _grid.Children.Add(leaveReasonCode, 1, 0);

                View = _grid;

                description.SetBinding(Label.TextProperty, @"Description");
                // stringFormat wraps the code in parentheses, so a code of AL is shown as (AL).
                leaveReasonCode.SetBinding(Label.TextProperty, nameof(LeaveReason.LeaveReasonCode), stringFormat: @"({0})");
            }
        }


    }
}

/*
 * Builds a page that lists cancelled leave items in groups, with a search bar on top and a list
 * that can switch into an action mode for selecting items and approving or rejecting them in one
 * batch. The constructor creates the controls and binds them by property name to whatever object
 * becomes the binding context. Init attaches the event handlers only when ViewModel is an
 * InboxCancelledLeaveViewModel, and Dispose detaches the same set. Entering or leaving action mode
 * flips IsActionEnabled on the view model, and inverted bindings on that flag turn search and
 * pull-to-refresh off while selection is in progress. A successful batch confirmation dismisses
 * action mode through the list itself.
 */
using MivoTro.Controls;
using MivoTro.Controls.ApolloStyle;
using MivoTro.Converters;
using MivoTro.EventArguments;
using MivoTro.ExtensionMethods;
using MivoTro.ViewModels;
using Xamarin.Forms;
using static MivoTro.Sage;

namespace MivoTro.Views
{
    /// <summary>
    /// Besides showing the list, the page is an operation-succeeded listener, so a view model can
    /// have it show a success alert.
    /// </summary>
    public class InboxCancelledLeaveView : BasePage, IViewModelOperationSucceededListener
    {
        /// <summary>
        /// Set in Init by a cast. It stays null when ViewModel has another type, and in that case
        /// none of the handlers that use it are attached.
        /// </summary>
        private InboxCancelledLeaveViewModel _viewModel;

        /// <summary>
        /// These are kept as fields so that Init and Dispose can add and remove handlers, and
        /// OnBindingContextChanged can hand the page context to the menu controls.
        /// </summary>
        private CustomListView uxHistoryListView;
        private ImageMenu uxAcceptAction;
        private ImageMenu uxRejectAction;
        private ListCheckbox uxActionCheckbox;
        private Label uxCheckboxLabel;
        private SearchBar uxSearchBar;

        public InboxCancelledLeaveView()
        {
            uxSearchBar = new SearchBar
            {
                BackgroundColor = Color.White,
                Placeholder = "Search",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                AutomationId = "uxSearchBar"
            };

            uxHistoryListView = new CustomListView
            {
                ItemTemplate = new DataTemplate(typeof(LeaveViewCell)),
                HasUnevenRows = true,
                IsPullToRefreshEnabled = true,
                AutomationId = "uxHistoryListView"
            };
            // The checkbox binds to IsAllItemSelected, which the dismissal handler resets to
            // ListCheckState.None. The left margin of 6 offsets it from the list edge.
            uxHistoryListView.AddLeftActionMenu(uxActionCheckbox = new ListCheckbox() { Margin = new Thickness(6, 0 , 0, 0), HeightRequest = 40, WidthRequest = 40, AutomationId = "uxActionCheckbox" });
            // The label text is formatted from the selected count, so a TotalSelectedLeaveItem of
            // 3 shows "All (3)".
            uxHistoryListView.AddLeftActionMenu(uxCheckboxLabel = new Label()
            {
                Text = "All",
                WidthRequest = 60,
                HeightRequest = 20,
                Margin = 10,
                Style = ItemDescriptionViewCellLabelStyle,
                AutomationId = "uxCheckboxLabel"
            });

            // The Approve and Reject menus do nothing on their own. Their Tapped handlers in Init
            // run the view model's batch confirmation.
            uxHistoryListView.AddRightActionMenu(uxAcceptAction = new ImageMenu
            {
                Source = ApolloImages.IconActionAcceptWhite,
                Aspect = Aspect.AspectFit,
                HeightRequest = 20,
                WidthRequest = 40,
                Text = "Approve",
                AutomationId = "uxAcceptAction"
            });
            uxHistoryListView.AddRightActionMenu(uxRejectAction = new ImageMenu
            {
                Source = ApolloImages.IconClose,
                Aspect = Aspect.AspectFit,
                HeightRequest = 20,
                WidthRequest = 40,
                Text = "Reject",
                AutomationId = "uxRejectAction"
            });

            this.Content = new StackLayout
            {
                Spacing = 0,
                Padding = 0,
                Children =
                {
                    uxSearchBar,
                    uxHistoryListView
                }
            };

            // These paths resolve against the page's view model. InboxGroupItems supplies the
            // groups shown with grouping enabled below.
            uxHistoryListView.SetBinding(ListView.IsRefreshingProperty, "IsListRefreshing");
            uxHistoryListView.SetBinding(ListView.ItemsSourceProperty, "InboxGroupItems");
            uxHistoryListView.SetBinding(BindingContextProperty, ".");
            // While action mode is on, IsActionEnabled is true and the inverted value is false, so
            // pull-to-refresh is disabled. This binding takes over from the true set in the
            // initializer once a context exists.
            uxHistoryListView.SetBinding(ListView.IsPullToRefreshEnabledProperty, "IsActionEnabled", converter: BooleanConverter.InvertValue());
            uxActionCheckbox.SetBinding(ListCheckbox.CheckedProperty, "IsAllItemSelected");
            uxCheckboxLabel.SetBinding(Label.TextProperty, "TotalSelectedLeaveItem", stringFormat: "All ({0})");
            // The search bar uses the same inverted flag, so the list cannot be filtered while
            // items are being selected.
            uxSearchBar.SetBinding(IsEnabledProperty, "IsActionEnabled", converter: BooleanConverter.InvertValue());

            // Each group header is drawn by LeaveGroupViewCell, which binds DisplayName and Count
            // on the group object itself.
            uxHistoryListView.IsGroupingEnabled = true;
            uxHistoryListView.GroupDisplayBinding = new Binding("InboxLeaves.InboxGroupItems");
            uxHistoryListView.GroupHeaderTemplate = new DataTemplate(typeof(LeaveGroupViewCell));

            // On iOS only, an empty footer 44 units high leaves blank space below the last row.
            if (Device.RuntimePlatform == Device.iOS)
            {
                uxHistoryListView.Footer = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = 44,
                };
            }

            this.BackgroundColor = Color.White;
        }

        /// <summary>
        /// Sets the page context on each menu control and on the checkbox, so that their bindings
        /// to IsAllItemSelected and TotalSelectedLeaveItem resolve against the page's view model.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            uxCheckboxLabel.BindingContext = this.BindingContext;
            uxAcceptAction.BindingContext = this.BindingContext;
            uxRejectAction.BindingContext = this.BindingContext;
            uxActionCheckbox.BindingContext = this.BindingContext;
        }

        /// <summary>
        /// ItemLongPressed is routed to the ItemTapped handler, so a long press toggles an item's
        /// selection while the list is in action mode. Every handler added here has a matching
        /// removal in Dispose, so keep the two lists in step.
        /// </summary>
        public override void Init()
        {
            base.Init();
            if ((_viewModel = ViewModel as InboxCancelledLeaveViewModel) != null)
            {
                uxHistoryListView.Refreshing += UxHistoryListView_Refreshing;
                uxHistoryListView.ItemLongPressed += UxHistoryListView_ItemTapped;
                uxHistoryListView.ActionModeInvoked += UxHistoryListView_ActionModeInvoke;
                uxHistoryListView.ActionModeDismissed += UxHistoryListView_ActionModeDismissed;

                uxSearchBar.SearchButtonPressed += UxSearchBar_SearchButtonPressed;
                uxSearchBar.TextChanged += UxSearchBar_TextChanged;

                uxAcceptAction.Tapped += UxAcceptAction_Tapped;
                uxRejectAction.Tapped += UxRejectAction_Tapped;
            }
        }
        /// <summary>
        /// Awaits the view model's confirmation. Only a true result dismisses action mode, by
        /// raising the list's ActionModeDismissalTriggered. A false result leaves action mode and
        /// the current selection as they were.
        /// </summary>
        private async void UxRejectAction_Tapped(object sender, System.EventArgs e)
        {
            if (await _viewModel.BatchRejectConfirmationRequest())
            {
                uxHistoryListView.ActionModeDismissalTriggered.Invoke(this, System.EventArgs.Empty);
            }
        }
        /// <summary>
        /// Same flow as reject, but through BatchApproveConfirmationRequest.
        /// </summary>
        private async void UxAcceptAction_Tapped(object sender, System.EventArgs e)
        {
            if (await _viewModel.BatchApproveConfirmationRequest())
            {
                uxHistoryListView.ActionModeDismissalTriggered.Invoke(this, System.EventArgs.Empty);
            }
        }
        /// <summary>
        /// Runs a search with the current text when the search button is pressed. The null check
        /// covers a view model of another type.
        /// </summary>
        private void UxSearchBar_SearchButtonPressed(object sender, System.EventArgs e)
        {
            if (this._viewModel == null) return;
            _viewModel.SearchLeave(uxSearchBar.Text);
        }
        /// <summary>
        /// Searches only when the text becomes empty, so typing does not filter until the button is
        /// pressed, while clearing the box restores the list. For example, deleting "ann" down to
        /// "" calls SearchLeave with the empty or null text.
        /// </summary>
        private void UxSearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(uxSearchBar.Text))
            {
                if (this._viewModel == null) return;
                _viewModel.SearchLeave(uxSearchBar.Text);
            }
        }
        /// <summary>
        /// Marks action mode as active on the view model, which disables search and pull-to-refresh
        /// through the inverted bindings.
        /// </summary>
        private void UxHistoryListView_ActionModeInvoke(object sender, System.EventArgs e)
        {
            _viewModel.IsActionEnabled = true;
        }
        /// <summary>
        /// Resets select-all to None before clearing IsActionEnabled, so the checkbox state does
        /// not carry into the next action mode.
        /// </summary>
        private void UxHistoryListView_ActionModeDismissed(object sender, System.EventArgs e)
        {
            _viewModel.IsAllItemSelected = ListCheckState.None;
            _viewModel.IsActionEnabled = false;
        }
        /// <summary>
        /// Ignored unless the list is in action mode. An item that is not a
        /// CancelledLeaveViewModel, including null, is skipped. Otherwise its SelectedItem flag is
        /// flipped, which swaps the row's date for a check mark.
        /// </summary>
        private void UxHistoryListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (!uxHistoryListView.IsActionMode) return;

            var model = e.Item as InboxCancelledLeaveViewModel.CancelledLeaveViewModel;
            if (model != null)
                model.SelectedItem = !model.SelectedItem;
        }
        /// <summary>
        /// Passes pull-to-refresh to the view model. IsListRefreshing is bound to the list's
        /// IsRefreshing, so the view model drives the spinner.
        /// </summary>
        private void UxHistoryListView_Refreshing(object sender, System.EventArgs e)
        {
            _viewModel.Refreshing();

        }
        /// <summary>
        /// Ignores operationName and operationArguments and shows only the message. The returned
        /// task completes when the user dismisses the alert.
        /// </summary>
        public async System.Threading.Tasks.Task OnViewModelOperationSucceeded(string operationName, string operationMessage, params object[] operationArguments)
        {
            await DisplayAlert("Success", operationMessage, "OK");
        }

        /// <summary>
        /// Removes every handler that Init adds, only when disposing is true, and then lets the
        /// base class finish.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                uxHistoryListView.Refreshing -= UxHistoryListView_Refreshing;
                uxHistoryListView.ItemLongPressed -= UxHistoryListView_ItemTapped;
                uxHistoryListView.ActionModeInvoked -= UxHistoryListView_ActionModeInvoke;
                uxHistoryListView.ActionModeDismissed -= UxHistoryListView_ActionModeDismissed;

                uxSearchBar.SearchButtonPressed -= UxSearchBar_SearchButtonPressed;
                uxSearchBar.TextChanged -= UxSearchBar_TextChanged;

                uxAcceptAction.Tapped -= UxAcceptAction_Tapped;
                uxRejectAction.Tapped -= UxRejectAction_Tapped;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The group header row: the employee display name on the left, truncated at the tail, and
        /// the group's Count on the right.
        /// </summary>
        private class LeaveGroupViewCell : ViewCell
        {
            public LeaveGroupViewCell()
            {
                Label uxEmployeeName, uxTotalLeaves;
                StackLayout stackLayout = new StackLayout
                {
                    BackgroundColor = Color.White,
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(16, 0, 16, 0),
                    Spacing = 10,
                    HeightRequest = 40,
                    Children =
                    {
                        (uxEmployeeName = new Label
                        {
                            Style = ItemViewCellLabelStyle,
                            LineBreakMode = LineBreakMode.TailTruncation,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            FontAttributes = FontAttributes.Bold,
                            VerticalOptions = LayoutOptions.Center,
                            AutomationId = "uxEmployeeName"
                        }),
                        (uxTotalLeaves = new Label
                        {
                            Style = ItemViewCellLabelStyle,
                            LineBreakMode = LineBreakMode.TailTruncation,
                            VerticalOptions = LayoutOptions.Center,
                            AutomationId = "uxTotalLeaves"
                        }),
                    }
                };
                this.View = stackLayout;
                uxEmployeeName.SetBinding(Label.TextProperty, "DisplayName");
                uxTotalLeaves.SetBinding(Label.TextProperty, "Count");
            }
        }

        /// <summary>
        /// An item row laid out on a 3-column, 2-row grid. Column 0 holds the status box, with
        /// either the start date or a check mark on top of it. Column 1 holds the leave type on row
        /// 0 and the date range on row 1. Column 2 holds the view-details icon across both rows.
        /// </summary>
        private class LeaveViewCell : CustomViewCell
        {
            private Label
                uxLeaveType,
                uxLeaveRange,
                uxUnitsReturned,
                uxDayNos,
                uxAbbvDay;
            private BoxView uxStatusBox;
            private Image uxCheck;
            private Grid uxView;
            private StackLayout uxFromDateLayout;
            private StackLayout uxViewDetails;
            /// <summary>
            /// The row's item, refreshed whenever the binding context changes. It is null when the
            /// context is of another type.
            /// </summary>
            private InboxCancelledLeaveViewModel.CancelledLeaveViewModel _viewModel;

            public LeaveViewCell()
            {
                this.AutomationId = "LeaveViewCell";

                uxView = new Grid
                {
                    Padding = new Thickness(16, 12, 10, 12),
                    RowSpacing = 0,
                    ColumnSpacing = 10,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition { Height = GridLength.Star },
                        new RowDefinition { Height = GridLength.Star }
                    },
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                    AutomationId = "uxView"
                };

                // The grid's Add arguments are left, right, top and bottom, so this places the
                // label in column 1, row 0.
                uxView.Children.Add(uxLeaveType = new Label
                {
                    Style = ItemViewCellLabelStyle,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.End
                }, 1, 2, 0, 1);

                // Spans both rows of column 0. The green fill and border are the initial values
                // and are later replaced by the StatusColor bindings.
                uxView.Children.Add(uxStatusBox = new RoundedBox
                {
                    WidthRequest = 40,
                    HeightRequest = 40,
                    BackgroundColor = ApolloColors.PrimaryBrightGreen,
                    BorderColor = ApolloColors.PrimaryBrightGreen,
                    CornerRadius = 10,
                    VerticalOptions = LayoutOptions.Center,
                }, 0, 1, 0, 2);

                // The check image shares its grid cell with the date stack. The SelectedItem
                // bindings make exactly one of the two visible. InputTransparent lets taps pass
                // through to the cell.
                uxView.Children.Add(uxCheck = new Image
                {
                    WidthRequest = 20,
                    HeightRequest = 20,
                    Source = ApolloImages.IconActionAcceptWhite,
                    BackgroundColor = Color.Transparent,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    InputTransparent = true,
                    AutomationId = "uxCheck"
                }, 0, 1, 0, 2);

                // The day number and day name stacked on the status box. It is visible only when
                // the item is not selected.
                uxView.Children.Add(uxFromDateLayout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Spacing = 0,
                    Padding = 0,
                    Children =
                    {
                        (uxDayNos = new Label {
                            FontSize = 14,
                            FontAttributes = FontAttributes.Bold,
                            TextColor = Color.White,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            LineBreakMode = LineBreakMode.WordWrap,
                            InputTransparent = true,
                        }),
                        (uxAbbvDay = new Label {
                            FontSize = 10,                            
                            TextColor = Color.White,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            LineBreakMode = LineBreakMode.WordWrap,
                            InputTransparent = true,
                        }),
                    }
                }, 0, 1, 0, 2);

                // Column 1, row 1: a calendar icon followed by the range text and the returned
                // units.
                uxView.Children.Add(new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Start,
                    Padding = 0,
                    Children =
                    {
                        new Image
                        {
                            WidthRequest = 15,
                            HeightRequest = 15,
                            Aspect = Aspect.AspectFit,
                            Source = ApolloImages.IconCalendar,
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.Center,
                        },
                        (uxLeaveRange = new Label
                        {
                            Style = ItemDescriptionViewCellLabelStyle,
                            VerticalOptions = LayoutOptions.Center,
                            LineBreakMode = LineBreakMode.WordWrap,
                        }),
                        (uxUnitsReturned = new Label
                        {
                            Style = ItemDescriptionViewCellLabelStyle,
                            VerticalOptions = LayoutOptions.Center,
                        }),
                    }
                }, 1, 2, 1, 2);

                // Column 2, spanning both rows. It is hidden when AllowViewDetails is false, and a
                // tap runs the item's ViewCommand through BouncyTapped.
                uxView.Children.Add(uxViewDetails = new StackLayout
                {
                    Padding = 0,
                    Children =
                    {
                        new Image
                        {
                            HeightRequest = ApolloImageSizes.SmallButtonIcon,
                            WidthRequest = ApolloImageSizes.SmallButtonIcon,
                            Aspect = Aspect.AspectFit,
                            Source = ApolloImages.IconView,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            InputTransparent = true,
                        },
                    },
                    WidthRequest = 40,
                    HeightRequest = 40,
                    AutomationId = "uxViewDetails"
                }, 2, 3, 0, 2);

                this.View = uxView;

                // For a FromDate on the 5th, "{0:dd}" gives "05" and "{0:ddd}" gives the
                // abbreviated day name in the current culture.
                uxDayNos.SetBinding(Label.TextProperty, "FromDate", stringFormat: "{0:dd}");
                uxAbbvDay.SetBinding(Label.TextProperty, "FromDate", stringFormat: "{0:ddd}");
                // nameof yields the string "LeaveDescription" at compile time, so the binding path
                // follows a rename of that property.
                uxLeaveType.SetBinding(Label.TextProperty, nameof(_viewModel.LeaveDescription));
                uxLeaveRange.SetBinding(Label.TextProperty, "LeaveRangeDisplay");
                // Wraps the value in parentheses, so a UnitsReturned of 2 shows "(2)".
                uxUnitsReturned.SetBinding(Label.TextProperty, "UnitsReturned", stringFormat: "({0})");
                uxStatusBox.SetBinding(BackgroundColorProperty, "StatusColor");
                uxStatusBox.SetBinding(RoundedBox.BorderColorProperty, "StatusColor");
                uxFromDateLayout.SetBinding(IsVisibleProperty, "SelectedItem", converter: BooleanConverter.InvertValue());
                uxCheck.SetBinding(IsVisibleProperty, "SelectedItem");
                // The whole row's background follows SelectedColor, so a selected row can be
                // shaded differently.
                uxView.SetBinding(BackgroundColorProperty, "SelectedColor");
                uxViewDetails.SetBinding(IsVisibleProperty, "AllowViewDetails");
                uxViewDetails.BouncyTapped("ViewCommand");
                this.Tapped += LeaveViewCell_Tapped;
            }

            /// <summary>
            /// Keeps _viewModel in step with the row's current item, so the tap handler toggles the
            /// right object.
            /// </summary>
            protected override void OnBindingContextChanged()
            {
                base.OnBindingContextChanged();
                _viewModel = this.BindingContext as InboxCancelledLeaveViewModel.CancelledLeaveViewModel;
            }
            /// <summary>
            /// Unlike the list's long-press handler, this checks the item's own IsActionModeEnabled
            /// flag rather than the list's IsActionMode. It does nothing when the cell has no item
            /// view model.
            /// </summary>
            private void LeaveViewCell_Tapped(object sender, System.EventArgs e)
            {
                if (_viewModel == null) return;

                if (_viewModel.IsActionModeEnabled)
                    _viewModel.SelectedItem = !_viewModel.SelectedItem;
            }
        }
    }
}

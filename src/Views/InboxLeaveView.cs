/*
 * A Xamarin.Forms page that lists leave items grouped under headers and offers search,
 * pull-to-refresh and an action mode in which rows are selected and then approved or rejected as a
 * batch. The constructor builds the controls and binds them to properties of the page's binding
 * context. Init attaches event handlers only once the page's ViewModel is an InboxLeaveViewModel,
 * and Dispose detaches the same handlers. Entering action mode sets IsActionEnabled, which turns
 * off the search bar and pull-to-refresh through inverted bindings; leaving it clears the
 * select-all state and the flag. Two nested cell types draw the group headers and the individual
 * leave rows.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using MivoTro.Controls;
using MivoTro.ViewModels;
using MivoTro.EventArguments;
using MivoTro.Controls.ApolloStyle;
using MivoTro.Converters;
using MivoTro.ExtensionMethods;

namespace MivoTro.Views
{
    public class InboxLeaveView : BasePage, IViewModelOperationSucceededListener
    {
        /// <summary>
        /// Assigned in Init and null until then; the handlers that use it without a null check
        /// (refresh, action mode, approve and reject) are subscribed only when this cast succeeded.
        /// </summary>
        private InboxLeaveViewModel _viewModel;

        CustomListView uxHistoryListView;
        ImageMenu uxAcceptAction;
        ImageMenu uxRejectAction;
        ListCheckbox uxActionCheckbox;
        Label uxCheckboxLabel;
        SearchBar uxSearchBar;

        public InboxLeaveView()
        {
            uxSearchBar = new SearchBar()
            {
                BackgroundColor = Color.White,
                Placeholder = "Search",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                AutomationId = "uxSearchBar",
            };

            // Each row is drawn by LeaveViewCell, and group headers by LeaveGroupViewCell further
            // down; rows vary in height, so HasUnevenRows is set.
            uxHistoryListView = new CustomListView()
            {
                ItemTemplate = new DataTemplate(typeof(LeaveViewCell)),
                HasUnevenRows = true,
                IsPullToRefreshEnabled = true,
                AutomationId = "uxHistoryListView",
            };

            //add left action menu - (Row Select Checkbox)
            uxHistoryListView.AddLeftActionMenu(uxActionCheckbox = new ListCheckbox()
            {
                Margin = new Thickness(6, 0, 0, 0),
                HeightRequest = 40,
                WidthRequest = 40,
                AutomationId = "uxActionCheckbox",
            });

            //add left action menu - (All Select)
            uxHistoryListView.AddLeftActionMenu(uxCheckboxLabel = new Label()
            {
                Text = "All",
                WidthRequest = 60,
                HeightRequest = 20,
                Margin = 10,
                Style = Sage.ItemDescriptionViewCellLabelStyle,
                AutomationId = "uxCheckboxLabel",
            });

            //add righ action menu - (Approve)
            uxHistoryListView.AddRightActionMenu(uxAcceptAction = new ImageMenu()
            {
                Source = ApolloImages.IconActionAcceptWhite,
                Aspect = Aspect.AspectFit,
                HeightRequest = 20,
                WidthRequest = 40,
                Text = "Approve",
                AutomationId = "uxAcceptAction",
            });

            //add righ action menu - (Reject)
            uxHistoryListView.AddRightActionMenu(uxRejectAction = new ImageMenu()
            {
                Source = ApolloImages.IconClose,
                Aspect = Aspect.AspectFit,
                HeightRequest = 20,
                WidthRequest = 40,
                Text = "Reject",
                AutomationId = "uxRejectAction",
            });

            // The search bar sits directly above the list with no spacing or padding between them;
            // the action-menu controls are not placed here but handed to the list.
            Content = new StackLayout
            {
                Spacing = 0,
                Padding = 0,
                Children =
				{
                    uxSearchBar,
                    uxHistoryListView,
				}
            };

            // Refresh state comes from IsListRefreshing, so the view model decides when the
            // spinner stops after it is told to refresh.
            uxHistoryListView.SetBinding(ListView.IsRefreshingProperty, "IsListRefreshing");
            uxHistoryListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "InboxGroupItems");
            // The path "." binds the list's context to the page's binding context object itself.
            uxHistoryListView.SetBinding(ListView.BindingContextProperty, ".");
            // The inverting converter gives true only while IsActionEnabled is false, so
            // pull-to-refresh is off whenever action mode is on.
            uxHistoryListView.SetBinding(ListView.IsPullToRefreshEnabledProperty, "IsActionEnabled", converter: BooleanConverter.InvertValue());
            // IsAllItemSelected holds a ListCheckState rather than a bool; the dismissal handler
            // resets it to None.
            uxActionCheckbox.SetBinding(ListCheckbox.CheckedProperty, "IsAllItemSelected");
            // The count is formatted into the label text, for example a TotalSelectedLeaveItem of
            // 3 shows as "All (3)".
            uxCheckboxLabel.SetBinding(Label.TextProperty, "TotalSelectedLeaveItem", stringFormat: "All ({0})");
            // Same inverted flag as pull-to-refresh, so searching is disabled while rows are being
            // selected for a batch action.
            uxSearchBar.SetBinding(VisualElement.IsEnabledProperty, "IsActionEnabled", converter: BooleanConverter.InvertValue());

            // With grouping on, InboxGroupItems is read as a collection of groups; each header
            // cell binds DisplayName and Count on its group object.
            uxHistoryListView.IsGroupingEnabled = true;
            uxHistoryListView.GroupDisplayBinding = new Binding("InboxLeaves.InboxGroupItems");
            uxHistoryListView.GroupHeaderTemplate = new DataTemplate(typeof(LeaveGroupViewCell));

            // Adds 44 units of empty space below the last row, on iOS only.
            if (Device.RuntimePlatform == Device.iOS)
            {
                uxHistoryListView.Footer = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 44 };
            }

            BackgroundColor = Color.White;
        }

        /// <summary>
        /// Copies the page's context onto the four action-menu controls, so bindings such as the
        /// checkbox's IsAllItemSelected and the label's count resolve against the same view model
        /// as the list. These controls were handed to the list through the action-menu calls rather
        /// than placed in Content.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            uxCheckboxLabel.BindingContext = base.BindingContext;
            uxAcceptAction.BindingContext = base.BindingContext;
            uxRejectAction.BindingContext = base.BindingContext;
            uxActionCheckbox.BindingContext = base.BindingContext;
        }

        /// <summary>
        /// ViewModel is read after base.Init() has run; if it is not an InboxLeaveViewModel, no
        /// handler is attached and the page does not react to search, refresh or action taps.
        /// </summary>
        public override void Init()
        {
            base.Init();

            _viewModel = ViewModel as InboxLeaveViewModel;
            if (_viewModel != null)
            {
                uxHistoryListView.Refreshing += UxHistoryListView_Refreshing;
                // Long-press, not a plain tap, is routed to the handler that toggles row
                // selection.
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
        /// Awaits the view model's confirmation; the list leaves action mode only when the request
        /// returns true, so a declined confirmation keeps the current selection.
        /// </summary>
        async void UxRejectAction_Tapped(object sender, EventArgs e)
        {
            if (await _viewModel.BatchRejectConfirmationRequest())
            {
                uxHistoryListView.ActionModeDismissalTriggered(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Mirrors the reject handler: action mode is dismissed only when the batch approve request
        /// returns true.
        /// </summary>
        async void UxAcceptAction_Tapped(object sender, EventArgs e)
        {
            if (await _viewModel.BatchApproveConfirmationRequest())
            {
                uxHistoryListView.ActionModeDismissalTriggered(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// A search runs only on an explicit search-button press, using the text as currently
        /// typed.
        /// </summary>
        void UxSearchBar_SearchButtonPressed(object sender, EventArgs e)
        {
            if (_viewModel == null)
            {
                return;
            }

            _viewModel.SearchLeave(uxSearchBar.Text);
        }

        /// <summary>
        /// Reacts only when the text becomes null or empty, for example when the field is cleared,
        /// and reruns SearchLeave with that empty text; other edits wait for the search button.
        /// </summary>
        void UxSearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(uxSearchBar.Text))
            {
                if (_viewModel == null)
                {
                    return;
                }

                _viewModel.SearchLeave(uxSearchBar.Text);
            }
        }

        /// <summary>
        /// Setting this flag disables the search bar and pull-to-refresh through the bindings in
        /// the constructor.
        /// </summary>
        void UxHistoryListView_ActionModeInvoke(object sender, EventArgs e)
        {
            _viewModel.IsActionEnabled = true;
        }

        /// <summary>
        /// Clears the select-all state to None before turning action mode off, so the checkbox is
        /// reset when the list leaves action mode.
        /// </summary>
        void UxHistoryListView_ActionModeDismissed(object sender, EventArgs e)
        {
            _viewModel.IsAllItemSelected = ListCheckState.None;
            _viewModel.IsActionEnabled = false;
        }

        /// <summary>
        /// Selection toggles only while the list is in action mode; an item that is not a
        /// LeaveViewModel is ignored. Each long-press flips SelectedItem, so pressing twice
        /// deselects the row.
        /// </summary>
        void UxHistoryListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            if (!uxHistoryListView.IsActionMode)
            {
                return;
            }

            var selectedLeave = e.Item as InboxLeaveViewModel.LeaveViewModel;
            if (selectedLeave != null)
            {
                selectedLeave.SelectedItem = !selectedLeave.SelectedItem;
            }
        }

        /// <summary>
        /// Only forwards the request; the spinner follows IsListRefreshing, which the view model
        /// controls.
        /// </summary>
        void UxHistoryListView_Refreshing(object sender, EventArgs e)
        {
            _viewModel.Refreshing();
        }

        /// <summary>
        /// Fulfils the listener contract by showing operationMessage in a "Success" alert and
        /// completing when the user closes it.
        /// </summary>
        public async Task OnViewModelOperationSucceeded(string operationName, string operationMessage, params object[] operationArguments)
        {
            await DisplayAlert("Success", operationMessage, "OK");
        }

        /// <summary>
        /// Detaches the eight handlers attached in Init. In C#, removing a delegate that was never
        /// added does nothing, so this also works when Init skipped subscribing.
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
        /// Group header: a single 40-unit row holding the group's DisplayName in bold, truncated at
        /// the tail, with its Count on the right.
        /// </summary>
        class LeaveGroupViewCell : ViewCell
        {
            public LeaveGroupViewCell()
            {
                Label uxEmployeeName;
                Label uxTotalLeaves;

                View = new StackLayout()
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
                            Style = Sage.ItemViewCellLabelStyle,
                            LineBreakMode = LineBreakMode.TailTruncation,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            FontAttributes = FontAttributes.Bold,
                            VerticalOptions = LayoutOptions.Center,
                            AutomationId = "uxEmployeeName",
                        }),
                        (uxTotalLeaves = new Label
                        {
                            Style = Sage.ItemViewCellLabelStyle,
                            LineBreakMode = LineBreakMode.TailTruncation,
                            VerticalOptions = LayoutOptions.Center,
                            AutomationId = "uxTotalLeaves",
                        }),
                    }
                };

                uxEmployeeName.SetBinding(Label.TextProperty, "DisplayName");
                uxTotalLeaves.SetBinding(Label.TextProperty, "Count");
            }
        }

        /// <summary>
        /// One leave row: a status badge on the left, the description and date range in the middle,
        /// and a details icon on the right; the badge shows either the start date or a check mark
        /// depending on selection.
        /// </summary>
        class LeaveViewCell : CustomViewCell
        {
            Label uxLeaveType;
            Label uxLeaveRange;
            Label uxUnitsCaptured;
            Label uxDayNos;
            Label uxAbbvDay;
            BoxView uxStatusBox;
            Image uxCheck;
            Grid uxView;

            StackLayout uxFromDateLayout;
            StackLayout uxViewDetails;

            /// <summary>
            /// Row view model taken from the cell's BindingContext; it is null whenever the context
            /// is not a LeaveViewModel.
            /// </summary>
            InboxLeaveViewModel.LeaveViewModel _viewModel;

            public LeaveViewCell()
            {
                // Two equal-height rows and three columns: column 0 (auto) holds the badge, column
                // 1 (star) takes the remaining width for text, and column 2 (auto) holds the
                // details icon.
                uxView = new Grid
                {
                    Padding = new Thickness(16, 12, 10, 12),
                    RowSpacing = 0,
                    ColumnSpacing = 10,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition { Height = GridLength.Star },
                        new RowDefinition { Height = GridLength.Star },   
                    },
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto },
                    },
                    AutomationId = "uxView",
                };

                // Grid child arguments are left, right, top, bottom, so the description fills
                // column 1 of row 0 and aligns to the bottom of that row.
                uxView.Children.Add(uxLeaveType = new Label
                {
                    Style = Sage.ItemViewCellLabelStyle,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.End,
                }, 1, 2, 0, 1);

                // The rounded status box spans both rows of column 0; the check image and the date
                // stack are added to the same cell on top of it, and their visibility bindings
                // show exactly one of them at a time.
                uxView.Children.Add(uxStatusBox = new RoundedBox
                {
                    WidthRequest = 40,
                    HeightRequest = 40,
                    BackgroundColor = ApolloColors.PrimaryBrightGreen,
                    BorderColor = ApolloColors.PrimaryBrightGreen,
                    CornerRadius = 10,
                    VerticalOptions = LayoutOptions.Center,
                }, 0, 1, 0, 2);

                // InputTransparent lets taps on the check mark pass through to the views beneath
                // it.
                uxView.Children.Add(uxCheck = new Image
                {
                    WidthRequest = 20,
                    HeightRequest = 20,
                    Source = ApolloImages.IconActionAcceptWhite,
                    BackgroundColor = Color.Transparent,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    InputTransparent = true,
                }, 0, 1, 0, 2);

                uxView.Children.Add(uxFromDateLayout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Spacing = 0,
                    Padding = 0,
                    Children =
                    {
                        (uxDayNos = new Label
                        {
                            FontSize = 14,
                            FontAttributes = FontAttributes.Bold,
                            TextColor = Color.White,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            LineBreakMode = LineBreakMode.WordWrap,
                            InputTransparent = true,
                        }),
                        (uxAbbvDay = new Label
                        {
                            FontSize = 10,
                            TextColor = Color.White,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            LineBreakMode = LineBreakMode.WordWrap,
                            InputTransparent = true,
                        }),
                    }
                }, 0, 1, 0, 2);

                // Second row of the text column: a calendar icon followed by the date range and
                // the units.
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
                            Style = Sage.ItemDescriptionViewCellLabelStyle,
                            VerticalOptions = LayoutOptions.Center,
                            LineBreakMode = LineBreakMode.WordWrap,
                        }),
                        (uxUnitsCaptured = new Label
                        {
                            Style = Sage.ItemDescriptionViewCellLabelStyle,
                            VerticalOptions = LayoutOptions.Center,
                        }),
                    }
                }, 1, 2, 1, 2);

                // The details icon spans both rows in the last column; its visibility follows
                // AllowViewDetails.
                uxView.Children.Add(uxViewDetails = new StackLayout
                {
                    AutomationId = "uxViewDetails",
                    Padding = 0,
                    HeightRequest = 40,
                    WidthRequest = 40,
                    Children =
                        {
                            new Image
                            {
                                HeightRequest = ApolloImageSizes.SmallButtonIcon,
                                WidthRequest = ApolloImageSizes.SmallButtonIcon,
                                Aspect = Aspect.AspectFit,
                                Source = ApolloImages.IconView,
                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                InputTransparent = false,
                            },
                        }
                }, 2, 3, 0, 2);

                View = uxView;
                
                // "{0:dd}" gives the two-digit day of the month, such as 05, and "{0:ddd}" in the
                // next line gives the abbreviated day name for the current culture, such as Mon.
                uxDayNos.SetBinding(Label.TextProperty, "FromDate", stringFormat: "{0:dd}");
                uxAbbvDay.SetBinding(Label.TextProperty, "FromDate", stringFormat: "{0:ddd}");
                uxLeaveType.SetBinding(Label.TextProperty, "LeaveDescription");
                uxLeaveRange.SetBinding(Label.TextProperty, "LeaveRangeDisplay");
                // Wraps the units in parentheses, for example a value of 1.5 shows as "(1.5)".
                uxUnitsCaptured.SetBinding(Label.TextProperty, "UnitsToBeDeducted", stringFormat: "({0})");
                // Fill and border follow the same StatusColor, so the badge appears as one solid
                // colour.
                uxStatusBox.SetBinding(VisualElement.BackgroundColorProperty, "StatusColor");
                uxStatusBox.SetBinding(RoundedBox.BorderColorProperty, "StatusColor");
                // The date is shown only when the row is not selected, and the check image on the
                // next line only when it is.
                uxFromDateLayout.SetBinding(StackLayout.IsVisibleProperty, "SelectedItem", converter: BooleanConverter.InvertValue());
                uxCheck.SetBinding(Image.IsVisibleProperty, "SelectedItem");
                // The whole row's background follows SelectedColor, which marks selected rows
                // across the full width.
                View.SetBinding(VisualElement.BackgroundColorProperty, "SelectedColor");
                uxViewDetails.SetBinding(VisualElement.IsVisibleProperty, "AllowViewDetails");
                uxViewDetails.BouncyTapped("ViewCommand");
                Tapped += LeaveViewCell_Tapped;
            }

            /// <summary>
            /// The row view model is stored here so the tap handler can use it without casting
            /// BindingContext on every tap.
            /// </summary>
            protected override void OnBindingContextChanged()
            {
                base.OnBindingContextChanged();
                _viewModel = BindingContext as InboxLeaveViewModel.LeaveViewModel;
            }

            /// <summary>
            /// A plain tap toggles selection only when the row's own IsActionModeEnabled is true;
            /// with a null context or outside action mode the tap does nothing. This is separate
            /// from the page's long-press toggle, which checks the list's IsActionMode instead.
            /// </summary>
            void LeaveViewCell_Tapped(object sender, EventArgs e)
            {
                if (_viewModel == null)
                {
                    return;
                }

                if(_viewModel.IsActionModeEnabled)
                {
                    _viewModel.SelectedItem = !_viewModel.SelectedItem;
                }
            }
        }
    }
}

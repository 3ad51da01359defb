/*
 * Builds a Xamarin.Forms page that shows a searchable, pull-to-refresh list of leave records, with
 * an "Apply New Leave" action whose visibility depends on the view model's HasCreateLeaveAccess.
 * The constructor creates the controls and binds them to properties of the page's BindingContext.
 * Init then casts ViewModel to LeaveHistoryViewModel and, only if that succeeds, wires the control
 * events to handlers that forward search text, refresh and navigation requests to it. Each record
 * is drawn by the nested LeaveViewCell: a coloured status strip, four detail labels, and delete,
 * cancel and edit icons whose visibility and taps come from the item. Operation-success messages
 * reach the user as an alert.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Autofac;
using MivoTro.Controls;
using MivoTro.Controls.ApolloStyle;
using MivoTro.Controls.Stackem;
using MivoTro.ExtensionMethods;
using MivoTro.Interfaces;
using MivoTro.ViewModels;
using Xamarin.Forms;

namespace MivoTro.Views
{
    /// <summary>
    /// Implementing IViewModelOperationSucceededListener lets this page show operation-success
    /// messages through OnViewModelOperationSucceeded.
    /// </summary>
    public class LeaveHistoryView : BasePage, IViewModelOperationSucceededListener
    {
        private readonly ILeaveService _leaveService;
        /// <summary>
        /// Set in Init. It stays null when ViewModel is not a LeaveHistoryViewModel, and in that
        /// case no handler is attached, so the handlers can use it without a null check.
        /// </summary>
        private LeaveHistoryViewModel _viewModel;
        /// <summary>
        /// Kept as fields because Init attaches event handlers to these controls after the
        /// constructor has built them.
        /// </summary>
        private SearchableListView uxHistoryListView;
        private NavigationActionStackem uxNewLeave;

        public LeaveHistoryView(ILeaveService leaveService)
        {
            _leaveService = leaveService;

            // The assignment inside SearchViews stores the new-leave action in uxNewLeave while
            // the collection is built, so the binding below and Init can reach it. The
            // AutomationId values give UI tests stable handles on the search bar, the list and the
            // action.
            uxHistoryListView = new SearchableListView
            {
                IsListPullToRefreshEnabled = true,
                SearchPlaceholder = "Search",
                ListingTemplate = new DataTemplate(typeof(LeaveViewCell)),
                ListHasUnevenRows = true,
                SearchViews = new ObservableCollection<View>
                                   {
                                        (uxNewLeave = new NavigationActionStackem
                                            {Caption = "Apply New Leave",
                                            ActionIcon = ApolloImages.IconActionNew,
                                            RoundedCornerPadding = 0,
                                            AutomationId = "uxNewLeave"})
                                   },
                SearchBarAutomationId = "uxHistoryListViewSearchBar",
                ListViewAutomationId = "uxHistoryListView"
            };

            Content = new StackLayout
            {
                Padding = new Thickness(5,5,5,5),
                 Children =
                {
                    uxHistoryListView
                }
            };
            
            //Bindings
            uxHistoryListView.SetBinding(SearchableListView.IsListRefreshingProperty, new Binding("IsHistoryListRefreshing"));
            // These are string binding paths resolved against the page's BindingContext. A path
            // that matches no property fails silently in Xamarin.Forms instead of throwing, so
            // renaming a view-model property means updating these strings too.
            uxHistoryListView.SetBinding(SearchableListView.ListingSourceProperty, new Binding("WorkingHistory"));
            // Binding "." hands the page's whole BindingContext to the list view, so its own
            // bindings resolve against the same view model.
            uxHistoryListView.SetBinding(SearchableListView.BindingContextProperty, new Binding("."));
            // Hides the "Apply New Leave" action whenever HasCreateLeaveAccess is false.
            uxNewLeave.SetBinding(IsVisibleProperty, "HasCreateLeaveAccess");
        }

        /// <summary>
        /// ViewModel is read only after base.Init has run. Each call adds the handlers again, so if
        /// Init ran twice, every click, refresh or search would reach the view model twice.
        /// </summary>
        public override void Init()
        {
            base.Init();
            // The "as" cast yields null instead of throwing when ViewModel is of another type, and
            // the check below then leaves the page without event handling.
            _viewModel = ViewModel as LeaveHistoryViewModel;

            if (_viewModel != null)
            {
                uxNewLeave.Clicked += UxNewLeave_Clicked;
                uxHistoryListView.ListRefreshing += UxWorkingHistoryListView_ListRefreshing;
                uxHistoryListView.SearchRequested += UxWorkingHistoryListView_SearchRequested;
            }
        }

        /// <summary>
        /// Passes the search bar's current text to SearchCommand. Filtering happens in the view
        /// model, and WorkingHistory then feeds the list through the binding.
        /// </summary>
        private void UxWorkingHistoryListView_SearchRequested(object sender, EventArgs e)
        {
            _viewModel.SearchCommand.Execute(uxHistoryListView.SearchText);
        }

        private void UxNewLeave_Clicked(object sender, EventArgs e)
        {
            _viewModel.NavigateToLeaveApplication();
        }

        /// <summary>
        /// The list's refreshing spinner is driven by IsHistoryListRefreshing, so the view model
        /// must reset that property to stop the spinner.
        /// </summary>
        private void UxWorkingHistoryListView_ListRefreshing(object sender, EventArgs e)
        {
            _viewModel.Refreshing();
        }

        /// <summary>
        /// The task finishes only when the user dismisses the alert. The title is always "Success"
        /// and the text is operationMessage.
        /// </summary>
        public async Task OnViewModelOperationSucceeded(string operationName, string operationMessage, params object[] operationArguments)
        {
            await DisplayAlert("Success", operationMessage, "OK");
        }

        /// <summary>
        /// One instance per row. Its BindingContext is an item from WorkingHistory, so every
        /// binding path below names a property of a single leave record, not of the page's view
        /// model.
        /// </summary>
        class LeaveViewCell : ViewCell
        {
            private Label uxLeaveType;
            private Label uxLeaveRange;
            private Label uxStatusDescription;
            private Label uxReferenceNo;
            private BoxView uxStatusBox;
            private Image uxCancel;
            private Image uxEdit;
            private Image uxDelete;
            private Grid uxView;

            public LeaveViewCell()
            {
                AutomationId = "LeaveViewCell";

                // A single Auto-height row with three columns: an Auto column for the status
                // strip, a star column that takes the remaining width for the details, and an Auto
                // column for the action icons. The numbers after each child are its column and
                // row.
                uxView = new Grid
                {
                    RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition {Height = GridLength.Auto}
                    },
                    Padding = new Thickness(5, 5, 5, 5),
                    BackgroundColor = Color.White,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition {Width = GridLength.Auto},                     
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                        new ColumnDefinition {Width = GridLength.Auto},                                  
                    },
                    Children =
                    {
                        //Gray Line
                        {
                            uxStatusBox = new BoxView {WidthRequest = 5, BackgroundColor = Color.Gray, }, 0, 0
                        },


                        //Details
                        {
                            new StackLayout
                                {
                                    // Zero spacing packs the four labels tightly. The type label
                                    // truncates at the tail, while the reference and range labels
                                    // truncate at the head, which keeps the end of long text
                                    // visible.
                                    Spacing = 0,
                                    Children =
                                    {
                                        (uxLeaveType = new Label
                                            {
                                             Style = Sage.ItemViewCellLabelStyle,
                                             LineBreakMode = LineBreakMode.TailTruncation,
                                             VerticalTextAlignment = TextAlignment.End,
                                             HorizontalOptions = LayoutOptions.FillAndExpand,
                                             AutomationId = "uxLeaveType"
                                            }),

                                            (uxReferenceNo = new Label
                                            {
                                              Style = Sage.ItemDescriptionViewCellLabelStyle,
                                              VerticalTextAlignment = TextAlignment.Start,
                                              LineBreakMode = LineBreakMode.HeadTruncation,
                                              AutomationId = "uxReferenceNo"
                                             }),

                                            (uxLeaveRange = new Label
                                            {
                                              Style = Sage.ItemDescriptionViewCellLabelStyle,
                                              VerticalTextAlignment = TextAlignment.Start,
                                              LineBreakMode = LineBreakMode.HeadTruncation,
                                              AutomationId = "uxLeaveRange"
                                             }),

                                            (uxStatusDescription = new Label
                                            {
                                             Style = Sage.ItemDescriptionViewCellLabelStyle,
                                             VerticalTextAlignment = TextAlignment.Start,                                    
                                             AutomationId = "uxStatusDescription"
                                            }),
                                    }
                                }, 1, 0
                        },
                        
                        {
                            new StackLayout
                                {
                                    // The icons sit side by side, 2 units apart, centred
                                    // vertically in the row. Hidden icons take no space, so the
                                    // visible ones close up.
                                    Spacing = 2,
                                    Orientation = StackOrientation.Horizontal,
                                VerticalOptions = LayoutOptions.Center,
                                    Children =
                                    {
                                        (uxDelete = new Image()
                                            {
                                                WidthRequest = ApolloImageSizes.ButtonIcon,
                                                HeightRequest = ApolloImageSizes.ButtonIcon,
                                                Source = ApolloImages.IconDelete,
                                                Aspect = Aspect.AspectFit,
                                                AutomationId = "uxDelete"
                                            }),

                                        (uxCancel = new Image()
                                            {
                                                WidthRequest = ApolloImageSizes.ButtonIcon,
                                                HeightRequest = ApolloImageSizes.ButtonIcon,
                                                Source = ApolloImages.IconCancel,
                                                Aspect = Aspect.AspectFit,
                                                AutomationId = "uxCancel"
                                            }),

                                        (uxEdit = new Image()
                                            {
                                                WidthRequest = ApolloImageSizes.ButtonIcon,
                                                HeightRequest = ApolloImageSizes.ButtonIcon,
                                                Source = ApolloImages.IconEdit,
                                                Aspect = Aspect.AspectFit,
                                                AutomationId = "uxEdit"
                                            }),
                                    }
                                }, 2, 0
                        },
                    }
                };
                // The grid becomes the cell's content, and the bindings below are set after it is
                // built because they refer to the labels, images and strip assigned inside the
                // grid initializer.
                View = uxView;

                //Bindings
                uxLeaveType.SetBinding(Label.TextProperty, "Description");
                // The format adds a prefix, so a ReferenceNumber of 1234 shows as "Ref# 1234".
                uxReferenceNo.SetBinding(Label.TextProperty, "ReferenceNumber", stringFormat: "Ref# {0}");
                uxLeaveRange.SetBinding(Label.TextProperty, "LeaveRangeDisplay");
                // No space follows the colon, so a StatusDisplay of "Approved" shows as
                // "Status:Approved".
                uxStatusDescription.SetBinding(Label.TextProperty, "StatusDisplay", stringFormat: "Status:{0}");
                // Each item's CanCancel, CanEdit and CanDelete flags decide which icons are shown,
                // so a row can show any mix of the three, from none to all.
                uxCancel.SetBinding(IsVisibleProperty, "CanCancel");
                uxEdit.SetBinding(IsVisibleProperty, "CanEdit");
                uxDelete.SetBinding(IsVisibleProperty, "CanDelete");
                // The item's StatusColor fills the strip through BoxView.Color. The gray set above
                // is BackgroundColor, a separate property.
                uxStatusBox.SetBinding(BoxView.ColorProperty, "StatusColor");

                // Each icon's tap goes through the BouncyTapped extension, which is given the name
                // of a command.
                uxDelete.BouncyTapped("DeleteCommand");
                uxEdit.BouncyTapped("EditCommand");
                uxCancel.BouncyTapped("CancelCommand");

            }
        }
    }
}

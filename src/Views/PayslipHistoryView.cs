/*
 * Shows a filter picker above a list of payslips and connects both to a payslip history view model
 * through bindings on property names. The constructor builds the controls and sets the bindings.
 * Init then routes the list's pull-to-refresh and search events to the view model, but only when
 * the binding context is a PayslipHistoryViewModel. Each row is a PayslipViewCell whose labels and
 * two icons are bound to a payslip item. Value converters turn the item's local document status
 * into the action icon, whether that icon is enabled, and whether the delete icon appears. Success
 * notifications from the view model appear as a simple alert.
 */
namespace MivoTro.Views
{
    using System.Threading.Tasks;
    using Controls;
    using ExtensionMethods;
    using Xamarin.Forms;
    using Controls.ApolloStyle;
    using ViewModels;
    using static MivoTro.Sage;

    public class PayslipHistoryView : BasePage, IViewModelOperationSucceededListener
    {
        private SearchableListView uxPayslipHistoryListView;

        /// <summary>
        /// The as-cast makes this null whenever ViewModel is not a PayslipHistoryViewModel.
        /// </summary>
        private PayslipHistoryViewModel Model
        {
            get
            {
                return ViewModel as PayslipHistoryViewModel;
            }
        }

        public PayslipHistoryView()
        {
            // The automation ids let UI tests find the box, its caption and its value separately.
            var dateRangePicker = new SimpleChoiceBox
            {
                Padding = new Thickness(10,5),
                Caption = "Show",
                DialogTitle = "Show Payslips For:",
                PlaceHolderText = "< Select Payslip Filter >",
                AutomationId = "uxFilterChoice",
                ValueAutomationId = "uxFilterChoiceValue",
                CaptionAutomationId = "uxFilterChoiceCaption"
            };

            // Rows use uneven heights because each cell stacks four labels; the search bar starts
            // hidden.
            uxPayslipHistoryListView = new SearchableListView
            {
                SearchPlaceholder = "Search",
                ListingTemplate = new DataTemplate(typeof(PayslipViewCell)),
                ListHasUnevenRows = true,
                IsSearchBarVisible = false,
                ListViewAutomationId = "uxPayslipHistoryListView" 
            };

            var stackLayout = new StackLayout
            {
                Padding = new Thickness(5, 5, 5, 5),
                Spacing = 0,
                Children =
                {
                    dateRangePicker,
                    uxPayslipHistoryListView
                }
            };

            Content = stackLayout;

            // The choice box takes its options and current selection from DateRangeOptions and
            // SelectedFilterOption on the binding context.
            dateRangePicker.SetBinding(SimpleChoiceBox.OptionSourceProperty, "DateRangeOptions");
            dateRangePicker.SetBinding(SimpleChoiceBox.SelectedOptionProperty, "SelectedFilterOption");
            uxPayslipHistoryListView.SetBinding(SearchableListView.ListingSourceProperty, "Payslips");
            // IsRefreshingList drives the list's refresh indicator, and IsPullToRefreshAllowed
            // decides whether pull-to-refresh is offered at all.
            uxPayslipHistoryListView.SetBinding(SearchableListView.IsListRefreshingProperty, "IsRefreshingList");
            uxPayslipHistoryListView.SetBinding(SearchableListView.IsListPullToRefreshEnabledProperty, "IsPullToRefreshAllowed");
        }

        public override void Init()
        {
            base.Init();
            // The handlers below use Model without a null check, so they are attached only when
            // the context really is a PayslipHistoryViewModel.
            if (Model != null)
            {
                uxPayslipHistoryListView.ListRefreshing += UxWorkingHistoryListView_ListRefreshing;
                uxPayslipHistoryListView.SearchRequested += UxWorkingHistoryListView_SearchRequested;
            }
        }

        /// <summary>
        /// The list's current search text goes straight to the view model, which does the
        /// searching.
        /// </summary>
        void UxWorkingHistoryListView_SearchRequested(object sender, System.EventArgs e)
        {
            Model.SearchPayslip(uxPayslipHistoryListView.SearchText);
        }

        /// <summary>
        /// Pull-to-refresh raises this event, and the handler asks the view model to reload the
        /// payslip entries.
        /// </summary>
        void UxWorkingHistoryListView_ListRefreshing(object sender, System.EventArgs e)
        {
            Model.RefreshPayslipEntries();
        }

        /// <summary>
        /// Only the message is shown; the operation name and arguments are ignored, so every
        /// successful operation produces the same "Success" alert.
        /// </summary>
        public async Task OnViewModelOperationSucceeded(string operationName, string operationMessage, params object[] operationArguments)
        {
            await DisplayAlert("Success", operationMessage, "OK");
        }

        /// <summary>
        /// Row template with text on the left in a star-width column and icons on the right in an
        /// auto-width column sized to fit them.
        /// </summary>
        class PayslipViewCell : ViewCell
        {
            Label uxDescription; Label uxPeriod; Label uxPayRun; Label uxType;
            Grid uxView; Image uxAction; Image uxDelete;

            public PayslipViewCell()
            {
                uxView = new Grid
                {
                    Padding = new Thickness(5, 5, 5, 5),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    RowDefinitions = new RowDefinitionCollection { new RowDefinition { Height = new GridLength(1, GridUnitType.Star) } },
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition
                        {
                            Width = new GridLength(1, GridUnitType.Star)
                        },
                        new ColumnDefinition
                        {
                            Width = GridLength.Auto
                        }
                    },
                    Children =
                    {
                        new StackLayout
                        {
                            // Four labels are stacked with no spacing: the description, cut off
                            // with an ellipsis at the end when it is too long, then the period,
                            // pay run and type.
                            Spacing = 0, 
                            Children =
                            {
                                (uxDescription = new Label { Style = ItemViewCellLabelStyle, LineBreakMode = LineBreakMode.TailTruncation, VerticalTextAlignment = TextAlignment.End, HorizontalOptions = LayoutOptions.FillAndExpand, AutomationId = "uxDescription" }),
                                (uxPeriod = new Label { Style = ItemDescriptionViewCellLabelStyle, VerticalTextAlignment = TextAlignment.Start, AutomationId = "uxPeriod" }),
                                (uxPayRun = new Label { Style = ItemDescriptionViewCellLabelStyle, VerticalTextAlignment = TextAlignment.Start, AutomationId = "uxPayRun" }), 
                                (uxType = new Label { Style = ItemDescriptionViewCellLabelStyle, VerticalTextAlignment = TextAlignment.Start, AutomationId = "uxType" })
                            }
                        },
                        {
                            new StackLayout
                            {
                                // This is added through the grid's view, column, row initializer,
                                // so the icons go to column 1, row 0.
                                VerticalOptions = LayoutOptions.Center,
                                HorizontalOptions = LayoutOptions.End,
                                Spacing = 2,
                                Orientation = StackOrientation.Horizontal,
                                Children =
                                {
                                    (uxAction = new Image { HeightRequest = ApolloImageSizes.ButtonIcon, WidthRequest = ApolloImageSizes.ButtonIcon, AutomationId = "uxAction"}), 
                                    (uxDelete = new Image { HeightRequest = ApolloImageSizes.ButtonIcon, WidthRequest = ApolloImageSizes.ButtonIcon, Source = ApolloImages.IconDelete, AutomationId = "uxDelete"}) 
                                }
                            }, 1, 0
                        }
                    }
                };

                uxDescription.SetBinding(Label.TextProperty, "Description");
                // The period shows after "For" as a two-digit day, an abbreviated month and a
                // two-digit year; a PayRun of 12 shows as "Payrun:12" and a PayslipType of Monthly
                // as "Type:Monthly".
                uxPeriod.SetBinding(Label.TextProperty, "Period", stringFormat: "For {0:dd MMM yy}");
                uxPayRun.SetBinding(Label.TextProperty, "PayRun", stringFormat: "Payrun:{0}");
                uxType.SetBinding(Label.TextProperty, "PayslipType", stringFormat: "Type:{0}");

                // The icon and its enabled state both follow LocalDocStatus, so one status change
                // updates the image and the enabled state together.
                uxAction.SetBinding(Image.SourceProperty, "LocalDocStatus", converter: new LocalDocStatusToActionIconConverter());
                uxAction.SetBinding(Image.IsEnabledProperty, "LocalDocStatus", converter: new LocalDocStatusToActionEnabledConverter());
                // BouncyTapped is given the item's command name; the delete icon below is set up
                // the same way with DeleteCommand.
                uxAction.BouncyTapped("ActionCommand");

                // The delete icon is visible only while the status is Downloaded.
                uxDelete.SetBinding(Image.IsVisibleProperty, "LocalDocStatus", converter: new LocalDocStatusToAllowDeleteConverter());
                uxDelete.BouncyTapped("DeleteCommand");

                View = uxView;
            }


            /// <summary>
            /// Maps the status to an icon: Downloading gives the downloading icon, Downloaded gives
            /// the view icon, and any other status gives the download icon.
            /// </summary>
            class LocalDocStatusToActionIconConverter : IValueConverter
            {
                public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
                {
                    // Unboxing assumes the bound value is a PayslipLocalDocStatus; a null value
                    // throws NullReferenceException and a value of another type throws
                    // InvalidCastException.
                    switch ((MivoTro.Enums.PayslipLocalDocStatus)value)
                    {
                        case MivoTro.Enums.PayslipLocalDocStatus.Downloading:
                            return ApolloImages.IconDownloading;
                        case MivoTro.Enums.PayslipLocalDocStatus.Downloaded:
                            return ApolloImages.IconView;
                        default:
                            return ApolloImages.IconDownload;
                    }
                }

                public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
                {
                    // Conversion runs only from the item to the view, and converting back throws.
                    throw new System.NotImplementedException();
                }
            }

            class LocalDocStatusToActionEnabledConverter : IValueConverter
            {
                public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
                {
                    // True for every status except Downloading, so the action image is disabled
                    // while a download is in progress.
                    return !((MivoTro.Enums.PayslipLocalDocStatus)value == MivoTro.Enums.PayslipLocalDocStatus.Downloading);
                }

                public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
                {
                    throw new System.NotImplementedException();
                }
            }

            class LocalDocStatusToAllowDeleteConverter : IValueConverter
            {
                public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
                {
                    // True only for Downloaded; the delete image is hidden for every other status.
                    return (MivoTro.Enums.PayslipLocalDocStatus)value == MivoTro.Enums.PayslipLocalDocStatus.Downloaded; 
                }

                public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
                {
                    throw new System.NotImplementedException();
                }
            }
        }
    }
}

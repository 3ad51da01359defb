/*
 * Drives a payslip list page that can show a date range, a custom range or only payslips with
 * downloaded documents. Each filter is a private nested class that holds a reference back to this
 * view model. Assigning SelectedFilterOption runs the option's PerformSelectedAction, which logs
 * analytics, redraws Payslips from the service, and for date ranges starts a sync. The service's
 * sync operation raises SyncBegin and SyncEnded, which set IsRefreshingList and redraw the list
 * through the current option. Init selects the default option to start the flow, and each row is a
 * PayslipViewModel that follows its payslip's change events and sends view, download and delete
 * requests through the parent's service.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using MivoTro.Constants;
using MivoTro.Core;
using MivoTro.EventArguments;
using MivoTro.Exceptions;
using MivoTro.Interfaces;
using MivoTro.Models;
using MivoTro.ViewFactory;
using Xamarin.Forms;
using MivoTro.Enums;

namespace MivoTro.ViewModels
{
    public class PayslipHistoryViewModel : BaseViewModel, IViewModel
    {
        private readonly IPayslipService _payslipService;
        private readonly IAnalyticEvents _analytic;
        /// <summary>
        /// The latest-12-months option, selected by Init and used again when a custom range is
        /// cancelled at its first step.
        /// </summary>
        private readonly FilterOption DefaultOption;

        private List<PayslipViewModel> _payslips;
        private bool _isPullToRefreshAllowed;
        private bool _isRefreshingList;
        private FilterOption _selectedFilterOption;
        private IEnumerable _dateRangeOptions;

        public List<PayslipViewModel> Payslips
        {
            get { return _payslips; }
            set
            {
                SetProperty(ref _payslips, value);
            }
        }

        public bool IsPullToRefreshAllowed
        {
            get { return _isPullToRefreshAllowed; }
            set
            {
                SetProperty(ref _isPullToRefreshAllowed, value);
            }
        }

        public bool IsRefreshingList
        {
            get { return _isRefreshingList; }
            set
            {
                SetProperty(ref _isRefreshingList, value);
            }
        }

        /// <summary>
        /// The property is typed object for binding, and the value is cast to FilterOption, so any
        /// other type throws InvalidCastException. The option's action runs only when SetProperty
        /// reports a change, so choosing the current option again does nothing.
        /// </summary>
        public object SelectedFilterOption
        {
            get { return _selectedFilterOption; }
            set
            {
                if (SetProperty(ref _selectedFilterOption, (FilterOption)value))
                {
                    _selectedFilterOption.PerformSelectedAction();
                }
            }
        }

        public IEnumerable DateRangeOptions
        {
            get { return _dateRangeOptions; }
            private set
            {
                SetProperty(ref _dateRangeOptions, value);
            }
        }

        public PayslipHistoryViewModel(
            IConfigurationStore configurationStore, 
            INavigationCoordinator navigationCoordinator,
            IPayslipService payslipService,
            IAnalyticEvents analytic)
            : base(configurationStore, navigationCoordinator)
        {
            _payslipService = payslipService;
            _analytic = analytic;
            this.Title = "My Payslips";

            // Both handlers run for every sync of PayslipEntriesSyncOp, whichever option started
            // it.
            _payslipService.PayslipEntriesSyncOp.SyncBegin += (s, e) => { IsRefreshingList = true; };
            _payslipService.PayslipEntriesSyncOp.SyncEnded += (s, e) => 
                {
                    IsRefreshingList = false; 
                    // The list is redrawn through whichever option is selected when the sync ends.
                    _selectedFilterOption.UpdatePayslipList();
                };

            var dtNow = DateTime.Today;
            // Counts back 11 months from the first day of this month: in May, the range runs from
            // June 1 of last year to one second before June 1 of this year, 12 whole months.
            var firstDayOfDateRange = new DateTime(dtNow.Year, dtNow.Month, 1).AddMonths(-11);
            this.DefaultOption = new DateRangeFilterOption(this, "Latest12Months", "Latest 12 Months Payslips", firstDayOfDateRange, firstDayOfDateRange.AddMonths(12).AddSeconds(-1));

            var options = new List<FilterOption>() { this.DefaultOption };
            // Adds the current calendar year and the two before it, with ids Last0Year, Last1Year
            // and Last2Year; each runs from January 1 to December 31 at 23:59:59.
            for (var i = 0; i < 3; i++)
            {
                var firstDayOfYear = new DateTime(dtNow.Year - i, 1, 1);
                options.Add(new DateRangeFilterOption(this, string.Format("Last{0}Year", i), string.Format("Year {0} Payslips", firstDayOfYear.Year), firstDayOfYear, firstDayOfYear.AddMonths(12).AddSeconds(-1)));
            }
            options.Add(new CustomDateRangeFilterOption(this));
            options.Add(new DocDownloadedFilterOption(this));
            // The array order is: default, the three calendar years, custom range, downloaded.
            this.DateRangeOptions = options.ToArray();
        }

        public async void SearchPayslip(string searchQuery)
        {
            await GuardExceptionAsync(() => { });
        }

        /// <summary>
        /// Refreshing is left to the selected option: date ranges resync, downloaded redraws
        /// locally, and custom does nothing.
        /// </summary>
        public async void RefreshPayslipEntries()
        {
            await GuardExceptionAsync(async () =>
                {
                    await _selectedFilterOption.PerformRefreshAction();
                });
        }

        public string GetTitle()
        {
            return Title;
        }

        /// <summary>
        /// IsRefreshingList is read from the sync state first so a sync already running shows as
        /// refreshing; selecting the default option then fills the list and starts its sync.
        /// </summary>
        public async void Init()
        {
            await GuardExceptionAsync(() =>
                {
                    IsRefreshingList = _payslipService.PayslipEntriesSyncOp.IsSyncing;
                    this.SelectedFilterOption = this.DefaultOption;
                });
        }

        public void NavigatingTo(object stateObject)
        {
        }

        public void NavigatedTo(object stateObject)
        {
        }

        /// <summary>
        /// Wraps each payslip in a new row model and sorts rows by Period, newest first: periods of
        /// March, January and February come out as March, February, January. Payslips is replaced
        /// with a new list rather than edited in place.
        /// </summary>
        private void UpdatePayslipList(IEnumerable<Payslip> payslips)
        {
            var list = payslips.Select(p => new PayslipViewModel(this, p)).ToList();
            list.Sort((p1, p2) => p1.Period > p2.Period ? -1 : (p1.Period < p2.Period ? 1 : 0));
            this.Payslips = list;
        }

        /// <summary>
        /// The id is sent with the analytics event, and the name is returned by ToString for
        /// display.
        /// </summary>
        private abstract class FilterOption
        {
            public readonly PayslipHistoryViewModel Parent;
            private readonly string _name;
            private readonly string _id;

            public abstract Task PerformRefreshAction();

            public abstract void UpdatePayslipList();

            protected IPayslipService PayslipService
            {
                get { return Parent._payslipService; }
            }

            public FilterOption(PayslipHistoryViewModel parent, string id, string name)
            {
                this.Parent = parent;
                _name = name;
                _id = id;
            }

            /// <summary>
            /// The base action logs the option id and then redraws the list from data the service
            /// already holds.
            /// </summary>
            public virtual void PerformSelectedAction()
            {
                Parent._analytic.PayslipViewRange(_id);
                this.UpdatePayslipList();
            }

            public override string ToString()
            {
                return _name;
            }
        }

        private class DateRangeFilterOption : FilterOption, IDateRange
        {
            public DateTime FromDate { get; private set; }

            public DateTime ToDate { get; private set; }

            public DateRangeFilterOption(
                PayslipHistoryViewModel parent, 
                string id,
                string name,
                DateTime fromDate, 
                DateTime toDate)
                : base(parent, id, name)
            {
                this.FromDate = fromDate;
                this.ToDate = toDate;
            }

            /// <summary>
            /// The list is drawn from stored entries first, then a sync is started with DoSync;
            /// SyncEnded redraws when it finishes.
            /// </summary>
            public override void PerformSelectedAction()
            {
                Parent.IsPullToRefreshAllowed = true;
                base.PerformSelectedAction();
                this.PayslipService.PayslipEntriesSyncOp.DoSync(this);
            }

            public override Task PerformRefreshAction()
            {
                return this.PayslipService.PayslipEntriesSyncOp.UpdateResultAsync(this, true);
            }

            public override void UpdatePayslipList()
            {
                Parent.UpdatePayslipList(PayslipService.GetPayslipEntries(this));
            }
        }

        private class CustomDateRangeFilterOption : FilterOption
        {
            public CustomDateRangeFilterOption(PayslipHistoryViewModel parent) 
                : base(parent, "CustomDateRange", "Custom Date Range")
            {
            }

            /// <summary>
            /// A two-step date dialog run as a loop over step. Step 0 asks for From: OK moves to
            /// step 1, and cancel falls out of the switch to the revert below. Step 1 asks for To,
            /// no earlier than From: OK sets step 2 and ends the loop, while the Back button
            /// returns to step 0. Being async void, the setter that called this returns while the
            /// dialogs are still open.
            /// </summary>
            public async override void PerformSelectedAction()
            {
                var fromDate = DateTime.Today;
                var toDate = fromDate;
                for (var step = 0; step < 2; )
                {
                    switch (step)
                    {
                        case 0:
                            {
                                var dialogConfig = new DatePromptConfig()
                                {
                                    Title = "Select \"From\" Date",
                                    OkText = "Next",
                                    IsCancellable = true,
                                };
                                var result = await UserDialogs.Instance.DatePromptAsync(dialogConfig);
                                if (result.Ok)
                                {
                                    fromDate = result.Value;
                                    step = 1;
                                    // continue goes back to the loop test and skips the revert
                                    // below.
                                    continue;
                                }
                            }
                            // This break leaves only the switch and reaches the revert, so a
                            // cancelled From dialog restores the default option.
                            break;
                        case 1:
                            {
                                var dialogConfig = new DatePromptConfig()
                                {
                                    Title = "Select \"To\" Date",
                                    CancelText = "Back",
                                    OkText = "Done",
                                    IsCancellable = true,
                                    MinimumDate = fromDate
                                };
                                var result = await UserDialogs.Instance.DatePromptAsync(dialogConfig);
                                if (result.Ok)
                                {
                                    toDate = result.Value;
                                    step = 2;
                                    continue;
                                }
                                else
                                {
                                    step = 0;
                                    continue;
                                }
                            }
                        default:
                            break;
                    }
                    Parent.SelectedFilterOption = Parent.DefaultOption;
                    return;
                }
                // The custom choice is replaced by a plain date range with id CustomDateRange;
                // assigning it runs that option's action, which logs, redraws and syncs. Its
                // ToDate is the picked value as returned, not moved to the end of that day as the
                // preset ranges are.
                Parent.SelectedFilterOption = new DateRangeFilterOption(Parent, "CustomDateRange", "From " + fromDate.ToString("d") + " To " + toDate.ToString("d"), fromDate, toDate);
            }

            public override Task PerformRefreshAction()
            {
                return GlobalConstant.CompletedTask;
            }

            public override void UpdatePayslipList()
            {
            }
        }

        private class DocDownloadedFilterOption : FilterOption
        {
            public DocDownloadedFilterOption(PayslipHistoryViewModel parent) 
                : base(parent, "DownloadedPayslips", "All Downloaded Payslips")
            {
            }

            /// <summary>
            /// Pull-to-refresh is turned off for this option, and no sync is started; the list
            /// comes only from stored entries with status Downloaded.
            /// </summary>
            public override void PerformSelectedAction()
            {
                Parent.IsPullToRefreshAllowed = false;
                base.PerformSelectedAction();
            }

            public override Task PerformRefreshAction()
            {
                // IsRefreshingList is cleared here directly because this refresh starts no sync,
                // so no SyncEnded event will clear it.
                Parent.UpdatePayslipList(PayslipService.GetPayslipEntries().Where(payslip => payslip.LocalDocStatus == PayslipLocalDocStatus.Downloaded));
                Parent.IsRefreshingList = false;
                return GlobalConstant.CompletedTask;
            }

            public override void UpdatePayslipList()
            {
                Parent.UpdatePayslipList(PayslipService.GetPayslipEntries().Where(payslip => payslip.LocalDocStatus == PayslipLocalDocStatus.Downloaded));
            }
        }

        /// <summary>
        /// A row model that copies the payslip fields once and then updates them from the service's
        /// per-payslip Changed event.
        /// </summary>
        public class PayslipViewModel : ViewModel
        {
            private readonly PayslipHistoryViewModel _parent;
            private int _payslipId;
            private string _description;
            private DateTime _period;
            private string _payRun;
            private string _payslipType;
            private PayslipLocalDocStatus _localDocStatus;

            public string Description
            {
                get { return _description; }
                set
                {
                    SetProperty(ref _description, value);
                }
            }

            public DateTime Period
            {
                get { return _period; }
                set
                {
                    SetProperty(ref _period, value);
                }
            }

            public string PayRun
            {
                get { return _payRun; }
                set
                {
                    SetProperty(ref _payRun, value);
                }
            }

            public string PayslipType
            {
                get { return _payslipType; }
                set
                {
                    SetProperty(ref _payslipType, value);
                }
            }

            public PayslipLocalDocStatus LocalDocStatus
            {
                get { return _localDocStatus; }
                set
                {
                    SetProperty(ref _localDocStatus, value);
                }
            }

            public ICommand ActionCommand { get; private set; }

            public ICommand DeleteCommand { get; private set; }

            public PayslipViewModel(PayslipHistoryViewModel parent, Payslip payslip)
            {
                _parent = parent;
                // The monitor is indexed by payslip id, and the handler updates this row whenever
                // that payslip changes.
                _parent._payslipService.PayslipsMonitor[payslip.Id].Changed += Payslip_Changed;

                _payslipId = payslip.Id;
                _description = payslip.Description;
                _period = payslip.Period;
                _payRun = payslip.PayRun;
                _payslipType = payslip.PayslipType;
                _localDocStatus = payslip.LocalDocStatus;

                // Action and delete share one preventer for this row; other rows each have their
                // own.
                var commandPreventer = new ReentrantPreventer();

                this.ActionCommand = new Command(async () => await commandPreventer.GuardAsync(DoAction));
                this.DeleteCommand = new Command(() => commandPreventer.Guard(DoDelete));
            }

            /// <summary>
            /// A downloaded document is opened, a document being downloaded is left alone, and any
            /// other status starts a download that is not awaited; the new status reaches the row
            /// later through Payslip_Changed.
            /// </summary>
            private async Task DoAction()
            {
                await _parent.GuardExceptionAsync(async () =>
                    {
                        if (LocalDocStatus == PayslipLocalDocStatus.Downloaded)
                        {
                            _parent._analytic.PayslipView(_payslipId);
                            await _parent._payslipService.ViewPayslipDocument(_payslipId);
                        }
                        else if (LocalDocStatus != PayslipLocalDocStatus.Downloading)
                        {
                            _parent._analytic.PayslipDownload(_payslipId);
                            _parent._payslipService.DownloadPayslipDocument(_payslipId);
                        }
                    });
            }

            private async void DoDelete()
            {
                await _parent.GuardExceptionAsync(() =>
                {
                    _parent._analytic.PayslipDelete(_payslipId);
                    _parent._payslipService.DeletePayslipDocument(_payslipId);
                });
            }

            /// <summary>
            /// A change with no current payslip is ignored, so the row keeps its last values.
            /// </summary>
            private void Payslip_Changed(object sender, ObjectChangedEventArgs<Payslip> e)
            {
                if (e.Current != null)
                {
                    this.Description = e.Current.Description;
                    this.Period = e.Current.Period;
                    this.PayRun = e.Current.PayRun;
                    this.PayslipType = e.Current.PayslipType;
                    this.LocalDocStatus = e.Current.LocalDocStatus;
                }
            }
        }
    }
}

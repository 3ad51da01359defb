/*
 * Presents one leave cancellation request to an approver by copying fields of an
 * InboxCancelledLeave into display properties, and lets the approver approve, reject or read extra
 * information. Assigning Leave repopulates those properties and moves the change subscription from
 * the previous leave's inbox monitor entry to the new one. When that entry reports a replacement,
 * the handler assigns it back to Leave. Approve and reject submit the leave id, log an analytic
 * event and pop the page, with failures handled by the base GuardExceptionAsync.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Autofac;
using MivoTro.Core;
using MivoTro.EventArguments;
using MivoTro.Interfaces;
using MivoTro.Models;
using MivoTro.ViewFactory;
using Xamarin.Forms;

namespace MivoTro.ViewModels
{
    public class InboxCancelledLeaveDetailsViewModel : BaseViewModel, IViewModel
    {
        private readonly IComponentContext _componentContext;
        private readonly IDataStore _dataStore;
        private readonly IInboxCancelledLeaveService _inboxCancelledLeaveService;
        private readonly IDocumentService _documentService;
        private readonly IAnalyticEvents _analytic;
        private InboxCancelledLeave _leave;
        private string _inboxComments = string.Empty;
        private string _employeeDescription = string.Empty;
        private string _leaveType = string.Empty;
        private string _dateRange = string.Empty;
        private DateTime _fromDate = DateTime.Now;
        private DateTime _toDate = DateTime.Now;
        private double _unitsTaken;
        private string _entitlementUnit = string.Empty;
        private string _leaveReason = string.Empty;
        private string _applicantComment = string.Empty;
        private string _extraInformation = string.Empty;
        private bool _canResubmit;

        public string InboxComments
        {
            get { return _inboxComments; }
            set
            {
                // A changed comment is written through at once: it is copied into
                // Leave.ApproverComment and the whole leave is saved, so Leave must be set before
                // the comment is edited.
                if (SetProperty(ref _inboxComments, value))
                {
                    Leave.ApproverComment = value;
                    _dataStore.SaveInboxCancelledLeave(Leave);
                }
            }
        }

        public InboxCancelledLeave Leave
        {
            get { return _leave; }
            set
            {
                // The previous leave is kept before SetProperty replaces the field, because its id
                // is needed afterwards to unsubscribe.
                var priorLeave = _leave;
                if (SetProperty(ref _leave, value))
                {
                    PopulateData();
                    if (_inboxCancelledLeaveService == null)
                        return;

                    // The handler is added to the new entry before it is removed from the old one.
                    // If the replacement has the same Id and the indexer returns the same monitor,
                    // the add and remove cancel out and one subscription remains.
                    _inboxCancelledLeaveService.InboxMonitor[_leave.Id].Changed += InboxCancelledLeaveDetailsViewModel_Changed;
                    if (priorLeave == null)
                        return;

                    _inboxCancelledLeaveService.InboxMonitor[priorLeave.Id].Changed -= InboxCancelledLeaveDetailsViewModel_Changed;
                }
            }
        }

        public string EmployeeDescription
        {
            get { return _employeeDescription; }
            set { SetProperty(ref _employeeDescription, value); }
        }

        public string LeaveType
        {
            get { return _leaveType; }
            set { SetProperty(ref _leaveType, value); }
        }

        public string DateRange
        {
            get { return _dateRange; }
            set { SetProperty(ref _dateRange, value); }
        }

        public DateTime FromDate
        {
            get { return _fromDate; }
            private set { SetProperty(ref _fromDate, value); } 
        }

        public DateTime ToDate
        {
            get { return _toDate; }
            set { SetProperty(ref _toDate, value); }
        }

        public double UnitsTaken
        {
            get { return _unitsTaken; }
            set { SetProperty(ref _unitsTaken, value); }
        }

        public string EntitlementUnit
        {
            get { return _entitlementUnit; }
            set { SetProperty(ref _entitlementUnit, value); }
        }

        public string LeaveReason
        {
            get { return _leaveReason; }
            set { SetProperty(ref _leaveReason, value); }
        }

        public string ApplicantComment
        {
            get { return _applicantComment; }
            set { SetProperty(ref _applicantComment, value); }
        }

        public string ExtraInformation
        {
            get { return _extraInformation; }
            set { SetProperty(ref _extraInformation, value); }
        }

        public bool CanResubmit
        {
            get { return _canResubmit; }
            set { SetProperty(ref _canResubmit, value); }
        }

        public ICommand ApproveCommand { get; private set; }
        public ICommand RejectCommand { get; private set; }
        public ICommand MoreInfoCommand { get; private set; }

        public InboxCancelledLeaveDetailsViewModel(IConfigurationStore configurationStore, INavigationCoordinator navigationCoordinator, IComponentContext componentContext, IDataStore datastore, IInboxCancelledLeaveService inboxCancelledLeaveService, IDocumentService documentService, IDocumentSelector documentSelector, IAnalyticEvents analytic)
            : base(configurationStore, navigationCoordinator)
        {
            Title = "Leave Cancellation Approval";

            _componentContext = componentContext;
            _dataStore = datastore;
            _inboxCancelledLeaveService = inboxCancelledLeaveService;
            _documentService = documentService;
            _analytic = analytic;

            // All three commands share one ReentrantPreventer instance, so they pass through the
            // same guard instead of one each.
            var commandPreventer = new ReentrantPreventer();
            ApproveCommand = new Command(async () => { await commandPreventer.GuardAsync(ApproveLeaveCancellation);});
            RejectCommand = new Command(async () => { await commandPreventer.GuardAsync(RejectLeave); });
            MoreInfoCommand = new Command(() => { commandPreventer.Guard(PopExtraInfo); });
        }

        private async Task RejectLeave()
        {
            await GuardExceptionAsync(async () =>
            {
                // Errors from the submission or the navigation are reported by GuardExceptionAsync
                // rather than escaping the command.
                _inboxCancelledLeaveService.SubmitReject(Leave.Id);
                _analytic.InboxCancelledLeaveDetails("Reject");
                await NavigationCoordinator.PopAsync();
            });
        }

        private async Task ApproveLeaveCancellation()
        {
            await GuardExceptionAsync(async () =>
            {
                _inboxCancelledLeaveService.SubmitApprove(Leave.Id);
                _analytic.InboxCancelledLeaveDetails("Approve");
                await NavigationCoordinator.PopAsync();
            });
        }

        private async void PopExtraInfo ()
        {
            await GuardExceptionAsync(() =>
            {
                // Shows the leave's extra information in a dialog titled More Info.
                UserDialogs.Instance.AlertAsync(Leave.ExtraInformation, "More Info");
            });
        }

        private void PopulateData()
        {
            // With no leave, nothing is reset, so the earlier values stay in place.
            if (Leave == null)
                return;

            LeaveType = Leave.TypeDescription;
            // Units are shown without sign, so a total of -1.5 displays as 1.5.
            UnitsTaken = Math.Abs(Leave.TotalUnits);
            ApplicantComment = Leave.Comment;
            LeaveReason = Leave.LeaveReason;
            EntitlementUnit = Leave.EntitlementUnits;
            ExtraInformation = Leave.ExtraInformation;
            // Only calendar days are compared. A leave that starts and ends on the same day shows
            // one date in dd MMM yy form, and a longer one shows both dates joined by a dash.
            if (Leave.FromDate.Date == Leave.ToDate.Date)
                DateRange = Leave.FromDate.ToString("dd MMM yy");
            else
                DateRange = Leave.FromDate.ToString("dd MMM yy") + " - " + Leave.ToDate.ToString("dd MMM yy");

            EmployeeDescription = Leave.FirstName + " " + Leave.LastName + " - " + Leave.EmployeeCode;

            // Resubmit permission comes from the service rather than the leave, and it is read
            // again on every repopulation.
            CanResubmit = _inboxCancelledLeaveService.GetResubmitPermission();
        }

        private void InboxCancelledLeaveDetailsViewModel_Changed(object sender, ObjectChangedEventArgs<InboxCancelledLeave> e)
        {
            // Events where either side is null are ignored, so only the replacement of an existing
            // leave updates the view.
            if (e.Previous == null || e.Current == null)
                return;

            // Going through the Leave setter repopulates the display and renews the subscription.
            Leave = e.Current;
        }

        /// <summary>
        /// Navigation and init hooks do nothing; the title comes from the constructor.
        /// </summary>
        public void NavigatingTo(object stateObject)
        {
        }

        public void NavigatedTo(object stateObject)
        {
        }

        public string GetTitle()
        {
            return Title;
        }

        public void Init()
        {
        }
    }
}

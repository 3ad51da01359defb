/*
 * Shows one submitted leave application and lets the user edit or resubmit it. Assigning Leave
 * does most of the work: it builds the units text, joins any stored leave exceptions into
 * StatusDescription for Error or Warning states, and loads the attachments from the data store.
 * The Status* properties read Leave and StatusDescription to decide whether a banner shows and in
 * what colour. Edit copies the current leave into a freshly resolved LeaveApplicationViewModel and
 * pushes it. ReSubmit marks the leave for resubmission, saves it, submits it and then returns to
 * the leave history.
 */
using MivoTro.Controls.ApolloStyle;
using MivoTro.Interfaces;
using MivoTro.Models;
using MivoTro.ViewFactory;
using MivoTro.Views;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace MivoTro.ViewModels
{
    public class LeaveDetailsViewModel : BaseViewModel, IViewModel
    {
        #region Fields

        /// <summary>
        /// Declared and filled here by nothing; attachments reach the view only through
        /// _attachmentContainer.
        /// </summary>
        private readonly Dictionary<string, LeaveAttachment> _attachmentsLut = new Dictionary<string, LeaveAttachment>();
        /// <summary>
        /// Used in PerformEditLeaveApplication to resolve a new LeaveApplicationViewModel on each
        /// edit.
        /// </summary>
        private readonly IComponentContext _componentContext;
        private readonly IDataStore _dataStore;
        private readonly ILeaveService _leaveService;
        private readonly IDocumentService _documentService;
        private readonly IAnalyticEvents _analytic;
        /// <summary>
        /// Created once with the view model and kept for its lifetime; only its Attachments list is
        /// replaced when Leave changes.
        /// </summary>
        private readonly AttachmentContainer _attachmentContainer = new AttachmentContainer();
        private LeaveApplication _leave;
        private string _leaveTypeReason = string.Empty;

        /// <summary>
        /// Backing store for StatusDescription; it keeps its last value until Leave is set to
        /// another Error or Warning application.
        /// </summary>
        public string _statusDescription = string.Empty;
        private string _unitsTakenDisplay = string.Empty;

        #endregion

        #region Constructor

        public LeaveDetailsViewModel(IConfigurationStore configurationStore, INavigationCoordinator navigationCoordinator,
            ILeaveService leaveService, IDocumentService documentService, IComponentContext componentContext,
            IDataStore datastore, IAnalyticEvents analytic) : base(configurationStore, navigationCoordinator)
        {
            _leaveService = leaveService;
            _documentService = documentService;
            _componentContext = componentContext;
            _dataStore = datastore;
            _analytic = analytic;
            Title = "Leave Details";

            ReSubmitCommand = new Command(ReSubmit);
            EditCommand = new Command(Edit);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the re submit command.
        /// </summary>
        public ICommand ReSubmitCommand { get; protected set; }

        /// <summary>
        /// Gets the edit command.
        /// </summary>
        public ICommand EditCommand { get; protected set; }

        public AttachmentContainer AttachmentContainer
        {
            get { return _attachmentContainer; }
        }

        public LeaveApplication Leave
        {
            get { return _leave; }
            set
            {
                // SetProperty returns true only when the value changed, so assigning the same
                // instance again does not reload exceptions or attachments.
                if (SetProperty(ref _leave, value))
                {
                    if (Leave != null)
                    {
                        // Joins the captured units and the unit flag with a space, so UnitsCapture
                        // 2 gives text starting "2 " and followed by the flag.
                        UnitsTakenDisplay = String.Format("{0} {1}", Leave.UnitsCapture, Leave.UnitTypeFlag);

                        if (Leave.State == LeaveApplication.SubmissionStatus.Error ||
                            Leave.State == LeaveApplication.SubmissionStatus.Warning)
                        {
                            // Exceptions are looked up by reference number, not by Id, and are
                            // read only for the two failure states.
                            IEnumerable<LeaveException> exceptions = _leaveService.GetLeaveException(Leave.ReferenceNumber);

                            StringBuilder builder = new StringBuilder();
                            foreach (LeaveException e in exceptions)
                            {
                                // Each exception becomes one line such as "Start Date: message";
                                // Trim then removes the newline left after the last line.
                                builder.AppendLine(e.PropertyFriendlyName + ": " + e.Message);
                            }
                            StatusDescription = builder.ToString().Trim();
                        }

                        //Attachments
                        AttachmentContainer.Attachments = _dataStore.GetLeaveAttachments(Leave.Id);
                    }
                }
            }
        }

        public string LeaveTypeReason
        {
            get
            {
                if (Leave != null
                    && _dataStore != null
                    && _leaveService != null)
                {
                    // Computed on every read from the session, leave type and reason ids; it has
                    // no backing field and raises no change notice of its own.
                    LeaveReason leaveTypeReason =
                        _dataStore.GetLeaveReasonById(_leaveService.CurrentSessionId, Leave.LeaveTypeID,
                            Leave.LeaveReasonID);

                    // An unknown reason, or a missing Leave or service, yields an empty string
                    // rather than null.
                    if (leaveTypeReason != null)
                        return leaveTypeReason.Description;
                    else
                        return String.Empty;
                }
                return String.Empty;
            }
        }

        public string StatusDescription
        {
            get { return _statusDescription; }
            private set { SetProperty(ref _statusDescription, value); }
        }

        public string UnitsTakenDisplay
        {
            get { return _unitsTakenDisplay; }
            private set { SetProperty(ref _unitsTakenDisplay, value); }
        }

        public bool StatusError
        {
            get
            {
                // True only when the leave is in Error and there is exception text; an Error state
                // with no exceptions shows no error flag.
                if (Leave != null && Leave.State == LeaveApplication.SubmissionStatus.Error && !String.IsNullOrEmpty(StatusDescription))
                    return true;

                return false;
            }
        }

        public bool StatusWarning
        {
            get
            {
                if (Leave != null && Leave.State == LeaveApplication.SubmissionStatus.Warning && !String.IsNullOrEmpty(StatusDescription))
                    return true;

                return false;
            }
        }

        public bool StatusIsVisible
        {
            get
            {
                // Requires both a failure state and non-empty text, so the banner stays hidden
                // when no exceptions were found.
                if (Leave != null &&
                    (Leave.State == LeaveApplication.SubmissionStatus.Warning ||
                     Leave.State == LeaveApplication.SubmissionStatus.Error))
                {
                    if (!String.IsNullOrEmpty(StatusDescription))
                        return true;
                }

                return false;
            }
        }

        public Color StatusBackgroundColor
        {
            get
            {
                if (Leave != null)
                {
                    // Every state other than Error and Warning falls through to Transparent, as
                    // does a null Leave.
                    switch (Leave.State)
                    {
                        case LeaveApplication.SubmissionStatus.Error:
                            return ApolloColors.BackgroundError;
                        case LeaveApplication.SubmissionStatus.Warning:
                            return ApolloColors.BackgroundWarning;
                    }
                }

                return Color.Transparent;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Bound to EditCommand; nothing happens unless the user answers Yes to the recalculation
        /// prompt.
        /// </summary>
        private async void Edit()
        {
            if (await PromptAlert("Confirm to Proceed?",
                "Application will recalculate your leave's duration.", "Yes",
                "No"))
            {
                await PerformEditLeaveApplication();
            }
        }

        private async Task PerformEditLeaveApplication()
        {
            await GuardExceptionAsync(async () =>
            {
                // A new view model is resolved for each edit so that no state carries over from an
                // earlier edit.
                LeaveApplicationViewModel leaveApplicationVm =
                    _componentContext.Resolve<LeaveApplicationViewModel>();
                leaveApplicationVm.EnsureInitialized();

                // The same LeaveApplication instance is handed over, not a copy, so changes made
                // on the edit page act on this object.
                leaveApplicationVm.LeaveApplication = Leave;

                leaveApplicationVm.SelectedLeaveType =
                    new LeaveTypeDisplay(_dataStore.GetLeaveTypeAndBalancesByLeaveTypeId(_leaveService.CurrentSessionId,
                        Leave.LeaveTypeID));
                // Looks the reason up again from the data store rather than reusing the
                // LeaveTypeReason text, because the edit page needs the LeaveReason object.
                leaveApplicationVm.SelectedLeaveTypeReason = _dataStore.GetLeaveReasonById(_leaveService.CurrentSessionId,
                    Leave.LeaveTypeID, Leave.LeaveReasonID);
                leaveApplicationVm.StartDate = Leave.StartDate;
                leaveApplicationVm.EndDate = Leave.EndDate;
                leaveApplicationVm.Comments = Leave.Comments;

                //Attachments
                leaveApplicationVm.AttachmentContainer.Attachments = _dataStore.GetLeaveAttachments(Leave.Id);

                leaveApplicationVm.IsNew = false;

                // Only when the leave type captures units as "I" or "U" are the stored units and
                // override flag copied; for other types the edit page gets neither value from
                // here.
                if (leaveApplicationVm.SelectedLeaveType.Leave.CaptureUnits == "I" ||
                    leaveApplicationVm.SelectedLeaveType.Leave.CaptureUnits == "U")
                {
                    leaveApplicationVm.UnitsOverridden = Leave.UnitsOverridden;
                    leaveApplicationVm.UnitsTaken = Leave.UnitsCapture;
                }

                // Passes the current exception text along so the edit page can show the same
                // status message.
                leaveApplicationVm.StatusDescription = StatusDescription;
                await NavigationCoordinator.PushAsync(leaveApplicationVm);
            });
        }


        /// <summary>
        /// Resubmits the previously submitted leave application.
        /// </summary>
        private async void ReSubmit()
        {
            await GuardExceptionAsync(async () =>
            {
                // An Id of 0 skips everything, so an unsaved leave cannot be resubmitted.
                if (Leave.Id != 0)
                {
                    var resubmitted = false;
                    try
                    {
                        if (await PromptAlert(null, "Confirm to Re-Submit?", "Yes", "No"))
                        {
                            // Set before the submit runs, so the finally block records the
                            // analytic event even when the submit throws.
                            resubmitted = true;
                            // The loading dialog is disposed when the using block ends, whether
                            // the submit succeeds or throws.
                            using (UserDialogs.Instance.Loading("Submitting...", null, null, true))
                            {
                                //Resubmit
                                Leave.State = LeaveApplication.SubmissionStatus.SubmitOfflineResubmit;

                                // The state change is saved locally first so the leave is stored
                                // as awaiting resubmission before the network call is made.
                                _leaveService.SaveLeave(Leave, null);

                                await _leaveService.SubmitLeaveApplication(Leave.Id, true);
                            }

                            NavigateToLeaveHistory();
                        }
                    }
                    catch (Exception ex)
                    {
                        // A web-related failure is treated as a delay: the user is told the leave
                        // will be sent later and is taken to the history. Any other exception is
                        // rethrown to the surrounding guard.
                        if (TryGetWebException(ex) != null)
                        {
                            await NotifyOperationFailed("Connection Failure", "Leave application will be sent when the connection is back or the server is reachable.");

                            NavigateToLeaveHistory();
                        }
                        else
                        {
                            throw;
                        }
                    }
                    finally
                    {
                        if (resubmitted)
                            _analytic.LeaveApplication(Leave, true);
                    }
                }
            });
        }

	    /// <summary>
	    /// Errors from opening the local file are shown to the user with their message rather than
	    /// passed on to the caller.
	    /// </summary>
	    public async void AttachmentView(string attachmentDocumentId)
	    {
		    try
		    {
                _leaveService.ViewAttachmentLocal(attachmentDocumentId);
            }
		    catch (Exception exception)
		    {
			    await NotifyOperationFailed(null, $"Unable to view file.{Environment.NewLine}{exception.Message}");
		    }
	    }

	    public async void NavigateToLeaveHistory()
        {
            // Goes to the leave history through SetAsync rather than PushAsync; it is called after
            // a completed resubmit and after a connection failure.
            await NavigationCoordinator.SetAsync<LeaveHistoryViewModel>(false);
        }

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

        #endregion
    }

    /// <summary>
    /// Wraps a LeaveType with display strings for the leave application page; every property reads
    /// Leave, so a null Leave throws on access.
    /// </summary>
    public class LeaveTypeDisplay
    {
        public LeaveTypeDisplay(LeaveType leave)
        {
            Leave = leave;
        }

        public LeaveType Leave { get; set; }

        public string Description
        {
            get { return Leave.Description; }
        }

        public string LongDescription
        {
            // For description "Annual", balance 10 and units "Days" this gives "Annual (10 Days)".
            get { return string.Format("{0} ({1} {2})", Leave.Description, Leave.Balance, Leave.EntitlementUnits); }
        }

        public decimal Balance
        {
            get { return Leave.Balance; }
        }

        public string BalanceDescription
        {
            get { return string.Format("Available:{0} {1}", Leave.Balance, Leave.EntitlementUnits); }
        }

        public string PendingDescription
        {
            // Shows units taken that are not yet processed, using the same units label as the
            // balance.
            get { return string.Format("Pending:{0} {1}", Leave.UnprocessUnitsTaken, Leave.EntitlementUnits); }
        }

        public string UnitsDescription
        {
            get
            {
                // Uses the same "I" and "U" test as the edit flow; for those types "(Override)" is
                // added straight after the description with no space.
                if (
                    Leave.CaptureUnits == "I" ||
                    Leave.CaptureUnits == "U")
                    return String.Format("{0}(Override)", Leave.UnitsDescription);

                return Leave.UnitsDescription;
            }
        }
    }
}

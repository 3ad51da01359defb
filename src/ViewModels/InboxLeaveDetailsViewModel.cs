/*
 * Backs a screen where an approver reviews one leave request and approves, rejects or resubmits
 * it. Assigning Leave copies the model's fields into bindable properties through PopulateData,
 * builds one nested attachment view model per attachment, and subscribes to the service's
 * InboxMonitor entry for that leave. A later change reported by that monitor assigns the new
 * record to Leave, which refreshes the whole screen. Each decision command sends the leave id to
 * the service, logs an analytics event and pops the page. Text typed into InboxComments is written
 * onto the leave and saved to the data store as it changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Xamarin.Forms;
using MivoTro.Controls.ApolloStyle;
using MivoTro.Core;
using MivoTro.EventArguments;
using MivoTro.Interfaces;
using MivoTro.Models;
using MivoTro.ViewFactory;
using Acr.UserDialogs;

namespace MivoTro.ViewModels
{
    public class InboxLeaveDetailsViewModel : BaseViewModel, IViewModel
    {
        /// <summary>
        /// Only stores dependencies and wires commands; the bound properties stay at their defaults
        /// until Leave is assigned or Init runs.
        /// </summary>
        public InboxLeaveDetailsViewModel(IConfigurationStore configurationStore, INavigationCoordinator navigationCoordinator, IComponentContext componentContext, 
            IDataStore datastore, IInboxLeaveService inboxLeaveService, 
            IDocumentService documentService, IDocumentSelector documentSelector,
            IAnalyticEvents analytic)
            : base(configurationStore, navigationCoordinator)
        {
            Title = "Leave Request Approval";
            _componentContext = componentContext;
            _dataStore = datastore;
            _inboxLeaveService = inboxLeaveService;
            _documentService = documentService;
            _analytic = analytic;

            // A single preventer instance is shared by all four commands, so its guarding applies
            // across them rather than separately per command.
            var commandPreventer = new ReentrantPreventer();

            ApproveCommand = new Command(async () => await commandPreventer.GuardAsync(ApproveLeave));
            RejectCommand = new Command(async () => await commandPreventer.GuardAsync(RejectLeave));
            ResubmitCommand = new Command(async () => await commandPreventer.GuardAsync(ResubmitLeave));
            // Uses the synchronous Guard because PopExtraInfo is async void and returns no Task to
            // await.
            MoreInfoCommand = new Command(() => commandPreventer.Guard(PopExtraInfo));
        }

        /// <summary>
        /// Created once with the view model; the property always returns this same instance.
        /// </summary>
        readonly AttachmentContainer _attachmentContainer = new AttachmentContainer();
        public AttachmentContainer AttachmentContainer 
        {
            get
            {
                return _attachmentContainer;
            }
        }

        /// <summary>
        /// Keyed by attachment Id as a string; PopulateData replaces the whole dictionary, so
        /// bindings are notified of the new set at once.
        /// </summary>
        public Dictionary<string, InboxLeaveAttachmentViewModel> Attachments
        {
            get { return _attachments; }
            set { SetProperty(ref _attachments, value); }
        }
        Dictionary<string, InboxLeaveAttachmentViewModel> _attachments = new Dictionary<string, InboxLeaveAttachmentViewModel>();

        /// <summary>
        /// Only when the text actually changes (SetProperty returns true) is it copied to
        /// Leave.ApproverComment and the leave saved, so every edit triggers a save; Leave must
        /// already be set by then.
        /// </summary>
        public string InboxComments
        {
            get { return _inboxComments; }
            set
            {
                if (SetProperty(ref _inboxComments, value))
                {
                    Leave.ApproverComment = value;
                    _dataStore.SaveInboxLeave(Leave);
                }
            }
        }
        string _inboxComments = string.Empty;

        /// <summary>
        /// On a real change this refreshes the display first, then subscribes to the new leave's
        /// monitor entry and unsubscribes from the old one by Id. With no inbox service it stops
        /// after PopulateData. When the Changed handler assigns an updated record with the same Id,
        /// the handler is added and then removed on that Id's entry; if the monitor returns the
        /// same entry for an Id, one subscription remains.
        /// </summary>
        public Models.InboxLeave Leave
        { 
            get { return _leave; }
            set 
            { 
                var oldLeave = _leave; 
                if (SetProperty(ref _leave, value))
                {
                    PopulateData();
                    if (_inboxLeaveService == null) return;
                    _inboxLeaveService.InboxMonitor[_leave.Id].Changed += InboxLeaveDetailsViewModel_Changed;
                    if (oldLeave != null)
                    {
                        _inboxLeaveService.InboxMonitor[oldLeave.Id].Changed -= InboxLeaveDetailsViewModel_Changed;
                    }
                }
            }
        }

        public string EmployeeDescription
        {
            get { return _employeeDescription; }
            set { SetProperty(ref _employeeDescription, value); }
        }
        string _employeeDescription = string.Empty;

        public string LeaveType
        {
            get { return _leaveType; }
            set { SetProperty(ref _leaveType, value); }
        }
        string _leaveType = string.Empty;

        public string LeaveReason
        {
            get { return _leaveReason; }
            set { SetProperty(ref _leaveReason, value); }
        }
        string _leaveReason = string.Empty;

        public string ApplicantComment
        {
            get { return _applicantComment; }
            set { SetProperty(ref _applicantComment, value); }
        }
        string _applicantComment = string.Empty;

        public string DateRange
        {
            get { return _dateRange; }
            set { SetProperty(ref _dateRange, value); }
        }
        string _dateRange = string.Empty;

        public DateTime FromDate
        {
            get { return _fromDate; }
            private set
            {
                 SetProperty(ref _fromDate, value);
            }
        }
        DateTime _fromDate = DateTime.Now;

        public DateTime ToDate
        {
            get { return _toDate; }
            set
            {
                 SetProperty(ref _toDate, value);
            }
        }
        DateTime _toDate = DateTime.Now;

        public double UnitsAvailable
        {
            get { return _unitsAvailable; }
            set { SetProperty(ref _unitsAvailable, value); }
        }
        double _unitsAvailable = 0;

        public double UnitsTaken
        {
            get { return _unitsTaken; }
            set { SetProperty(ref _unitsTaken, value); }
        }
        double _unitsTaken = 0;

        public string EntitlementUnit
        {
            get { return _entitlementUnit; }
            set { SetProperty(ref _entitlementUnit, value); }
        }
        string _entitlementUnit = string.Empty;

        public string ExtraInformation
        {
            get { return _extraInformation; }
            set { SetProperty(ref _extraInformation, value); }
        }
        string _extraInformation = string.Empty;

        public bool HasAttachment
        {
            get { return _hasAttachment; }
            set { SetProperty(ref _hasAttachment, value); }
        }
        bool _hasAttachment = false;

        /// <summary>
        /// Taken from a service-wide permission, not from the leave record.
        /// </summary>
        public bool CanResubmit
        {
            get { return _canResubmit; }
            set { SetProperty(ref _canResubmit, value); }
        }
        bool _canResubmit = false;

        public ICommand ApproveCommand { get; private set; }
        public ICommand RejectCommand { get; private set; }
        public ICommand ResubmitCommand { get; private set; }
        public ICommand MoreInfoCommand { get; private set; }

        readonly IComponentContext _componentContext;
        readonly IInboxLeaveService _inboxLeaveService;
        readonly IDocumentService _documentService;
        readonly IAnalyticEvents _analytic;
        readonly IDataStore _dataStore;
        Models.InboxLeave _leave;

        /// <summary>
        /// All steps run inside GuardExceptionAsync; if the service call throws, the analytics
        /// event and navigation are skipped.
        /// </summary>
        async Task ResubmitLeave()
        {
            await GuardExceptionAsync(async () =>
            {
                _inboxLeaveService.SubmitResubmit(Leave.Id);
                _analytic.InboxAppliedLeaveDetails("ReSubmit");
                await NavigationCoordinator.PopAsync();
            });
        }

        /// <summary>
        /// Same shape as ResubmitLeave: reject by id, log "Reject", then leave the page.
        /// </summary>
        async Task RejectLeave()
        {
            await GuardExceptionAsync(async () =>
            {
                _inboxLeaveService.SubmitReject(Leave.Id);
                _analytic.InboxAppliedLeaveDetails("Reject");
                await NavigationCoordinator.PopAsync();
            });
        }

        /// <summary>
        /// Same shape again with the "Approve" event; only the service method and event name
        /// differ.
        /// </summary>
        async Task ApproveLeave()
        {
            await GuardExceptionAsync(async () =>
            {
                _inboxLeaveService.SubmitApprove(Leave.Id);
                _analytic.InboxAppliedLeaveDetails("Approve");
                await NavigationCoordinator.PopAsync();
            });
        }

        /// <summary>
        /// Reads Leave.ExtraInformation directly, which matches the ExtraInformation property once
        /// PopulateData has run.
        /// </summary>
        async void PopExtraInfo()
        {
            await GuardExceptionAsync(() =>
            {
                UserDialogs.Instance.AlertAsync(Leave.ExtraInformation, "More Info");
            });
        }

        /// <summary>
        /// Does nothing while Leave is null, so it is safe to call from Init before a leave is
        /// assigned. Otherwise it copies the model fields, builds the date and employee text,
        /// rebuilds the attachment rows and reads the resubmit permission.
        /// </summary>
        void PopulateData()
        {
            if (Leave == null) return;

            LeaveType = Leave.LeaveType;
            UnitsAvailable = Leave.Available;
            UnitsTaken = Leave.UnitsTaken;
            EntitlementUnit = Leave.EntitlementUnits;
            LeaveReason = Leave.LeaveReason;
            ApplicantComment = Leave.Comment;
            ExtraInformation = Leave.ExtraInformation;
            HasAttachment = Leave.HasAttachments;

            // Compares only the date parts, so a leave from 09:00 to 17:00 on one day shows a
            // single date, while a leave over two days shows "from - to". Each date uses a
            // two-digit day, an abbreviated month and a two-digit year in the current culture.
            if (Leave.FromDate.Date == Leave.ToDate.Date)
            {
                DateRange = Leave.FromDate.ToString("dd MMM yy");
            }
            else
            {
                DateRange = Leave.FromDate.ToString("dd MMM yy") + " - " + Leave.ToDate.ToString("dd MMM yy");
            }

            // Produces "First Last - Code" from the three leave fields.
            EmployeeDescription = Leave.FirstName + " " + Leave.LastName + " - " + Leave.EmployeeCode;

            // Each attachment gets its own row view model, which subscribes itself to its
            // attachment monitor in its constructor; ToDictionary throws if two attachments share
            // an Id.
            var attachments = _inboxLeaveService.GetInboxAttachments(Leave.Id).ToList();
            Attachments = attachments.ToDictionary(x => x.Id.ToString(), x => new InboxLeaveAttachmentViewModel(this, x));

            // The service is asked without a leave id, so this call does not vary from one leave
            // to another.
            CanResubmit = _inboxLeaveService.GetResubmitPermission();
        }

        /// <summary>
        /// Replaces Leave only when the event carries both a previous and a current record, so
        /// events without one of them leave the screen unchanged.
        /// </summary>
        private void InboxLeaveDetailsViewModel_Changed(object sender, ObjectChangedEventArgs<InboxLeave> e)
        {
            if (e.Previous != null && e.Current != null)
            {
                Leave = e.Current;
            }
        }

        public async void AttachmentView(string attachmentDocumentId)
        {
            return;
        }

        /// <summary>
        /// Returns the fixed title set in the constructor.
        /// </summary>
        public string GetTitle()
        {
            return Title;
        }

        /// <summary>
        /// Re-runs PopulateData for the current Leave, which also rebuilds the attachment rows with
        /// new row view models.
        /// </summary>
        public void Init()
        {
            PopulateData();
        }

        public void NavigatedTo(object stateObject)
        {
        }

        public void NavigatingTo(object stateObject)
        {
        }

        /// <summary>
        /// One row per attachment: it shows the document name with a status prefix and colour, and
        /// on tap either views or downloads the document. Being nested, it reaches the parent's
        /// private service and analytics fields through _parent.
        /// </summary>
        public class InboxLeaveAttachmentViewModel : ViewModel
        {
            InboxLeaveDetailsViewModel _parent;
            /// <summary>
            /// Kept so that commands can address the attachment after display updates have replaced
            /// the model object.
            /// </summary>
            int _inboxAttachmentId;

            public string DocumentName
            {
                get { return _documentName; }
                private set { SetProperty(ref _documentName, value); }
            }
            string _documentName;

            public AttachmentLocalStatus Status
            {
                get { return _status; }
                private set { SetProperty(ref _status, value); }
            }
            AttachmentLocalStatus _status;

            public Color ColorStatus
            {
                get { return _colorStatus; }
                private set { SetProperty(ref _colorStatus, value); }
            }
            Color _colorStatus;

            public ICommand ActionCommand { get; private set; }
            public ICommand DeleteCommand { get; private set; }

            /// <summary>
            /// UpdateDisplay runs once here so the row shows the attachment's current state before
            /// any monitor event arrives.
            /// </summary>
            public InboxLeaveAttachmentViewModel(InboxLeaveDetailsViewModel parent, InboxLeaveAttachment attachment)
            {
                _parent = parent;
                _parent._inboxLeaveService.InboxAttachmentMonitor[attachment.Id].Changed += InboxLeaveAttachment_Changed;

                _inboxAttachmentId = attachment.Id;

                UpdateDisplay(attachment);

                // A separate preventer from the parent's, shared only by this row's two commands.
                var commandPreventer = new ReentrantPreventer();

                ActionCommand = new Command(() => commandPreventer.Guard(DoAction));
                DeleteCommand = new Command(() => commandPreventer.Guard(DoDelete));
            }

            /// <summary>
            /// A Downloaded attachment is opened; a Downloading one is left alone; any other status
            /// starts a download. So tapping a row in DownloadError retries the download and logs
            /// "DownloadAttachment".
            /// </summary>
            private async void DoAction()
            {
                await _parent.GuardExceptionAsync(() =>
                {
                    if (Status == AttachmentLocalStatus.Downloaded)
                    {
                        _parent._inboxLeaveService.ViewAttachmentDocument(_inboxAttachmentId);
                        _parent._analytic.InboxAppliedLeaveDetails("ViewAttachment");
                    }
                    else if (Status != AttachmentLocalStatus.Downloading)
                    {
                        _parent._inboxLeaveService.DownloadAttachmentDocument(_inboxAttachmentId);
                        _parent._analytic.InboxAppliedLeaveDetails("DownloadAttachment");
                    }
                });
            }

            private void DoDelete()
            {
            }

            /// <summary>
            /// Events without a current attachment are ignored; otherwise the row redraws from the
            /// new state.
            /// </summary>
            void InboxLeaveAttachment_Changed(object sender, ObjectChangedEventArgs<InboxLeaveAttachment> e)
            {
                if (e.Current != null)
                {
                    UpdateDisplay(e.Current);
                }
            }

            /// <summary>
            /// Status is set first so DoAction always branches on the latest state. A status not
            /// handled by the switch keeps the previous name and colour.
            /// </summary>
            void UpdateDisplay(InboxLeaveAttachment attachment)
            {
                Status = attachment.Status;
                switch (attachment.Status)
                {
                    case AttachmentLocalStatus.None:
                        DocumentName = attachment.DocumentName;
                        ColorStatus = ApolloColors.PrimaryBrightGreen;
                        break;
                    // For example, a failed download named "Report.pdf" shows as "[*]Report.pdf"
                    // in red until a retry changes the status.
                    case AttachmentLocalStatus.DownloadError:
                        DocumentName = "[*]" + attachment.DocumentName;
                        ColorStatus = Color.Red;
                        break;
                    case AttachmentLocalStatus.Downloading:
                        DocumentName = "[D]" + attachment.DocumentName;
                        ColorStatus = Color.Gray;
                        break;
                    case AttachmentLocalStatus.Downloaded:
                        DocumentName = attachment.DocumentName;
                        ColorStatus = ApolloColors.PrimaryBlue;
                        break;
                }
            }

        }
    }
}

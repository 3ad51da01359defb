/*
 * Drives a leave application form: the user picks a leave type, an optional reason, a date range
 * and a unit count, attaches documents, and then saves the application as a draft or submits it.
 * Units and dates are kept in step with each other. Changing the type or either date recalculates
 * the units from the user calendar and the daily work hours. Changing the units moves the end date
 * instead, and each of these paths goes through one shared guard object. Cached lists are loaded
 * once on navigation. Afterwards they are kept current by sync begin and end events from the leave
 * and calendar services, and those events also drive the refreshing and loading flags.
 */
using System;
using static System.Environment;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using MivoTro.Constants;
using MivoTro.Core;
using MivoTro.Controls.ApolloStyle;
using MivoTro.EventArguments;
using MivoTro.ExtensionMethods;
using MivoTro.Interfaces;
using MivoTro.Models;
using MivoTro.Platform;
using MivoTro.ViewFactory;
using MivoTro.Views;
using Xamarin.Forms;

namespace MivoTro.ViewModels
{
    public class LeaveApplicationViewModel : BaseViewModel, IViewModel
    {
        /// <summary>
        /// Stays null for a new form until Draft or Submit creates it. Once set, later saves update
        /// the same object, so its reference number and creation date are kept.
        /// </summary>
        public LeaveApplication LeaveApplication { get; set; }
        /// <summary>
        /// When true, EnsureInitialized recalculates units even if UnitsOverridden is set.
        /// </summary>
        public bool IsNew { get; set; } = true;
        /// <summary>
        /// Set to true by the UnitsTaken setter whenever a leave type with Leave data is selected.
        /// CalculateUnit resets it to false right after its own assignment, so it stays true only
        /// after a units change made outside CalculateUnit. It is stored on the application when
        /// saving.
        /// </summary>
        public bool UnitsOverridden { get; set; } = false;

        public ICommand SubmitCommand { get; protected set; }
        public ICommand SaveDraftCommand { get; protected set; }
        public ICommand RefreshCommand { get; protected set; }

        #region Attachment

        public AttachmentContainer AttachmentContainer => _attachmentContainer;

        #endregion

        public string CompanyName
        {
            get => _companyName;
            set
            {
                SetProperty(ref _companyName, value);
            }
        }

        #region Leave Type

        /// <summary>
        /// Rebuilt from the service's leave types by InitSyncLeaveTypes and by the LeaveTypesSyncOp
        /// end handler.
        /// </summary>
        private List<LeaveTypeDisplay> _leaveTypesAndBalances = new List<LeaveTypeDisplay>();
        
        private List<LeaveReason> _leaveTypeReasons = new List<LeaveReason>();
        
        /// <summary>
        /// Calendar entries used for day fractions and holiday checks. When the list is empty,
        /// every day counts as a full working day.
        /// </summary>
        private List<UserCalendar> _userCalendar = new List<UserCalendar>();

        public List<LeaveTypeDisplay> LeaveTypesAndBalances
        {
            get => _leaveTypesAndBalances;
            set => SetProperty(ref _leaveTypesAndBalances, value);
        }

        public List<LeaveReason> LeaveTypeReasons
        {
            get => _leaveTypeReasons;
            set => SetProperty(ref _leaveTypeReasons, value);
        }
        
        public bool DisplayLeaveReason
        {
            get => _displayLeaveReason;
            set => SetProperty(ref _displayLeaveReason, value);
        }

        /// <summary>
        /// Stays null until the user picks a type. Submit and Draft refuse to save while it is
        /// null.
        /// </summary>
        public LeaveTypeDisplay SelectedLeaveType
        {
            get => _selectedLeaveType;
            set
            {
                // Runs only when the value really changed. The reason is cleared first, then the
                // reason list and attachment permission are reloaded for the new type, and units
                // are recalculated for the current dates.
                if (SetProperty(ref _selectedLeaveType, value))
                    _unitsCalculationReentrantPreventer.Guard(() =>
                    {
                        // nullify reason, so user will be prompt of changes if there's any
                        SelectedLeaveTypeReason = null;

                        if (_selectedLeaveType == null)
                            return;

                        CanAttachDocument = _selectedLeaveType.Leave.AllowApplicationAttachment;
                        LeaveTypeReasons = _leaveService.GetLeaveReasonsByLeaveType(_selectedLeaveType.Leave.LeaveTypeId).ToList();
                        // The reason picker is shown only when the new type has at least one
                        // reason.
                        DisplayLeaveReason = (LeaveTypeReasons != null && LeaveTypeReasons.Count > 0) ? true : false;

                        UnitsDescription = value.UnitsDescription;

                        CalculateUnit();
                    });
            }
        }

        public string UnitsDescription
        {
            get => _unitsDescription;
            set => SetProperty(ref _unitsDescription, value);
        }

        public bool CanAttachDocument
        {
            get => _canAttachDocument;
            set => SetProperty(ref _canAttachDocument, value);
        }

        public LeaveReason SelectedLeaveTypeReason
        {
            get => _selectedLeaveTypeReason;
            set
            {
                SetProperty(ref _selectedLeaveTypeReason, value);
            }
        }

        #endregion

        #region List Refreshing / Loading Flags

        public bool IsLeaveTypeListRefreshing
        {
            get => _isLeaveTypeListRefreshing;

            set => SetProperty(ref _isLeaveTypeListRefreshing, value);
        }

        public bool IsLeaveReasonListRefreshing
        {
            get => _isLeaveReasonListRefreshing;

            set => SetProperty(ref _isLeaveReasonListRefreshing, value);
        }

        #endregion

        public DateTime StartDate
        {
            get => _startDate;
            set
            {
                // Only the date part is kept, so a picker value with a time of day compares equal
                // to the same day.
                var date = value.Date;

                if (SetProperty(ref _startDate, date))
                    _unitsCalculationReentrantPreventer.Guard(() =>
                    {
                        // Keeps StartDate no later than EndDate. For example, moving the start to
                        // the 10th while the end is the 8th pushes the end to the 10th, and units
                        // are then counted over that single day.
                        if (date > EndDate)
                            EndDate = date;
                        CalculateUnit();
                    });
            }
        }

        public DateTime EndDate
        {
            get => _endDate;
            set
            {
                var date = value.Date;

                // Mirrors the StartDate setter: the time is stripped, and an end before the start
                // pulls the start back to the same day.
                if (SetProperty(ref _endDate, date))
                    _unitsCalculationReentrantPreventer.Guard(() =>
                    {
                        if (date < StartDate)
                            StartDate = date;
                        CalculateUnit();
                    });
            }
        }

        /// <summary>
        /// Upper limit for units, reset by CalculateUnit: 100 for day-based types and 720 for
        /// hour-based types.
        /// </summary>
        public decimal UnitsTakenMaxValue
        {
            get => _unitsTakenMaxValue;

            set => SetProperty(ref _unitsTakenMaxValue, value);
        }

        public decimal UnitsTaken
        {
            get => _unitsTaken;
            set
            {
                // A changed value re-evaluates whether Submit is enabled, then moves EndDate to
                // fit the new count through RefreshDateByUnit inside the shared guard.
                if (SetProperty(ref _unitsTaken, value))
                {
                    UpdateSubmitIsEnableFlag();

                    _unitsCalculationReentrantPreventer.Guard(() =>
                    {
                        RefreshDateByUnit();
                    });
                }

                // This runs even when the value did not change. CalculateUnit depends on clearing
                // it afterwards.
                UnitsOverridden = (SelectedLeaveType?.Leave != null);
            }
        }

        public string Comments
        {
            get => _comments;
            set
            {
                SetProperty(ref _comments, value);
            }
        }

        public string StatusDescription
        {
            get => _statusDescription;
            set => SetProperty(ref _statusDescription, value);
        }

        /// <summary>
        /// True only for an Error state with a non-empty description. StatusWarning applies the
        /// same test to the Warning state.
        /// </summary>
        public bool StatusError
        {
            get
            {
                if (LeaveApplication != null && LeaveApplication.State == LeaveApplicationState.Error && !string.IsNullOrEmpty(StatusDescription))
                    return true;

                return false;
            }
        }

        public bool StatusWarning
        {
            get
            {
                if (LeaveApplication != null && LeaveApplication.State == LeaveApplicationState.Warning && !string.IsNullOrEmpty(StatusDescription))
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Only Error and Warning states get a colour. A null application and every other state
        /// stay transparent.
        /// </summary>
        public Color StatusBackgroundColor
        {
            get
            {
                if (LeaveApplication == null)
                    return Color.Transparent;

                switch (LeaveApplication.State)
                {
                    case LeaveApplicationState.Error: return ApolloColors.BackgroundError;
                    case LeaveApplicationState.Warning: return ApolloColors.BackgroundWarning;
                }

                return Color.Transparent;
            }
        }

        /// <summary>
        /// Matches StatusError or StatusWarning being true.
        /// </summary>
        public bool StatusIsVisible
        {
            get
            {
                if (LeaveApplication != null)
                {
                    if (LeaveApplication.State == LeaveApplicationState.Warning || LeaveApplication.State == LeaveApplicationState.Error)
                    {
                        if (!string.IsNullOrEmpty(StatusDescription))
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Kept true while AttachmentAdd runs, which keeps Submit disabled during that time.
        /// </summary>
        public bool ProcessingAttachment
        {
            get => _processingAttachment;
            private set
            {
                if (SetProperty(ref _processingAttachment, value))
                    UpdateSubmitIsEnableFlag();
            }
        }

        public bool SubmitIsEnabled
        {
            get => _submitIsEnabled;
            set => SetProperty(ref _submitIsEnabled, value);
        }

        /// <summary>
        /// Limit on width times height, in pixels, for images sent as attachments. Larger images
        /// are scaled down by AttachmentAdd.
        /// </summary>
        private const double MaxAreaOfImageAllowedByServer = 2073600;
        /// <summary>
        /// Pixel difference per side under which a computed resize is skipped as not worth doing.
        /// </summary>
        private const int MaxSizeDeviationToBeIgnored = 10;

        private readonly AttachmentContainer _attachmentContainer = new AttachmentContainer();

        private readonly IDataStore _dataStore;
        private readonly ILeaveService _leaveService;
        private readonly ICalendarService _calendarService;
        private readonly IDocumentService _documentService;
        private readonly IImageService _imageService;
        private readonly IAnalyticEvents _analytic;
        
        private string _companyName;
        private LeaveTypeDisplay _selectedLeaveType;
        private LeaveReason _selectedLeaveTypeReason;
        private bool _displayLeaveReason;

        /// <summary>
        /// Starts at the day-based limit. CalculateUnit replaces it whenever a leave type is
        /// selected.
        /// </summary>
        private decimal _unitsTakenMaxValue = 100;
        private decimal _unitsTaken;
        private string _unitsDescription;
        private bool _canAttachDocument;

        private DateTime _startDate = DateTime.Now;
        private DateTime _endDate = DateTime.Now;

        private string _comments = String.Empty;

        private string _statusDescription = String.Empty;

        private bool _submitIsEnabled;

        /// <summary>
        /// Hours in one working day, used to turn day fractions into hours. It falls back to the
        /// default constant when the service has no value.
        /// </summary>
        private decimal _workHours = GlobalConstant.DEFAULT_LEAVE_WORK_HOURS;

        private bool _isLeaveTypeListRefreshing;
        private bool _isLeaveReasonListRefreshing;
        private bool _processingAttachment;

        /// <summary>
        /// One guard instance shared by the SelectedLeaveType, StartDate, EndDate and UnitsTaken
        /// setters. When those setters assign each other, the nested assignment passes through the
        /// same guard.
        /// </summary>
        private ReentrantPreventer _unitsCalculationReentrantPreventer = new ReentrantPreventer();

        /// <summary>
        /// Besides storing the services, the constructor subscribes to sync begin and end events.
        /// End handlers copy fresh data from the services into this view model. Begin handlers only
        /// update the refreshing and loading flags.
        /// </summary>
        public LeaveApplicationViewModel(IConfigurationStore configurationStore, INavigationCoordinator navigationCoordinator, IDataStore dataStore, ILeaveService leaveService, ICalendarService calendarService, ICameraService cameraService, IDocumentService documentService, IDocumentSelector documentSelector, IImageService imageService, IAnalyticEvents analytic) 
            : base(configurationStore, navigationCoordinator)
        {
            _dataStore = dataStore;
            _leaveService = leaveService;
            _calendarService = calendarService;
            _documentService = documentService;
            _imageService = imageService;
            _analytic = analytic;

            SubmitCommand = new Command(Submit);
            SaveDraftCommand = new Command(Draft);
            RefreshCommand = new Command(Refreshing);

            Title = "Leave Application";

            // Reason syncs are grouped per leave type. The flag reflects only the group entry for
            // the currently selected type.
            _leaveService.LeaveReasonsSyncOpGroup.SyncBegin += (s, e) => UpdateIsLeaveReasonListRefreshingFlag();

            _leaveService.LeaveReasonsSyncOpGroup.SyncEnded += (s, e) =>
            {
                // With no type selected, there is no reason list to reload, so the flags are also
                // left as they are.
                if (_selectedLeaveType == null)
                    return;

                LeaveTypeReasons = _leaveService.GetLeaveReasonsByLeaveType(_selectedLeaveType.Leave.LeaveTypeId).ToList();

                UpdateIsLeaveReasonListRefreshingFlag();
                UpdateIsLoadingFlag();
            };

            _leaveService.WorkHoursSyncOp.SyncBegin += (s, e) =>
            {
                UpdateIsLeaveTypeListRefreshingFlag();
                UpdateIsLoadingFlag();
            };

            _leaveService.WorkHoursSyncOp.SyncEnded += (s, e) =>
            {
                // A null result from the service falls back to the default work hours instead of
                // clearing the value.
                _workHours = _leaveService.GetWorkHours() ?? GlobalConstant.DEFAULT_LEAVE_WORK_HOURS;

                UpdateIsLeaveTypeListRefreshingFlag();
                UpdateIsLoadingFlag();
            };

            _leaveService.LeaveTypesSyncOp.SyncBegin += (s, e) =>
            {
                UpdateIsLeaveTypeListRefreshingFlag();
                UpdateIsLoadingFlag();
            };

            _leaveService.LeaveTypesSyncOp.SyncEnded += (s, e) =>
            {
                // Replacing the list wraps each leave type in a new display object. It does not
                // touch SelectedLeaveType, which still points to an object from the earlier list.
                LeaveTypesAndBalances = _leaveService.GetLeaveTypes().Select(x => new LeaveTypeDisplay(x)).ToList();

                UpdateIsLeaveTypeListRefreshingFlag();
                UpdateIsLoadingFlag();
            };

            _calendarService.CalendarEntriesSyncOp.SyncBegin += (s, e) =>
            {
                UpdateIsLeaveTypeListRefreshingFlag();
                UpdateIsLoadingFlag();
            };

            _calendarService.CalendarEntriesSyncOp.SyncEnded += (s, e) =>
            {
                // A new calendar changes day fractions, but units are not recalculated here. They
                // change on the next type or date edit.
                _userCalendar = _calendarService.GetCalendarEntries().ToList();

                UpdateIsLeaveTypeListRefreshingFlag();
                UpdateIsLoadingFlag();
            };
        }

        /// <summary>
        /// Pull-to-refresh handler. It forces access rights, work hours and leave types to sync in
        /// parallel, plus the reasons for the selected type if there is one. The new data reaches
        /// the form through the SyncEnded handlers registered in the constructor.
        /// </summary>
        private async void Refreshing()
        {
            await GuardExceptionAsync(async () =>
            {
                var tasks = new List<Task>()
                {
                    _leaveService.AccessRightsSyncOp.UpdateResultAsync(true),
                    _leaveService.WorkHoursSyncOp.UpdateResultAsync(true),
                    _leaveService.LeaveTypesSyncOp.UpdateResultAsync(true)
                };

                var leaveTypeId = SelectedLeaveType?.Leave?.LeaveTypeId;
                if (leaveTypeId.HasValue)
                    tasks.Add(_leaveService.LeaveReasonsSyncOpGroup[leaveTypeId.Value].UpdateResultAsync(true));

                await Task.WhenAll(tasks);
            });
        }

        #region Attachment

        /// <summary>
        /// Images are scaled to fit the server's area limit and re-encoded as JPG. Other documents
        /// are stored unchanged. Each stored copy is added to the container as not yet sent. Any
        /// failure is reported to the user, and ProcessingAttachment is cleared on every path.
        /// </summary>
        public async Task AttachmentAdd(IDocument document)
        {
            try
            {
                ProcessingAttachment = true;

                if (document.IsImageType())
                {
                    // resize to fit maximum server allowed size
                    var image = await _imageService.LoadImageAsync(document);
                    // The finally block disposes whichever image the variable holds last: the
                    // loaded one, or the resized one after the original was disposed.
                    try
                    {
                        var area = image.Width * image.Height;
                        if (area > MaxAreaOfImageAllowedByServer)
                        {
                            // resize to max attachment area
                            var f = Math.Sqrt(MaxAreaOfImageAllowedByServer / area);

                            var w = (int)(f * image.Width);
                            var h = (int)(f * image.Height);

                            // For a 1930x1080 image, the target is 1924x1077. Both differences (6
                            // and 3) are within the 10-pixel tolerance, so no resize happens, and
                            // the image is still re-encoded as JPG below.
                            if (Math.Abs(image.Width - w) > MaxSizeDeviationToBeIgnored || Math.Abs(image.Height - h) > MaxSizeDeviationToBeIgnored)
                            {
                                var resizedImage = image.Resize(w, h);
                                image.Dispose();
                                image = resizedImage;
                            }
                        }

                        document = await image.CreateDocumentAsync(document.Name, ImageFormat.Jpg);
                    }
                    finally
                    {
                        image.Dispose();
                    }
                }

                // attach resized document to leave application

                var attachment = await _leaveService.SaveAttachmentLocalAsync(CancellationToken.None, document);

                _attachmentContainer.AddAttachment(new LeaveAttachment
                {
                    DocumentId = attachment.Id,
                    DocumentName = attachment.Name,
                    AttachmentSent = false
                });
            }
            catch (Exception ex)
            {
                await NotifyOperationFailed(null, "Unable to attach file." + NewLine + ex.Message);
            }
            finally
            {
                ProcessingAttachment = false;
            }
        }

        /// <summary>
        /// async void, so errors from the local viewer are caught here and reported instead of
        /// reaching the caller.
        /// </summary>
        public async void AttachmentView(string attachmentDocumentId)
        {
            try
            {
                _leaveService.ViewAttachmentLocal(attachmentDocumentId);
            }
            catch (Exception ex)
            {
                await NotifyOperationFailed(null, "Unable to view file." + NewLine + ex.Message);
            }
        }

        /// <summary>
        /// The local file is deleted before the entry is removed from the container. If the delete
        /// throws, the entry stays listed and the user sees an error.
        /// </summary>
        public async void AttachmentDelete(string attachmentDocumentId)
        {
            try
            {
                _leaveService.DeleteAttachmentLocal(attachmentDocumentId);

                _attachmentContainer.RemoveAttachment(attachmentDocumentId);
            }
            catch (Exception ex)
            {
                await NotifyOperationFailed(null, "Unable to delete file." + NewLine + ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// After validation, it copies the form into the application, creating one with a new
        /// reference number if needed. It saves the application locally in Draft state together
        /// with the current attachments and navigates to the history page. Nothing is sent to the
        /// server here.
        /// </summary>
        private async void Draft(object obj)
        {
            await GuardExceptionAsync(async () =>
            {
                if (!await IsLeaveDataValid())
                    return;

                IsLoading = true;

                if (LeaveApplication == null)
                {
                    LeaveApplication = new LeaveApplication();
                    LeaveApplication.ReferenceNumber = GenerateReferenceNumber();
                    LeaveApplication.CreatedDate = DateTime.Now;
                }

                LeaveApplication.LeaveTypeID = SelectedLeaveType.Leave.LeaveTypeId;
                LeaveApplication.Description = SelectedLeaveType.Description;
                LeaveApplication.UnitTypeFlag = SelectedLeaveType.Leave.UnitsDescription;
                LeaveApplication.UnitsOverridden = UnitsOverridden;
                LeaveApplication.UnitsCapture = UnitsTaken;
                LeaveApplication.StartDate = StartDate;
                LeaveApplication.EndDate = EndDate;
                LeaveApplication.Comments = Comments;
                LeaveApplication.CanCancel = true;

                // With no reason selected, any LeaveReasonID already on an existing application is
                // left as it is.
                if (SelectedLeaveTypeReason != null)
                    LeaveApplication.LeaveReasonID = SelectedLeaveTypeReason.LeaveReasonId;

                LeaveApplication.State = LeaveApplicationState.Draft;
                _leaveService.SaveLeave(LeaveApplication, AttachmentContainer.Attachments);

                await NotifyOperationSucceeded(null, "Draft Saved.");
                IsLoading = false;

                NavigateToLeaveHistory();
            });
        }

        /// <summary>
        /// Builds "D", a 14-digit local timestamp, "M", and then the last four characters of the
        /// device Id. For example, a device Id ending in "1234" gives the suffix "1234". Without a
        /// registration or with an empty Id, the suffix is "0000".
        /// </summary>
        private string GenerateReferenceNumber()
        {
            string deviceRegistrationTrimmed;

            var registration = _dataStore.GetDeviceRegistration();
            if (registration != null && registration.DeviceId != String.Empty)
                deviceRegistrationTrimmed = registration.DeviceId.Substring(registration.DeviceId.Length - 4);
            else
                deviceRegistrationTrimmed = "0000";

            return "D" + DateTime.Now.ToString("yyyyMMddHHmmss") + "M" + deviceRegistrationTrimmed;
        }

        /// <summary>
        /// Builds the application like Draft but in Pending state and saves it locally. It then
        /// tries to send it when saving produced a non-zero Id. A web failure only shows a notice,
        /// and the analytics event is logged whether sending succeeds or fails. Failed validation
        /// returns before navigation, so the user stays on the form.
        /// </summary>
        private async void Submit(object obj)
        {
            await GuardExceptionAsync(async () =>
            {
                using (UserDialogs.Instance.Loading("Submitting...", null, null, true))
                {
                    if (!await IsLeaveDataValid())
                        return;

                    if (LeaveApplication == null)
                    {
                        LeaveApplication = new LeaveApplication();
                        LeaveApplication.ReferenceNumber = GenerateReferenceNumber();
                        LeaveApplication.CreatedDate = DateTime.Now;
                    }

                    LeaveApplication.LeaveTypeID = SelectedLeaveType.Leave.LeaveTypeId;
                    LeaveApplication.Description = SelectedLeaveType.Description;
                    LeaveApplication.UnitTypeFlag = SelectedLeaveType.Leave.UnitsDescription;
                    LeaveApplication.UnitsOverridden = UnitsOverridden;
                    LeaveApplication.UnitsCapture = UnitsTaken;
                    LeaveApplication.StartDate = StartDate;
                    LeaveApplication.EndDate = EndDate;
                    LeaveApplication.Comments = Comments;
                    LeaveApplication.CanCancel = true;

                    if (SelectedLeaveTypeReason != null)
                        LeaveApplication.LeaveReasonID = SelectedLeaveTypeReason.LeaveReasonId;

                    LeaveApplication.State = LeaveApplicationState.Pending;
                    _leaveService.SaveLeave(LeaveApplication, AttachmentContainer.Attachments);

                    if (LeaveApplication.Id != 0)
                    {
                        try
                        {
                            // Only exceptions for which TryGetWebException finds a web exception
                            // are caught here. Others pass through finally and up to
                            // GuardExceptionAsync, which skips the navigation below.
                            await _leaveService.SubmitLeaveApplication(LeaveApplication.Id);
                        }
                        catch (Exception e) when (TryGetWebException(e) != null)
                        {
                            //connection failed
                            await NotifyOperationFailed("Connection Failure", "Leave application will be sent when the connection is back or the server is reachable.");
                        }
                        finally
                        {
                            _analytic.LeaveApplication(LeaveApplication);
                        }
                    }
                }

                NavigateToLeaveHistory();
            });
        }

        /// <summary>
        /// Submit needs a non-zero unit count and no attachment in progress. The UnitsTaken and
        /// ProcessingAttachment setters call this method.
        /// </summary>
        private void UpdateSubmitIsEnableFlag()
        {
            SubmitIsEnabled = _unitsTaken != 0M && !_processingAttachment;
        }

        /// <summary>
        /// Loading follows the leave type list state. UpdateIsLeaveReasonListRefreshingFlag also
        /// writes IsLoading, so the most recent caller decides the value.
        /// </summary>
        private void UpdateIsLoadingFlag()
        {
            IsLoading = IsLeaveTypeListRefreshing;
        }

        private void UpdateIsLeaveTypeListRefreshingFlag()
        {
            // The list counts as refreshing while any of leave types, work hours or calendar
            // entries is syncing, because all three feed unit calculation.
            IsLeaveTypeListRefreshing = _leaveService.LeaveTypesSyncOp.IsSyncing || _leaveService.WorkHoursSyncOp.IsSyncing || _calendarService.CalendarEntriesSyncOp.IsSyncing;
        }

        private void UpdateIsLeaveReasonListRefreshingFlag()
        {
            if (SelectedLeaveType != null)
            {
                var syncOp = _leaveService.LeaveReasonsSyncOpGroup[SelectedLeaveType.Leave.LeaveTypeId];
                IsLeaveReasonListRefreshing = syncOp.IsSyncing;
            }
            else
                IsLeaveReasonListRefreshing = false;

            IsLoading = IsLeaveReasonListRefreshing;
        }

        /// <summary>
        /// Passes false to SetAsync. Draft, Submit and cancelling the initialization dialog all use
        /// this method to leave the form.
        /// </summary>
        public async void NavigateToLeaveHistory()
        {
            await NavigationCoordinator.SetAsync<LeaveHistoryViewModel>(false);
        }

        #region IViewModel Implementation

        public string GetTitle()
        {
            return Title;
        }

        public void Init()
        {
        }

        public async void RefreshLeaveTypes()
        {
            await GuardExceptionAsync(async () =>
            {
                await _leaveService.LeaveTypesSyncOp.UpdateResultAsync(true);
            });
        }

        public async void RefreshLeaveReasons()
        {
            await GuardExceptionAsync(async () =>
            {
                var selectedLeaveTypeDisplay = SelectedLeaveType;
                if (selectedLeaveTypeDisplay != null)
                    await _leaveService.LeaveReasonsSyncOpGroup[selectedLeaveTypeDisplay.Leave.LeaveTypeId].UpdateResultAsync(true);
            });
        }

        public void NavigatingTo(object stateObject)
        {
        }

        /// <summary>
        /// Each navigation to the page runs EnsureInitialized again, which clears and reloads the
        /// lists.
        /// </summary>
        public void NavigatedTo(object stateObject)
        {
            EnsureInitialized();
        }

        #endregion

        /// <summary>
        /// Clears both lists, then starts the four initial syncs together. A cancellable progress
        /// dialog is shown only if they have not already completed. If the user cancels, the form
        /// is left and recalculation is skipped. Otherwise units are recalculated unless an
        /// existing application carries overridden units.
        /// </summary>
        public async void EnsureInitialized()
        {
            await GuardExceptionAsync(async () =>
            {
                UpdateIsLeaveTypeListRefreshingFlag();
                UpdateIsLeaveReasonListRefreshingFlag();

                LeaveTypesAndBalances = new List<LeaveTypeDisplay>();
                LeaveTypeReasons = new List<LeaveReason>();

                var cancelled = false;

                var dlgConfig = new ProgressDialogConfig()
                    .SetTitle("Initializing...")
                    .SetIsDeterministic(false)
                    .SetAutoShow(false)
                    .SetCancel(null, () =>
                    {
                        cancelled = true;
                        NavigateToLeaveHistory();
                    });

                // On Android, two line breaks are put before the cancel label, which pushes it
                // below the title in the dialog.
                if (Device.RuntimePlatform == Device.Android)
                    dlgConfig.CancelText = NewLine + NewLine + "Cancel";
                else
                    dlgConfig.CancelText = "Cancel";

                using (var dlg = UserDialogs.Instance.Progress(dlgConfig))
                {
                    var initSyncTasks = Task.WhenAll(
                        InitSyncWorkHours(), 
                        InitSyncLeaveTypes(), 
                        InitSyncLeaveReasons(), 
                        InitSyncCalendarEntries()
                    );

                    // Already-completed syncs mean the results were available without waiting, so
                    // the dialog is never shown in that case.
                    if (!initSyncTasks.IsCompleted)
                    {
                        dlg.Show();

                        await initSyncTasks;
                    }

                    if (cancelled)
                        return;

                    // An existing application whose units were overridden keeps its stored units.
                    // The other forms get units derived from the dates.
                    if (IsNew || !UnitsOverridden)
                        CalculateUnit();
                }
            });
        }

        private async Task InitSyncWorkHours()
        {
            _workHours = await _leaveService.WorkHoursSyncOp.GetResultAsync();
        }

        private async Task InitSyncLeaveTypes()
        {
            var leaveTypes = await _leaveService.LeaveTypesSyncOp.GetResultAsync();

            LeaveTypesAndBalances = leaveTypes.Select(x => new LeaveTypeDisplay(x)).ToList();
        }

        /// <summary>
        /// Reasons can only be loaded for a selected type. With no selection, this task completes
        /// at once and the reason list stays empty.
        /// </summary>
        private async Task InitSyncLeaveReasons()
        {
            var selectedLeaveTypeDisplay = SelectedLeaveType;
            if (selectedLeaveTypeDisplay == null)
                return;
            
            var leaveReasons = await _leaveService.LeaveReasonsSyncOpGroup[selectedLeaveTypeDisplay.Leave.LeaveTypeId].GetResultAsync();
            
            LeaveTypeReasons = leaveReasons.ToList();
        }

        private async Task InitSyncCalendarEntries()
        {
            _userCalendar = (await _calendarService.CalendarEntriesSyncOp.GetResultAsync()).ToList();
        }

        /// <summary>
        /// Returns the DayType of the first calendar entry for that day, or 1 when the calendar has
        /// no entry for it.
        /// </summary>
        private decimal ReturnCalendarDayType(DateTime date)
        {
            var item = _userCalendar.FirstOrDefault(d => d.Date.Date == date.Date);

            if (item != null)
                return item.DayType;

            return 1M;
        }

        /// <summary>
        /// Checks run in order, and only the first failure is shown: a leave type must be chosen, a
        /// reason must be chosen when the type requires one, and EndDate may not be more than one
        /// year before today.
        /// </summary>
        private async Task<bool> IsLeaveDataValid()
        {
            if (SelectedLeaveType == null)
            {
                await NotifyOperationFailed(null, "Please select Leave Type.");
                return false;
            }

            if (SelectedLeaveType.Leave.MandatoryLeaveReason && SelectedLeaveTypeReason == null)
            {
                await NotifyOperationFailed(null, "Reason is mandatory for this leave type." + NewLine + NewLine + "Please select Leave Reason.");
                return false;
            }

            if (EndDate < DateTime.Now.AddYears(-1).Date)
            {
                var message = String.Format("To Date cannot be earlier than this date {0}.", DateTime.Now.AddYears(-1).Date);
                await NotifyOperationFailed(null, message);
                return false;
            }

            return true;
        }

        #region Calendar Utilities

        /// <summary>
        /// Walks forward from today past non-working days. With an empty calendar, today is
        /// returned.
        /// </summary>
        private DateTime FindNextWorkDay()
        {
            var date = DateTime.Today;
            while (IsNonWorkingDay(date))
                date = date.AddDays(1);

            return date;
        }

        public bool IsPublicHoliday(DateTime date)
        {
            if (_userCalendar.Count < 1)
                return false;

            return _userCalendar.Exists(d => d.Date.Date == date.Date && d.OtherDayType == "P");
        }

        /// <summary>
        /// A day is non-working when its calendar entry has OtherDayType "P" or a DayType of zero.
        /// Days without an entry are working days.
        /// </summary>
        public bool IsNonWorkingDay(DateTime date)
        {
            if (_userCalendar.Count < 1)
                return false;

            return _userCalendar.Exists(d => d.Date.Date == date.Date && (d.OtherDayType == "P" || d.DayType == 0));
        }

        #endregion

        /// <summary>
        /// Moves EndDate to fit UnitsTaken only for types captured in "D" (days) or "H" (hours).
        /// "I", "U" and any other code leave the dates unchanged. Exceptions are swallowed so that
        /// a units edit never fails the binding.
        /// </summary>
        private void RefreshDateByUnit()
        {
            if (SelectedLeaveType == null)
                return;

            if (SelectedLeaveType.Leave == null)
                return;

            try
            {
                switch (SelectedLeaveType.Leave.CaptureUnits)
                {
                    case "D":
                        UpdateDateByDays();
                        break;
                    case "H":
                        UpdateDateByHours();
                        break;
                    case "I":
                        break;
                    case "U":
                        break;
                }
            }
            catch
            {
                // If UnitOption is not valid value, ignore processing anyway
            }
        }

        /// <summary>
        /// Starting at StartDate, it subtracts each day's fraction times _workHours until nothing
        /// is left, and that day becomes EndDate. With 7.5 hours per day and 20 hours taken from a
        /// Monday of full days, the running totals are 12.5, then 5, then -2.5, so EndDate is
        /// Wednesday.
        /// </summary>
        private void UpdateDateByHours()
        {
            if (SelectedLeaveType == null)
            {
                UnitsTaken = 0;
                return;
            }

            if (SelectedLeaveType.Leave == null)
            {
                UnitsTaken = 0;
                return;
            }

            // Zero or negative units leave the dates unchanged.
            if (UnitsTaken <= 0M)
                return;

            decimal unitsLeft = UnitsTaken;
            var date = StartDate.Date;

            for (;;)
            {
                unitsLeft -= GetDayFraction(date) * _workHours;

                if (unitsLeft <= 0M)
                    break;

                date = date.AddDays(1);
            }

            EndDate = date;
        }

        /// <summary>
        /// Like UpdateDateByHours, but it subtracts the plain day fraction. For example, 1.5 days
        /// from a Monday leaves 0.5 after Monday and -0.5 after Tuesday, so EndDate is Tuesday.
        /// </summary>
        private void UpdateDateByDays()
        {
            if (SelectedLeaveType == null)
            {
                UnitsTaken = 0;
                return;
            }

            if (SelectedLeaveType.Leave == null)
            {
                UnitsTaken = 0;
                return;
            }

            if (UnitsTaken <= 0M)
                return;

            decimal unitsLeft = UnitsTaken;
            var date = StartDate.Date;

            for (;;)
            {
                unitsLeft -= GetDayFraction(date);

                if (unitsLeft <= 0M)
                    break;

                date = date.AddDays(1);
            }

            EndDate = date;
        }

        /// <summary>
        /// Works out how much of a day counts toward leave. Public holidays count 0, calendar-day
        /// types count 1, and otherwise the calendar DayType is used, which is 1 without an entry.
        /// With CountFullDay, any positive DayType counts as 1, so a 0.5 half day counts as a whole
        /// day.
        /// </summary>
        private decimal GetDayFraction(DateTime date)
        {
            if (SelectedLeaveType == null)
                return 0M;

            if (SelectedLeaveType.Leave == null)
                return 0M;

            if (IsPublicHoliday(date))
                return 0M;

            if (SelectedLeaveType.Leave.IsCalendarDays)
                return 1M;

            decimal dayType = ReturnCalendarDayType(date);
            if (SelectedLeaveType.Leave.CountFullDay && dayType > 0M)
                return 1M;

            return dayType;
        }

        /// <summary>
        /// Sums day fractions from StartDate through EndDate, as days for "I" and "D" or as hours
        /// (fraction times _workHours) for "H" and "U". Any other code gives 0 units. For example,
        /// Monday to Wednesday with a 0.5 Tuesday gives 2.5 days, or 20 hours at 8 hours per day.
        /// </summary>
        private void CalculateUnit()
        {
            if (SelectedLeaveType == null)
            {
                UnitsTaken = 0;
                return;
            }

            if (SelectedLeaveType.Leave == null)
            {
                UnitsTaken = 0;
                return;
            }

            var date = StartDate;

            decimal units = 0M;

            if (SelectedLeaveType.Leave.CaptureUnits == "I" || SelectedLeaveType.Leave.CaptureUnits == "D")
            {
                UnitsTakenMaxValue = 100;

                for (; date <= EndDate; date = date.AddDays(1))
                {
                    units += GetDayFraction(date);

                    // Once the total reaches the limit, it is capped there and EndDate is pulled
                    // back to the day the limit was reached.
                    if (units >= UnitsTakenMaxValue)
                    {
                        units = UnitsTakenMaxValue;
                        EndDate = date;
                        break;
                    }
                }
            }
            else if (SelectedLeaveType.Leave.CaptureUnits == "H" || SelectedLeaveType.Leave.CaptureUnits == "U")
            {
                UnitsTakenMaxValue = 720;

                for (; date <= EndDate; date = date.AddDays(1))
                {
                    units += GetDayFraction(date) * _workHours;

                    if (units >= UnitsTakenMaxValue)
                    {
                        units = UnitsTakenMaxValue;
                        EndDate = date;
                        break;
                    }
                }
            }

            // Assigning UnitsTaken marks the units as overridden, so the next line clears that
            // again for a calculated value.
            UnitsTaken = units;
            UnitsOverridden = false;
        }
    }
}

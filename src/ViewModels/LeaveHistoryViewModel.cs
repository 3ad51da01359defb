/*
 * Shows the leave applications returned by the leave service as a sorted, searchable list and
 * handles the delete, edit, cancel and new-application actions started from that list. Entries
 * from the service are wrapped in LeaveViewModel rows and sorted into _fullList.
 * PerformSearchLeave then filters _fullList into WorkingHistory, the collection the page binds to.
 * Sync events from the leave service keep the refresh flag, the create-access flag and the list
 * current. Each row also listens for changes to its own application and raises property
 * notifications for only the values that changed.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.ComponentModel;
using Autofac;
using Plugin.Permissions;
using MivoTro.Controls.ApolloStyle;
using MivoTro.Enums;
using MivoTro.ExtensionMethods;
using MivoTro.Interfaces;
using MivoTro.Models;
using MivoTro.Utility;
using MivoTro.ViewFactory;
using Xamarin.Forms;
using ICommand = System.Windows.Input.ICommand;

namespace MivoTro.ViewModels
{
    public class LeaveHistoryViewModel : BaseViewModel, IViewModel
    {
        private readonly IComponentContext _componentContext;
        private readonly ILeaveService _leaveService;
        private readonly IDataStore _dataStore;
        private readonly IAnalyticEvents _analytic;

        /// <summary>
        /// Last search text; kept so every list rebuild applies the same filter again.
        /// </summary>
        private string _searchText;
        private bool _hasCreateLeaveAccess;
        private bool _isHistoryListRefreshing;

        public ICommand SearchCommand { get; protected set; }

        /// <summary>
        /// Every row, sorted; the search filters this list into WorkingHistory and never changes
        /// the list itself.
        /// </summary>
        private List<LeaveViewModel> _fullList = new List<LeaveViewModel>();
        /// <summary>
        /// Bound collection; searching replaces it with a new instance rather than editing it,
        /// except when _fullList is empty, where it is cleared in place.
        /// </summary>
        private ObservableCollection<LeaveViewModel> _workingHistory = new ObservableCollection<LeaveViewModel>();
        public ObservableCollection<LeaveViewModel> WorkingHistory
        {
            get { return _workingHistory; }
            set { SetProperty(ref _workingHistory, value); }
        }

        public bool HasCreateLeaveAccess {
            get {
                return _hasCreateLeaveAccess;
            }
            set {
                SetProperty (ref _hasCreateLeaveAccess, value);
            }
        }

        public bool IsHistoryListRefreshing
        {
            get { return _isHistoryListRefreshing; }
            set { SetProperty(ref _isHistoryListRefreshing, value); }
        }
       
        public LeaveHistoryViewModel(IConfigurationStore configurationStore, 
            INavigationCoordinator navigationCoordinator,
            IComponentContext componentContext,
            ILeaveService leaveService, IDataStore datastore,
            IAnalyticEvents analytic)
            : base(configurationStore, 
                  navigationCoordinator)
        {
            _componentContext = componentContext;
            _leaveService = leaveService;
            _dataStore = datastore;
            _analytic = analytic;

            Title = "My Leave";
            SearchCommand = new Command (SearchLeave);

            // A finished access-rights sync re-reads the rights, so the create option follows
            // permission changes without reloading the page.
            _leaveService.AccessRightsSyncOp.SyncEnded += (s,e) => UpdateHasCreateLeaveAccess();

            _leaveService.LeaveEntriesSyncOp.SyncBegin += (s, e) => IsHistoryListRefreshing = true;
            // A finished entries sync rebuilds the whole list from the service; this is the only
            // path by which Refreshing's results reach the screen.
            _leaveService.LeaveEntriesSyncOp.SyncEnded += (s, e) => {
                IsHistoryListRefreshing = false;
                RefreshLocalLeaveHistory();
            };
        }
        /// <summary>
        /// Sort rank for each state, indexed directly by Leave.State, so a state value must lie
        /// within these nine entries; lower ranks sort first. Equal ranks tie, so for example
        /// states 2 and 6 (both rank 4) are ordered only by start date.
        /// </summary>
        private static int[] LeaveStateOrder = new int[] 
        {
            0,
            1,
            4,
            3,
            3,
            2,
            4,
            4,
            4,
        };

        /// <summary>
        /// A command parameter that is not a string becomes null, which shows the full unfiltered
        /// list.
        /// </summary>
        private async void SearchLeave(object obj)
        {
            await GuardExceptionAsync(() => 
            {
                _searchText = obj as string;
                PerformSearchLeave();
            });
        }

        private void PerformSearchLeave()
        {
            // Nothing to show: clear the existing collection and skip the filtering work.
            if (_fullList.Count <= 0)
            {
                WorkingHistory?.Clear();
                return;
            }

            if (string.IsNullOrEmpty(_searchText))
            {
                WorkingHistory = new ObservableCollection<LeaveViewModel>(_fullList);
                return;
            }

            // Case-insensitive substring match on description, status text, reference number or
            // date-range text; NullToEmpty makes null fields count as no match, because the search
            // text here is never empty. For example "decl" matches a row whose status reads
            // "Declined".
            var searchedList = _fullList
                .Where(x => 
                    x.Leave.Description.NullToEmpty().IndexOf(_searchText, System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                    x.StatusDisplay.NullToEmpty().IndexOf(_searchText, System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                    x.Leave.ReferenceNumber.NullToEmpty().IndexOf(_searchText, System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                    x.LeaveRangeDisplay.NullToEmpty().IndexOf(_searchText, System.StringComparison.OrdinalIgnoreCase) >= 0);

            WorkingHistory = new ObservableCollection<LeaveViewModel>(searchedList);
        }
        /// <summary>
        /// Wraps each application in a row and sorts the rows by state rank, then by start date. A
        /// null or empty input gives an empty list, which leaves PerformSearchLeave on its clear
        /// path.
        /// </summary>
        private List<LeaveViewModel> GenerateOrderedList(IEnumerable<LeaveApplication> leaveList)
        {
            if (leaveList == null || !leaveList.Any())
                return new List<LeaveViewModel>();
            
            var listViewModel = leaveList.Select(x => new LeaveViewModel(this, x, _leaveService)).ToList();
            // Example: two rows whose states share a rank, starting on the 10th and the 20th of
            // one month; the comparison below returns 1 for the earlier one, so the row starting
            // on the 20th comes first.
            listViewModel.Sort((x, y) => 
            {
                var xState = LeaveStateOrder [x.Leave.State];
                var yState = LeaveStateOrder [y.Leave.State];
                
                if (xState > yState)
                    return 1;
                if (xState < yState)
                    return -1;
                
                if (x.Leave.StartDate < y.Leave.StartDate)
                    return 1; //greater values sort first
                if (x.Leave.StartDate > y.Leave.StartDate)
                    return -1;
                
                return 0;
            });

            return listViewModel;
        }
        /// <summary>
        /// Only records not yet bound to the server can be deleted here, and only after the user
        /// confirms; the list is then rebuilt straight away from local data.
        /// </summary>
        private async Task DeleteLeaveApplication(LeaveViewModel deleteLeave)
        {
            await GuardExceptionAsync (async () =>
            {
                if (deleteLeave.Leave.IsServerBound())
                    return;
                
                var deleteRecord = await PromptAlert("Delete Leave?", "Ref# " + deleteLeave.Leave.ReferenceNumber + " will be deleted from the history." + System.Environment.NewLine + System.Environment.NewLine + "Confirm to continue?",
                    "Yes", "No");
                
                if (deleteRecord)
                {
                    _leaveService.DeleteLeave(deleteLeave.Leave.Id);
                    RefreshLocalLeaveHistory();
                }
            });
        }
        /// <summary>
        /// Only server-bound applications can be cancelled; local ones are deleted instead.
        /// </summary>
        private async Task CancelLeaveApplication(LeaveViewModel cancelLeave)
        {
            await GuardExceptionAsync (async () => 
            {
                if (!cancelLeave.Leave.IsServerBound())
                    return;
                
                var cancelLeaveConfirmation = await PromptAlert("Cancel Leave?", "Ref# " + cancelLeave.Leave.ReferenceNumber + " cancellation request will be submitted." + System.Environment.NewLine + System.Environment.NewLine + "Confirm to continue?",
                    "Yes", "No");

                if (!cancelLeaveConfirmation)
                    return;
                
                //Update local state first before waiting for sync to respond
                cancelLeave.Leave.State = (int)LeaveApplicationState.SubmittedCancellationNotVerified;
                // The state is saved before the request, so a row that listens on the monitor can
                // show "Cancelling..." while the submission is still running.
                _leaveService.SaveLeave(cancelLeave.Leave, null);
                
                try
                {
                    await _leaveService.SubmitLeaveCancellation(cancelLeave.Leave.Id);
                }
                finally
                {
                    // Runs in finally, so the analytics event is logged whether the submission
                    // completes or throws.
                    _analytic.LeaveCancellation(cancelLeave.Leave);
                }
            });
        }
        /// <summary>
        /// An application whose approval failed with a warning opens read-only in the details page;
        /// any other state asks for confirmation before editing, because the edit page recalculates
        /// the duration.
        /// </summary>
        private async Task EditLeaveApplication(LeaveViewModel editLeave)
        {
            if (editLeave.Leave.State == (int) Enums.LeaveApplicationState.ApprovalFailedWithWarning)
            {
                await PerformViewLeaveApplication(editLeave);
                return;
            }

            var confirmDrafEdit = await PromptAlert("Confirm to Proceed?", "Application will recalculate your leave's duration.",
                "Yes", "No");
            
            if (confirmDrafEdit)
            {
                await PerformEditLeaveApplication(editLeave);
            }
        }
        private async Task PerformViewLeaveApplication(LeaveViewModel leaveApplicationHistory)
        {
            await GuardExceptionAsync(async () => 
            {
                var vm = _componentContext.Resolve<LeaveDetailsViewModel>();
                vm.Leave = leaveApplicationHistory.Leave;

                await NavigationCoordinator.PushAsync(vm);
            });
        }
        /// <summary>
        /// Fills a new application page with the stored leave, its type, reason, dates, comments
        /// and attachments, and marks it as an existing record, not a new one.
        /// </summary>
        private async Task PerformEditLeaveApplication(LeaveViewModel leaveApplicationHistory)
        {
            await GuardExceptionAsync (async () =>
            {
                var vm = _componentContext.Resolve<LeaveApplicationViewModel>();
                vm.EnsureInitialized();
                
                vm.LeaveApplication = leaveApplicationHistory.Leave;
                // Leave type and reason are looked up under the service's current session id.
                vm.SelectedLeaveType = new LeaveTypeDisplay(_dataStore.GetLeaveTypeAndBalancesByLeaveTypeId(_leaveService.CurrentSessionId, leaveApplicationHistory.Leave.LeaveTypeID));
                vm.SelectedLeaveTypeReason = _dataStore.GetLeaveReasonById(_leaveService.CurrentSessionId, leaveApplicationHistory.Leave.LeaveTypeID, leaveApplicationHistory.Leave.LeaveReasonID);
                
                vm.StartDate = leaveApplicationHistory.Leave.StartDate;
                vm.EndDate = leaveApplicationHistory.Leave.EndDate;
                vm.Comments = leaveApplicationHistory.Leave.Comments;
                vm.AttachmentContainer.Attachments = _dataStore.GetLeaveAttachments(leaveApplicationHistory.Leave.Id);

                vm.IsNew = false;
                
                // Stored units and the override flag are copied only for these two capture-unit
                // codes; for other codes the page keeps its own unit values.
                if (vm.SelectedLeaveType.Leave.CaptureUnits == "I"
                    || vm.SelectedLeaveType.Leave.CaptureUnits == "U")
                {
                    vm.UnitsOverridden = leaveApplicationHistory.Leave.UnitsOverridden;
                    vm.UnitsTaken = leaveApplicationHistory.Leave.UnitsCapture;
                }

                // For failed approvals, each recorded exception becomes one "Name: Message" line,
                // and Trim drops the final line break so the status text ends cleanly.
                if (leaveApplicationHistory.Leave.State == (int)LeaveApplicationState.ApprovalFailedWithError
                    || leaveApplicationHistory.Leave.State == (int)LeaveApplicationState.ApprovalFailedWithWarning )
                {
                    var leaveExceptions = _leaveService.GetLeaveException(leaveApplicationHistory.Leave.ReferenceNumber);
                    var sb = new StringBuilder();
                    foreach (var item in leaveExceptions)
                    {
                        sb.AppendLine(item.PropertyFriendlyName + ": " + item.Message);
                    }
                    vm.StatusDescription = sb.ToString().Trim();
                }

                await NavigationCoordinator.PushAsync(vm);
            });
        }

        public string GetTitle()
        {
            return Title;
        }

        /// <summary>
        /// Called when the page starts: it loads local data without waiting for a sync and sets
        /// both flags from the service's current state.
        /// </summary>
        public async void Init()
        {
            await GuardExceptionAsync (() =>
            {
                // Reads the live sync state, so the refresh indicator is correct even when a sync
                // started before the SyncBegin handler could report it.
                IsHistoryListRefreshing = _leaveService.LeaveEntriesSyncOp.IsSyncing;
                RefreshLocalLeaveHistory();
                UpdateHasCreateLeaveAccess();
            });
        }

        /// <summary>
        /// Pull-to-refresh only starts a forced entries sync; the list is rebuilt by the SyncEnded
        /// handler registered in the constructor.
        /// </summary>
        public async void Refreshing()
        {
           await GuardExceptionAsync (async () => 
           {
                await _leaveService.LeaveEntriesSyncOp.UpdateResultAsync(true);
            });
        }

        /// <summary>
        /// Rebuilds from the service each time, then applies the current search again, so a sync
        /// does not clear the user's filter.
        /// </summary>
        private void RefreshLocalLeaveHistory()
        {
            _fullList = GenerateOrderedList(_leaveService.GetLeaveEntries());
            PerformSearchLeave();
        }

        private void UpdateHasCreateLeaveAccess()
        {
            // Missing rights (null) count as None, so the user then has no create access.
            HasCreateLeaveAccess = (_leaveService.GetAccessRights() ?? AccessRightFlags.None).HasFlag(AccessRightFlags.Create);
        }

        public void NavigatingTo(object stateObject)
        {
        }

        public void NavigatedTo(object stateObject)
        {
        }

        /// <summary>
        /// Before opening a new application, camera and storage permissions are checked. If either
        /// is not granted, the map goes to Permission.Checker and its returned statuses are used.
        /// If any permission is still not granted, the method returns without navigating.
        /// </summary>
        public async void NavigateToLeaveApplication()
        {
            var cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Camera);
            var storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Storage);
            var permission = new Dictionary<Plugin.Permissions.Abstractions.Permission, Plugin.Permissions.Abstractions.PermissionStatus> {
                { Plugin.Permissions.Abstractions.Permission.Camera, cameraStatus }, 
                { Plugin.Permissions.Abstractions.Permission.Storage, storageStatus }
            };

            if (permission.Any(x => x.Value != Plugin.Permissions.Abstractions.PermissionStatus.Granted))
                permission = await Permission.Checker(permission);

            if (permission.Any(x => x.Value != Plugin.Permissions.Abstractions.PermissionStatus.Granted))
                return;

            await NavigationCoordinator.PushAsync<LeaveApplicationViewModel>();
        }

        /// <summary>
        /// One list row. It derives its status text, colour and date-range text from its
        /// LeaveApplication, and it routes its commands to the parent page's handlers.
        /// </summary>
        public class LeaveViewModel : INotifyPropertyChanged
        {
            readonly LeaveHistoryViewModel _parent;
            public string ReferenceNumber => Leave.ReferenceNumber;
            public string Description => Leave.Description;
            public string LeaveRangeDisplay { get; private set; }
            public string StatusDisplay { get; private set; }
            public Color StatusColor { get; private set; }
            /// <summary>
            /// Delete and edit are offered for drafts, applications awaiting submission and failed
            /// approvals. Cancel below also needs the application's own CanCancel flag.
            /// </summary>
            public bool CanDelete => Leave.State == (int)LeaveApplicationState.ApprovalFailedWithError 
                                        || Leave.State == (int)LeaveApplicationState.AwaitingSubmission
                                        || Leave.State == (int)LeaveApplicationState.Draft
                                        || Leave.State == (int)LeaveApplicationState.ApprovalFailedWithWarning;
            public bool CanEdit => Leave.State == (int)LeaveApplicationState.ApprovalFailedWithError 
                                        || Leave.State == (int)LeaveApplicationState.AwaitingSubmission
                                        || Leave.State == (int)LeaveApplicationState.Draft
                                        || Leave.State == (int)LeaveApplicationState.ApprovalFailedWithWarning;
            public bool CanCancel => Leave.CanCancel && Leave.State == (int)LeaveApplicationState.SubmittedApprovalNotVerified;

            public LeaveApplication Leave
            {
                get { return _leave; }
                // Setting Leave always recomputes the derived display fields, but does not raise
                // PropertyChanged; LeaveApplicationUpdate raises those notifications itself.
                private set { _leave = value; RefreshProperties();  }
            }

            LeaveApplication _leave;

            public event PropertyChangedEventHandler PropertyChanged;

            public ICommand DeleteCommand { get; private set; }
            public ICommand EditCommand { get; private set; }
            public ICommand CancelCommand { get; private set; }

            public LeaveViewModel(LeaveHistoryViewModel parent, LeaveApplication leave, ILeaveService leaveService)
            {
                // Assigned before _parent, which is safe because RefreshProperties only reads the
                // leave.
                Leave = leave;

                // Subscribes to changes for this leave id only, so updates from syncs or saves
                // reach this row directly.
                leaveService.LeavesMonitor[leave.Id].Changed += LeaveApplicationUpdate;

                _parent = parent;
                // All three commands of a row share one preventer instance, so its guard covers
                // delete, edit and cancel together rather than each command on its own.
                var commandPreventer = new MivoTro.Core.ReentrantPreventer();
                DeleteCommand = new Command(async () => await commandPreventer.GuardAsync(() => _parent.DeleteLeaveApplication(this)));
                EditCommand = new Command(async () => await commandPreventer.GuardAsync(() => _parent.EditLeaveApplication(this)));
                CancelCommand = new Command(async () => await commandPreventer.GuardAsync(() => _parent.CancelLeaveApplication(this)));
            }

            /// <summary>
            /// Maps the state to a label and colour. Where a server status text exists for states
            /// that use one, it replaces the built-in label.
            /// </summary>
            void RefreshProperties()
            {
                switch ((LeaveApplicationState)_leave.State)
                {
                    case LeaveApplicationState.Draft:
                        StatusDisplay = "Draft";
                        StatusColor = ApolloColors.PrimaryBlue;
                        break;

                    case LeaveApplicationState.AwaitingSubmission:
                        StatusDisplay = "Submitting...";
                        StatusColor = ApolloColors.PrimaryMidGray;
                        break;

                    case LeaveApplicationState.SubmittedApprovalNotVerified:
                        StatusDisplay = string.IsNullOrEmpty(Leave.ProcessStatusDisplay) ? "Retrieving Status..." : Leave.ProcessStatusDisplay;
                        StatusColor = ApolloColors.PrimaryGreen;
                        break;

                    case LeaveApplicationState.ApprovalFailedWithWarning:
                        StatusDisplay = string.IsNullOrEmpty(Leave.ProcessStatusDisplay) ? "Failed with warning(s)." : Leave.ProcessStatusDisplay;
                        StatusColor = Xamarin.Forms.Color.FromRgb(255, 150, 0);
                        break;

                    case LeaveApplicationState.ApprovalFailedWithError:
                        StatusDisplay = "Failed with error(s).";
                        StatusColor = Xamarin.Forms.Color.Red;
                        break;
                    
                    case LeaveApplicationState.SubmittedCancellationNotVerified:
                        StatusDisplay = "Cancelling...";
                        StatusColor = ApolloColors.PrimaryMidGray;
                        break;

                    case LeaveApplicationState.CancelApproved:
                        StatusDisplay = "Cancelled";
                        StatusColor = ApolloColors.MobileDrawerGray;
                        break;
                    
                    case LeaveApplicationState.Declined:
                        StatusDisplay = string.IsNullOrEmpty(Leave.ProcessStatusDisplay) ? "Declined" : Leave.ProcessStatusDisplay;
                        StatusColor = ApolloColors.MobileDrawerGray;
                        break;
                    // States not listed above show the server status or " -" in green.
                    default:
                        StatusDisplay = string.IsNullOrEmpty(Leave.ProcessStatusDisplay) ? " -" : Leave.ProcessStatusDisplay;
                        StatusColor = Xamarin.Forms.Color.Green;
                        break;
                }

                // Dates use a two-digit day, a short month name and a two-digit year, followed by
                // the captured units and the unit-type flag in parentheses.
                LeaveRangeDisplay = string.Format("From {0} to {1} ({2} {3})", Leave.StartDate.ToString ("dd MMM yy"), 
                    Leave.EndDate.ToString ("dd MMM yy"), Leave.UnitsCapture, Leave.UnitTypeFlag);
            }
            /// <summary>
            /// Ignores change events that lack either the old or the new value. Otherwise it adopts
            /// the new value and compares it with the old one to decide which bindings to notify.
            /// </summary>
            private void LeaveApplicationUpdate(object sender, EventArguments.ObjectChangedEventArgs<LeaveApplication> e)
            {
                if (e.Previous == null || e.Current == null)
                    return;
                
                Leave = e.Current;

                // A state change affects the label, the colour and both action flags, since all
                // four are derived from State.
                if (Leave.State != e.Previous.State)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StatusDisplay)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StatusColor)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanEdit)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanDelete)));
                }

                // The label can change without a state change when only the server status text
                // changes.
                if (Leave.ProcessStatusDisplay != e.Previous.ProcessStatusDisplay)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StatusDisplay)));
                }

                // Only these four inputs feed LeaveRangeDisplay, so it is notified only when one
                // of them changes.
                if (Leave.StartDate != e.Previous.StartDate || Leave.EndDate != e.Previous.EndDate ||
                    Leave.UnitsCapture != e.Previous.UnitsCapture ||
                    Leave.UnitTypeFlag != e.Previous.UnitTypeFlag)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LeaveRangeDisplay)));
                }

                if (Leave.Description != e.Previous.Description)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Description)));
                }

                if (Leave.ReferenceNumber != e.Previous.ReferenceNumber)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ReferenceNumber)));
                }

                // CanCancel depends on both the application's flag and its state, so a change to
                // either raises it.
                if (Leave.CanCancel != e.Previous.CanCancel || Leave.State != e.Previous.State)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanCancel)));
                }
            }
        }

    }
}

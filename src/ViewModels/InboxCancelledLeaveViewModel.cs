/*
 * Shows cancelled-leave inbox entries from IInboxCancelledLeaveService as groups, one per
 * employee. It supports search, multi-select and confirmed approve or reject, one item or a batch.
 * RefreshLocalLeaveHistory builds one CancelledLeaveViewModel per entry into _fullList, and
 * PerformInboxGrouping turns that list into CancelledLeaveGroupItem groups bound as
 * InboxGroupItems. Selection flows upward: an item's SelectedItem change makes its group recount,
 * the group raises TotalSelectedItemChanged, and the parent updates TotalSelectedLeaveItem and
 * IsAllItemSelected. Each rebuild of the groups must be bracketed by UnsubsribeInboxEvent and
 * SubscribeInboxEvent so the parent listens only to the current groups. Service sync events and
 * per-entry InboxMonitor Changed events keep the rows current.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using MivoTro.Controls.ApolloStyle;
using MivoTro.Core;
using MivoTro.EventArguments;
using MivoTro.ExtensionMethods;
using MivoTro.Interfaces;
using MivoTro.Models;
using MivoTro.Services;
using Xamarin.Forms;
using MivoTro.ViewFactory;

namespace MivoTro.ViewModels
{
    /// <summary>
    /// Page view model whose state is the ungrouped _fullList plus the grouped and possibly
    /// filtered InboxGroupItems built from it; searching rebuilds the groups from _fullList and
    /// never reloads from the service.
    /// </summary>
    public class InboxCancelledLeaveViewModel : BaseViewModel, IViewModel
    {
        private readonly IComponentContext _componentContext;
        private readonly IDataStore _dataStore;
        private readonly IInboxCancelledLeaveService _inboxCancelledLeaveService;
        private readonly IAnalyticEvents _analytic;

        /// <summary>
        /// Every item built by the last RefreshLocalLeaveHistory, unfiltered; searches filter this
        /// list, and InboxLeave_Changed removes deleted entries from it so later searches do not
        /// bring them back.
        /// </summary>
        private List<CancelledLeaveViewModel> _fullList = new List<CancelledLeaveViewModel>();
        private string _searchText;
        private bool _isListRefreshing;
        private bool _isActionEnabled;
        private ListCheckState _isAllItemSelected;
        private int _totalSelectedLeaveItem;
        private ObservableCollection<CancelledLeaveGroupItem> _inboxGroupItems = new ObservableCollection<CancelledLeaveGroupItem>();
        /// <summary>
        /// Shared by RefreshingCommand and both batch submissions, so a refresh and a batch approve
        /// or reject all pass through the same guard object.
        /// </summary>
        private readonly ReentrantPreventer _commandPreventer = new ReentrantPreventer();
        public ICommand RefreshingCommand;

        public bool IsListRefreshing
        {
            get
            {
                return _isListRefreshing;
            }
            set
            {
                SetProperty(ref _isListRefreshing, value);
            }
        }

        public bool IsActionEnabled
        {
            get
            {
                return _isActionEnabled;
            }
            set
            {
                // Only a real change pushes the inverse to every item, so while action mode is on,
                // AllowViewDetails is false on all rows currently in InboxGroupItems.
                if (SetProperty(ref _isActionEnabled, value))
                {
                    SetAllowViewDetails(!_isActionEnabled);
                }
            }
        }

        public ListCheckState IsAllItemSelected
        {
            get
            {
                return _isAllItemSelected;
            }
            set
            {
                // Partial is stored without touching items; only All or None cascade into
                // PerformSelection, which is how the header checkbox selects or clears every
                // visible row.
                if (SetProperty(ref _isAllItemSelected, value))
                {
                    if (value == ListCheckState.All)
                    {
                        PerformSelection(true);
                    }
                    else if (value == ListCheckState.None)
                    {
                        PerformSelection(false);
                    }
                }
            }
        }

        public ObservableCollection<CancelledLeaveGroupItem> InboxGroupItems
        {
            get { return _inboxGroupItems; }
            set
            {
                // Recomputed on each new collection, because the groups count their own selected
                // items in their constructors and the total is not otherwise refreshed until a
                // group raises TotalSelectedItemChanged.
                if (SetProperty(ref _inboxGroupItems, value))
                {
                    TotalSelectedLeaveItem = _inboxGroupItems.Sum(x => x.TotalSelectedItem);

                }
            }
        }

        public int TotalSelectedLeaveItem
        {
            get
            {
                return _totalSelectedLeaveItem;
            }
            set
            {
                SetProperty(ref _totalSelectedLeaveItem, value);
            }
        }

        /// <summary>
        /// One employee's rows, sorted by start date and then end date, that tracks how many of its
        /// rows are selected and removes rows whose inbox entry is deleted; _parent gives it access
        /// to the parent's _fullList.
        /// </summary>
        public class CancelledLeaveGroupItem : ObservableCollection<CancelledLeaveViewModel>, INotifyPropertyChanged
        {
            private readonly InboxCancelledLeaveViewModel _parent;
            private int _totalSelectedItem;

            public string DisplayName { get; private set; }

            public int TotalSelectedItem
            {
                get
                {
                    return _totalSelectedItem;
                }
                set
                {
                    if (value != _totalSelectedItem)
                    {
                        _totalSelectedItem = value;
                        OnPropertyChanged(new PropertyChangedEventArgs("TotalSelectedItem"));
                        var handel = TotalSelectedItemChanged;
                        if (handel != null)
                        {
                            handel(this, value);
                        }
                    }
                }
            }

            public bool IsSelectedItem { get; private set; }

            public event EventHandler<bool> IsSelectedItemChanged;
            public event EventHandler<int> TotalSelectedItemChanged;

            /// <summary>
            /// The base constructor receives the sorted sequence, while the loop below walks the
            /// unsorted input only to attach handlers, so both orders cover the same items.
            /// </summary>
            public CancelledLeaveGroupItem(string displayName, IEnumerable<CancelledLeaveViewModel> CancelledLeaveViewModels, InboxCancelledLeaveViewModel inboxCancelledLeaveViewModel, IInboxCancelledLeaveService inboxCancelledLeaveService)
                : base(CancelledLeaveViewModels.OrderBy(n => n.FromDate).ThenBy(n2 => n2.Leave.ToDate))
            {
                DisplayName = displayName;
                _parent = inboxCancelledLeaveViewModel;

                foreach (var vm in CancelledLeaveViewModels)
                {
                    // Each row's monitor is subscribed here and again by the row itself, so one
                    // entry change reaches both the group, for deletion, and the item, for field
                    // updates.
                    inboxCancelledLeaveService.InboxMonitor[vm.Leave.Id].Changed += InboxLeave_Changed;
                    vm.PropertyChanged += Vm_PropertyChanged;
                }

                // Seeds the count without raising TotalSelectedItemChanged to the parent, since
                // the parent subscribes only later in SubscribeInboxEvent.
                TotalSelectedItem = this.Where(x => x.SelectedItem).Count();
            }

            private void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // Runs for any property change of any row, so the group-level selected flag is
                // recomputed even for colour or detail changes, and its event fires only when the
                // flag flips.
                var isGroupSelected = this.Any(x => x.SelectedItem);

                if (isGroupSelected != IsSelectedItem)
                {
                    IsSelectedItem = isGroupSelected;
                    var handle = IsSelectedItemChanged;
                    if (handle != null)
                    {
                        handle(this, IsSelectedItem);
                    }
                }

                // Counting only on SelectedItem changes avoids recounts for the SelectedColor
                // notification that every selection change also raises.
                if (e.PropertyName == "SelectedItem")
                {
                    TotalSelectedItem = this.Where(x => x.SelectedItem).Count();
                }
            }

            /// <summary>
            /// A null Previous means the entry was just created and is ignored; only a null
            /// Current, meaning the entry was deleted, removes the matching row from this group and
            /// from the parent's _fullList.
            /// </summary>
            private void InboxLeave_Changed(object sender, ObjectChangedEventArgs<InboxCancelledLeave> e)
            {
                if (e.Previous == null)
                {
                    return;
                }

                if (e.Current == null)
                {
                    var toRemove = this.FirstOrDefault(x => x.Leave.Id == e.Previous.Id);
                    Remove(toRemove);
                    _parent._fullList.Remove(toRemove);
                }
            }
        }

        /// <summary>
        /// One row's display state for an InboxCancelledLeave: derived status text and colour, date
        /// range and units, selection colour, and Approve and View commands routed back to the
        /// parent view model.
        /// </summary>
        public class CancelledLeaveViewModel : INotifyPropertyChanged
        {
            private readonly InboxCancelledLeaveViewModel _parent;
            private bool _selectedItem;
            /// <summary>
            /// White is the unselected colour; the SelectedItem setter switches between this and
            /// ApolloColors.PrimarySilverGray.
            /// </summary>
            private Color _selectedColor = Color.White;
            private bool _allowViewDetails = true;

            public string EmployeeDescription
            {
                get
                {
                    return string.Format("{0} {1} - {2}", Leave.FirstName, Leave.LastName, Leave.EmployeeCode);
                }
            }

            public string LeaveDescription
            {
                get
                {
                    return Leave.TypeDescription;
                }
            }

            public string LeaveRangeDisplay { get; private set; }

            public DateTime FromDate
            {
                get
                {
                    return Leave.FromDate;
                }
            }

            public string UnitsReturned { get; private set; }

            public string StatusDisplay { get; private set; }

            public Color StatusColor { get; private set; }

            /// <summary>
            /// Read through the parent on each access rather than stored, so every row reports the
            /// same action-mode flag.
            /// </summary>
            public bool IsActionModeEnabled
            {
                get
                {
                    return _parent.IsActionEnabled;
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public Color SelectedColor
            {
                get
                {
                    return _selectedColor;
                }

                set
                {
                    if (value != _selectedColor)
                    {
                        _selectedColor = value;
                        NotifyPropertyChanged("SelectedColor");
                    }
                }
            }

            public bool AllowViewDetails
            {
                get
                {
                    return _allowViewDetails;
                }

                set
                {
                    if (value != _allowViewDetails)
                    {
                        _allowViewDetails = value;
                        NotifyPropertyChanged("AllowViewDetails");
                    }
                }
            }

            public ICommand ApproveCommand { get; private set; }

            public ICommand RejectCommand { get; private set; }

            public ICommand ResubmitCommand { get; private set; }

            public ICommand ViewCommand { get; private set; }

            /// <summary>
            /// The single notification named "SelectedItem" is what the group listens for to
            /// recount; the SelectedColor change after it raises its own separate notification.
            /// </summary>
            public bool SelectedItem
            {
                get
                {
                    return _selectedItem;
                }
                set
                {
                    if (value != _selectedItem)
                    {
                        _selectedItem = value;
                        this.NotifyPropertyChanged("SelectedItem");
                        if (_selectedItem)
                        {
                            SelectedColor = ApolloColors.PrimarySilverGray;
                        }
                        else
                        {
                            SelectedColor = Color.White;
                        }
                    }
                }
            }

            /// <summary>
            /// The private setter recomputes StatusDisplay, StatusColor, LeaveRangeDisplay and
            /// UnitsReturned on every assignment, so these derived strings are only correct if
            /// Leave is replaced and not mutated in place.
            /// </summary>
            public InboxCancelledLeave Leave
            {
                get
                {
                    return _leave;
                }

                private set
                {
                    _leave = value;
                    RefreshProperties();
                }
            }

            public int InboxLeaveUpdate { get; private set; }

            private InboxCancelledLeave _leave;

            public CancelledLeaveViewModel(InboxCancelledLeaveViewModel parent,
                InboxCancelledLeave leave,
                IInboxCancelledLeaveService inboxCancelledLeaveService)
            {
                // Leave is assigned before _parent is set; this order is fine because
                // RefreshProperties only reads _leave and never touches the parent.
                Leave = leave;
                inboxCancelledLeaveService.InboxMonitor[leave.Id].Changed += InboxItem_Changed;
                _parent = parent;

                // Local to this row, so its Approve and View commands share one guard object,
                // while other rows each have their own.
                var commandPreventer = new ReentrantPreventer();

                ApproveCommand = new Command(async () =>
                {
                    await commandPreventer.GuardAsync(() =>
                    {
                        return _parent.ApproveLeave(this);
                    });
                });

                ViewCommand = new Command(async () =>
                {
                    await commandPreventer.GuardAsync(() =>
                    {
                        return _parent.ViewLeave(Leave);
                    });
                });
            }

            /// <summary>
            /// Lets a row switch the whole page into or out of action mode, which through the
            /// parent's IsActionEnabled setter updates AllowViewDetails on every row.
            /// </summary>
            public void SetIsActionEnabled(bool isActionEnabled)
            {
                if (_parent != null)
                {
                    _parent.IsActionEnabled = isActionEnabled;
                }
            }

            private void NotifyPropertyChanged(String info)
            {
                var handler = this.PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs(info));
                }
            }

            /// <summary>
            /// Handles field updates for this row's entry: it swaps in the new entry, which
            /// recomputes the derived strings, then raises notifications only for the bound
            /// properties whose source fields changed.
            /// </summary>
            private void InboxItem_Changed(object sender, ObjectChangedEventArgs<InboxCancelledLeave> e)
            {
                // Creation and deletion are skipped here; deletion is handled by the owning group,
                // which removes the row.
                if (e.Previous == null || e.Current == null)
                {
                    return;
                }


                Leave = e.Current;


                if (Leave.State != e.Previous.State)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StatusDisplay"));

                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StatusColor"));
                }

                // Any change to dates, total units or entitlement units re-announces
                // LeaveRangeDisplay, since the range string is derived from the two dates.
                if (Leave.FromDate != e.Previous.FromDate ||
                    Leave.ToDate != e.Previous.ToDate ||
                    Leave.TotalUnits != e.Previous.TotalUnits ||
                    Leave.EntitlementUnits != e.Previous.EntitlementUnits)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LeaveRangeDisplay"));
                }


                // StatusDisplay can be raised twice when both State and StepStatus change; raising
                // the same notification twice is harmless.
                if (Leave.StepStatus != e.Previous.StepStatus)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StatusDisplay"));
                }

                if (Leave.FirstName != e.Previous.FirstName || Leave.LastName != e.Previous.LastName)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("EmployeeDescription"));
                }

                if (Leave.TypeDescription != e.Previous.TypeDescription)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LeaveDescription"));
                }
            }

            /// <summary>
            /// Derives the display strings from _leave. Pending "To..." states show a submitting
            /// message in mid gray. Approved, Rejected, Reassigned and Resubmitted show the step
            /// status in green, or a retrieving message while it is empty. Any other state shows
            /// the step status, or " -", in bright green.
            /// </summary>
            void RefreshProperties()
            {
                switch (_leave.State)
                {
                    case InboxCancelledLeave.LeaveState.ToApprove:
                        StatusDisplay = "Submitting Approve...";
                        StatusColor = ApolloColors.PrimaryMidGray;
                        break;
                    case InboxCancelledLeave.LeaveState.ToReject:
                        StatusDisplay = "Submitting Reject...";
                        StatusColor = ApolloColors.PrimaryMidGray;
                        break;
                    case InboxCancelledLeave.LeaveState.ToReassign:
                        StatusDisplay = "Submitting Reassign...";
                        StatusColor = ApolloColors.PrimaryMidGray;
                        break;
                    case InboxCancelledLeave.LeaveState.ToResubmit:
                        StatusDisplay = "Submitting Resubmit...";
                        StatusColor = ApolloColors.PrimaryMidGray;
                        break;
                    case InboxCancelledLeave.LeaveState.Approved:
                    case InboxCancelledLeave.LeaveState.Rejected:
                    case InboxCancelledLeave.LeaveState.Reassigned:
                    case InboxCancelledLeave.LeaveState.Resubmitted:
                        StatusDisplay = string.IsNullOrEmpty(Leave.StepStatus) ? "Retrieving Status..." : Leave.StepStatus;
                        StatusColor = ApolloColors.PrimaryGreen;
                        break;
                    default:
                        StatusDisplay = string.IsNullOrEmpty(Leave.StepStatus) ? " -" : Leave.StepStatus;
                        StatusColor = ApolloColors.PrimaryBrightGreen;
                        break;
                }

                // The range drops repeated parts: the same calendar day shows one date; the same
                // month shows the start day only, so the 3rd to the 5th reads "03 - 05" then month
                // and two-digit year; the same year omits the first year; otherwise both full
                // dates are shown.
                if (Leave.FromDate.Date == Leave.ToDate.Date)
                {
                    LeaveRangeDisplay = Leave.FromDate.ToString("dd MMM yy");
                }
                else
                {

                    if (Leave.FromDate.Year == Leave.ToDate.Year)
                    {
                        if (Leave.FromDate.Month == Leave.ToDate.Month)
                        {
                            LeaveRangeDisplay = Leave.FromDate.ToString("dd") + " - " + Leave.ToDate.ToString("dd MMM yy");
                        }
                        else
                        {
                            LeaveRangeDisplay = Leave.FromDate.ToString("dd MMM") + " - " + Leave.ToDate.ToString("dd MMM yy");
                        }
                    }
                    else
                    {

                        LeaveRangeDisplay = Leave.FromDate.ToString("dd MMM yy") + " - " + Leave.ToDate.ToString("dd MMM yy");
                    }
                }

                // Joins the total with the units label separated by a space, for example 2.5 and
                // "days" would give "2.5 days".
                UnitsReturned = string.Format("{0} {1}", Leave.TotalUnits, Leave.EntitlementUnits);
            }
        }

        public InboxCancelledLeaveViewModel(
            IConfigurationStore configurationStore,
            INavigationCoordinator navigationCoordinator,
            IComponentContext componentContext,
            IDataStore datastore,
            IInboxCancelledLeaveService inboxCancelLeaveService,
            IAnalyticEvents analytic)
            : base(configurationStore, navigationCoordinator)
        {
            Title = "Leave Cancellations";
            _componentContext = componentContext;
            _dataStore = datastore;
            _inboxCancelledLeaveService = inboxCancelLeaveService;
            _analytic = analytic;

            // SyncBegin only sets the spinner; SyncEnded clears it and then rebuilds the whole
            // list from the service's stored entries, so every finished sync replaces _fullList
            // and all groups.
            _inboxCancelledLeaveService.InboxSyncOp.SyncBegin += (s, e) => { IsListRefreshing = true; };
            _inboxCancelledLeaveService.InboxSyncOp.SyncEnded +=
                (s, e) =>
                {
                    IsListRefreshing = false;
                    RefreshLocalLeaveHistory();
                };

            // Runs Refreshing through the shared _commandPreventer's synchronous Guard; Refreshing
            // is async void, so it returns before the sync itself finishes.
            RefreshingCommand = new Command(() =>
            {
                _commandPreventer.Guard(Refreshing);
            });
        }

        /// <summary>
        /// Stores the text first because PerformSearchLeave reads _searchText rather than taking a
        /// parameter.
        /// </summary>
        public async void SearchLeave(string searchText)
        {
            await GuardExceptionAsync(() =>
            {
                _searchText = searchText;
                PerformSearchLeave();
            });
        }

        private void PerformSearchLeave()
        {
            // Clears the current groups first, so when _fullList is empty the early return leaves
            // the bound list empty rather than stale.
            UnsubsribeInboxEvent();

            if (_fullList.Count <= 0)
            {
                return;
            }

            if (string.IsNullOrEmpty(_searchText))
            {
                InboxGroupItems = PerformInboxGrouping(_fullList);
            }
            else
            {
                // A row matches if the text appears, ignoring case, in the employee line, leave
                // type, range string, start day number or English weekday name; for example "mon"
                // matches a Monday start, and "5" matches start days 5, 15 and 25 as well as any
                // range containing a 5.
                var filteredResult = _fullList.Where(
                        x =>
                        {
                            if (x.EmployeeDescription.NullToEmpty().IndexOf(_searchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                                x.LeaveDescription.NullToEmpty().IndexOf(_searchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                                x.LeaveRangeDisplay.NullToEmpty().IndexOf(_searchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                                x.Leave.FromDate.Day.ToString().NullToEmpty().IndexOf(_searchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                                x.Leave.FromDate.DayOfWeek.ToString().NullToEmpty().IndexOf(_searchText, StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                return true;
                            }

                            return false;
                        });

                InboxGroupItems = PerformInboxGrouping(filteredResult);
            }

            SubscribeInboxEvent();
        }

        /// <summary>
        /// Groups by the full employee line (names plus code), so two people who share a name but
        /// have different codes get separate groups; the groups are ordered by that line.
        /// </summary>
        private ObservableCollection<CancelledLeaveGroupItem> PerformInboxGrouping(IEnumerable<CancelledLeaveViewModel> models)
        {
            return new ObservableCollection<CancelledLeaveGroupItem>(
                                                models.GroupBy(u => u.EmployeeDescription)
                                                        .Select(grp => new CancelledLeaveGroupItem(grp.Key, grp, this, _inboxCancelledLeaveService))
                                                        .OrderBy(g => g.DisplayName));
        }

        /// <summary>
        /// Performs the selection of all InboxLeave View Object.
        /// </summary>
        /// <param name="isSelected">If set to <c>true</c> set all to select, <c>false</c> set all to deselect.</param>
        private void PerformSelection(bool isSelected)
        {
            // Setting each SelectedItem triggers the chain through each group's recount and
            // TotalSelectedItemChanged, so the parent's totals update once per changed row.
            foreach (var grp in InboxGroupItems)
            {
                foreach (var item in grp)
                {
                    item.SelectedItem = isSelected;
                }
            }
        }

        /// <summary>
        /// Sets whether the details of each leave can be viewed.
        /// </summary>
        /// <param name="allowViewing">If set to <c>true</c> allows viewing the details of each leave.</param>
        private void SetAllowViewDetails(bool allowViewing)
        {
            foreach (var grp in InboxGroupItems)
            {
                foreach (var item in grp)
                {
                    item.AllowViewDetails = allowViewing;
                }
            }
        }

        /// <summary>
        /// The prompt uses the current TotalSelectedLeaveItem; it returns true only when the user
        /// confirms, after the batch rejection has been awaited.
        /// </summary>
        public async Task<bool> BatchRejectConfirmationRequest()
        {
            if (await PromptAlert("Reject Cancelled Leave?", string.Format("You are about to reject {0} leave cancellation request(s).", TotalSelectedLeaveItem), "REJECT", "CANCEL"))
            {
                await BatchRejectLeave();
                return true;
            }

            return false;
        }

        public async Task<bool> BatchApproveConfirmationRequest()
        {
            if (await PromptAlert("Approve Cancelled Leave?", string.Format("You are about to approve {0} leave cancellation request(s).", TotalSelectedLeaveItem), "APPROVE", "CANCEL"))
            {
                await BatchApproveLeave();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs through the shared _commandPreventer and then GuardExceptionAsync, so an exception
        /// from any submit ends the loop and the analytics call below is not reached.
        /// </summary>
        Task BatchRejectLeave()
        {
            return _commandPreventer.GuardAsync(() =>
            {
                return GuardExceptionAsync(async () =>
                {
                    // The selected rows are copied into a list before any submit, so the submit
                    // loop does not enumerate the group collections, which InboxLeave_Changed can
                    // remove rows from.
                    var inboxDataList = new List<CancelledLeaveViewModel>();

                    // Retrieve all Selected InboxLeave *VIEW OBJECT* and insert to list of data
                    foreach (var itemGroup in InboxGroupItems)
                    {
                        // Retrieve all by condition from Selected or [itemGroup].
                        var selectedItems = from g in itemGroup
                                            where g.SelectedItem
                                            select g;

                        inboxDataList.AddRange(selectedItems);
                    }

                    // Submit each selected leave.
                    foreach (var item in inboxDataList)
                    {
                        // Submits one at a time in selection order, each awaited before the next
                        // starts.
                        await _inboxCancelledLeaveService.SubmitReject(item.Leave.Id);
                    }

                    _analytic.InboxCancelledLeave("Reject", inboxDataList.Count());
                });
            });
        }

        /// <summary>
        /// Mirrors BatchRejectLeave with SubmitApprove and an "Approve" analytics label, under the
        /// same guard and exception wrapping.
        /// </summary>
        Task BatchApproveLeave()
        {
            return _commandPreventer.GuardAsync(() =>
            {
                return GuardExceptionAsync(async () =>
                {
                    var inboxDataList = new List<CancelledLeaveViewModel>();

                    // Retrieve all Selected InboxLeave *VIEW OBJECT* and insert to list of data
                    foreach (var itemGroup in InboxGroupItems)
                    {
                        // Retrieve all by condition from Selected or [itemGroup].
                        var selectedItems = from g in itemGroup
                                            where g.SelectedItem
                                            select g;

                        inboxDataList.AddRange(selectedItems);
                    }

                    // Submit each selected leave.
                    foreach (var item in inboxDataList)
                    {
                        await _inboxCancelledLeaveService.SubmitApprove(item.Leave.Id);
                    }

                    _analytic.InboxCancelledLeave("Approve", inboxDataList.Count());
                });
            });
        }

        public async Task ViewLeave(InboxCancelledLeave inboxLeave)
        {
            await GuardExceptionAsync(async () =>
            {
                // Checks the storage permission first and asks through Utility.Permission.Checker
                // only if it is not already granted; if it is still not granted, the method
                // returns without showing anything.
                var permission = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                if (permission != PermissionStatus.Granted)
                {
                    permission = await Utility.Permission.Checker(Permission.Storage);
                }

                if (permission != PermissionStatus.Granted)
                {
                    return;
                }

                // The details view model comes from the Autofac container; Leave must be set
                // before PushAsync so the details page has its entry when shown.
                var vm = _componentContext.Resolve<InboxCancelledLeaveDetailsViewModel>();
                if (vm == null)
                {
                    return;
                }

                vm.Leave = inboxLeave;
                await NavigationCoordinator.PushAsync(vm);
            });
        }

        /// <summary>
        /// Passes true to UpdateResultAsync, whereas NavigatedTo passes false; the list itself is
        /// rebuilt by the SyncEnded handler, not here.
        /// </summary>
        public async void Refreshing()
        {
            await GuardExceptionAsync(async () =>
            {
                await _inboxCancelledLeaveService.InboxSyncOp.UpdateResultAsync(true);
            });
        }

        /// <summary>
        /// Single-row approval invoked by a row's ApproveCommand; the prompt names the employee
        /// line and leave type, and nothing is submitted unless the user answers "Yes".
        /// </summary>
        public async Task ApproveLeave(CancelledLeaveViewModel leave)
        {
            await GuardExceptionAsync(async () =>
            {
                var isApprove = await PromptAlert(
                  "Approve Leave?",
                  "You are about to approve " + leave.EmployeeDescription + "'s " + leave.LeaveDescription + "." + Environment.NewLine + Environment.NewLine + "Confirm to continue?",
                  "Yes",
                  "No");

                if (isApprove)
                {
                    await _inboxCancelledLeaveService.SubmitApprove(leave.Leave.Id);
                }
            });
        }

        /// <summary>
        /// Detaches the parent from every current group and empties the collection, so groups about
        /// to be replaced no longer drive TotalSelectedLeaveItem or IsAllItemSelected.
        /// </summary>
        private void UnsubsribeInboxEvent()
        {
            if (InboxGroupItems == null)
            {
                return;
            }

            foreach (CancelledLeaveGroupItem group in InboxGroupItems)
            {
                group.TotalSelectedItemChanged -= Group_TotalSelectedItemChanged;
            }

            InboxGroupItems.Clear();
        }

        private void SubscribeInboxEvent()
        {
            if (InboxGroupItems == null)
            {
                return;
            }

            foreach (CancelledLeaveGroupItem group in InboxGroupItems)
            {
                group.TotalSelectedItemChanged += Group_TotalSelectedItemChanged;
            }
        }

        /// <summary>
        /// A full reload: a new row view model is created for every service entry, which subscribes
        /// it to its InboxMonitor, and the groups are rebuilt with the current search text ignored.
        /// </summary>
        private void RefreshLocalLeaveHistory()
        {
            UnsubsribeInboxEvent();

            var dataSet = _inboxCancelledLeaveService.GetInboxEntries().ToList();
            _fullList = dataSet.Select(x => new CancelledLeaveViewModel(this, x, _inboxCancelledLeaveService)).ToList();
            // With no entries, the method stops after the unsubscribe has already cleared the
            // groups, leaving an empty list and an empty _fullList.
            if (dataSet.Count <= 0)
            {
                return;
            }

            InboxGroupItems = PerformInboxGrouping(_fullList);

            SubscribeInboxEvent();
        }

        /// <summary>
        /// Recomputes the page totals from all groups on any group's change; with groups of 2 and 3
        /// rows (5 in total), 0 selected gives None, 5 gives All and 2 gives Partial.
        /// </summary>
        private void Group_TotalSelectedItemChanged(object sender, int e)
        {
            TotalSelectedLeaveItem = _inboxGroupItems.Sum(x => x.TotalSelectedItem);
            var totallist = _inboxGroupItems.Sum(x => x.Count());

            if (TotalSelectedLeaveItem == 0)
            {
                // Assigning None or All here reaches the IsAllItemSelected setter, which calls
                // PerformSelection; the rows already match that state, so no selection changes
                // occur.
                IsAllItemSelected = ListCheckState.None;
            }
            else if (TotalSelectedLeaveItem == totallist)
            {
                IsAllItemSelected = ListCheckState.All;
            }
            else
            {
                IsAllItemSelected = ListCheckState.Partial;
            }
        }

        public string GetTitle()
        {
            return Title;
        }

        public async void Init()
        {
            await GuardExceptionAsync(() =>
            {
                // Reads IsSyncing directly so the spinner also reflects a sync that began before
                // this view model subscribed to SyncBegin in its constructor.
                IsListRefreshing = _inboxCancelledLeaveService.InboxSyncOp.IsSyncing;
                RefreshLocalLeaveHistory();
            });
        }

        public void NavigatedTo(object stateObject)
        {
            // The returned task is not awaited, so navigation completes without waiting for the
            // result update.
            _inboxCancelledLeaveService.InboxSyncOp.UpdateResultAsync(false);
        }

        public void NavigatingTo(object stateObject)
        {
        }
    }
}

/*
 * Backs the leave-request inbox screen: it loads entries from IInboxLeaveService, wraps each in a
 * LeaveViewModel, groups them by employee into LeaveGroupItem collections and exposes them through
 * InboxGroupItems. Sync events from the service toggle IsListRefreshing, and when a sync ends the
 * list is rebuilt from local entries; searching regroups the cached _fullList instead. Selection
 * flows upward (an item's SelectedItem change makes its group recount and raise
 * TotalSelectedItemChanged, which the parent sums) and downward (setting IsAllItemSelected to All
 * or None sets every shown item). Group events are unsubscribed before and resubscribed after
 * every regrouping.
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
using MivoTro.Core;
using MivoTro.EventArguments;
using MivoTro.ExtensionMethods;
using MivoTro.Interfaces;
using MivoTro.Models;
using Xamarin.Forms;
using MivoTro.ViewFactory;
using MivoTro.Views;
using MivoTro.Controls.ApolloStyle;

namespace MivoTro.ViewModels
{
    public class InboxLeaveViewModel : BaseViewModel, IViewModel
    {
        private readonly IComponentContext _componentContext;
        private readonly IDataStore _dataStore;
        private readonly IInboxLeaveService _inboxLeaveService;
        /// <summary>
        /// Every LeaveViewModel built from the last local load, whatever the search text; searches
        /// filter this list rather than calling the service again.
        /// </summary>
        private List<LeaveViewModel> _fullList = new List<LeaveViewModel>();
        /// <summary>
        /// One guard instance shared by RefreshingCommand and both batch actions, so those three
        /// run through the same ReentrantPreventer.
        /// </summary>
        private ReentrantPreventer _commandPreventer = new ReentrantPreventer();
        private readonly IAnalyticEvents _analytic;

        private string _searchText;
        private bool _isListRefreshing;
        private bool _isActionEnabled;
        private ListCheckState _isAllItemSelected;

        /// <summary>
        /// Starts as an empty collection so the subscribe and unsubscribe helpers and
        /// PerformSelection have something to iterate before the first load.
        /// </summary>
        private ObservableCollection<LeaveGroupItem> _inboxGroupItems =
            new ObservableCollection<LeaveGroupItem>();
        private int _totalSelectedLeaveItem;
        public bool IsListRefreshing
        {
            get { return _isListRefreshing; }
            set
            {
                SetProperty(ref _isListRefreshing, value);
            }
        }

        public bool IsActionEnabled
        {
            get { return _isActionEnabled; }
            set
            {
                // The assignment runs only when SetProperty reports a change, so setting the same
                // value twice does not loop over all items again.
                if (SetProperty(ref _isActionEnabled, value))
                {
                    // Action mode and detail viewing are mutually exclusive: turning action mode
                    // on sets AllowViewDetails to false on every currently shown item, and turning
                    // it off sets it back to true.
                    SetAllowViewDetails(!_isActionEnabled);
                }
            }
        }

        public ListCheckState IsAllItemSelected
        {
            get { return _isAllItemSelected; }
            set
            {
                // Only All and None push selection down to the items; Partial is just a report,
                // set by Group_TotalSelectedItemChanged, and leaves the items as they are.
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

        public ObservableCollection<LeaveGroupItem> InboxGroupItems
        {
            get { return _inboxGroupItems; }
            set
            {
                // A new collection arrives with each group's TotalSelectedItem already counted in
                // its constructor, so the total is summed here; group events are only subscribed
                // afterwards and cannot report that initial count.
                if (SetProperty(ref _inboxGroupItems, value))
                {
                    TotalSelectedLeaveItem = _inboxGroupItems.Sum(x => x.TotalSelectedItem);
                }
            }
        }

        public int TotalSelectedLeaveItem
        {
            get { return _totalSelectedLeaveItem; }
            set
            {
                SetProperty(ref _totalSelectedLeaveItem, value);
            }
        }


        public InboxLeaveViewModel(IConfigurationStore configurationStore, INavigationCoordinator navigationCoordinator, IComponentContext componentContext, IDataStore datastore, IInboxLeaveService inboxLeaveService, IAnalyticEvents analytic) : base(configurationStore, navigationCoordinator)
        {
            Title = "Leave Requests";

            _componentContext = componentContext;
            _dataStore = datastore;
            _inboxLeaveService = inboxLeaveService;
            _analytic = analytic;

            // Handlers are attached once per instance for its whole lifetime; the SyncEnded
            // handler both clears the refresh flag and rebuilds the grouped list from the
            // service's local entries.
            _inboxLeaveService.InboxSyncOp.SyncBegin += (s, e) =>
            {
                IsListRefreshing = true;
            };

            _inboxLeaveService.InboxSyncOp.SyncEnded += (s, e) =>
            {
                IsListRefreshing = false;
                RefreshLocalLeaveHistory();
            };

            RefreshingCommand = new Command(() =>
            {
                _commandPreventer.Guard(Refreshing);
            });
        }

        public ICommand RefreshingCommand { private set; get; }

        /// <summary>
        /// Stores the text so that later calls to PerformSearchLeave reuse it; it stays in place
        /// until the next search.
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
            // Unsubscribes and clears the shown groups before anything else, so an empty _fullList
            // leaves the screen empty rather than showing stale groups.
            UnsubsribeInboxEvent();

            if (_fullList.Count <= 0)
            {
                return;
            }

            // An empty or null search shows every cached item, grouped as after a load.
            if (string.IsNullOrEmpty(_searchText))
            {
                InboxGroupItems = PerformInboxGrouping(_fullList);
            }
            else
            {
                // Case-insensitive substring match on the employee text, the leave type, the range
                // text, the start day number and the English DayOfWeek name. For example "5"
                // matches start days 5, 15 and 25 and any range text containing 5, and "mon"
                // matches every Monday start.
                var filteredResult = _fullList.Where(x => (x.EmployeeDescription.NullToEmpty().IndexOf(_searchText, StringComparison.CurrentCultureIgnoreCase) >= 0) ||
                                             (x.LeaveDescription.NullToEmpty().IndexOf(_searchText, StringComparison.CurrentCultureIgnoreCase) >= 0) ||
                                             (x.LeaveRangeDisplay.NullToEmpty().IndexOf(_searchText, StringComparison.CurrentCultureIgnoreCase) >= 0) ||
                                             (x.Leave.FromDate.Day.ToString().NullToEmpty().IndexOf(_searchText, StringComparison.CurrentCultureIgnoreCase) >= 0) ||
                                             (x.Leave.FromDate.DayOfWeek.ToString().NullToEmpty().IndexOf(_searchText, StringComparison.CurrentCultureIgnoreCase) >= 0));

                // The grouped items are the same LeaveViewModel instances as before, so their
                // SelectedItem values carry over; hidden items keep their selection but are not
                // counted in TotalSelectedLeaveItem and are not touched by the batch actions.
                InboxGroupItems = PerformInboxGrouping(filteredResult);
            }

            SubscribeInboxEvent();
        }

        private ObservableCollection<LeaveGroupItem> PerformInboxGrouping(IEnumerable<LeaveViewModel> models)
        {
            // Groups by the EmployeeDescription text, so two requests with the same name and code
            // share one group; groups are ordered by that text, and each group orders its own
            // items by date.
            return new ObservableCollection<LeaveGroupItem>(
                (models.GroupBy(u => u.EmployeeDescription).Select(grp => new LeaveGroupItem(grp.Key, grp, this, _inboxLeaveService))).OrderBy(g => g.DisplayName));
        }

        private void PerformSelection(bool isSelected)
        {
            // Each assignment that changes a value raises the item's and its group's events, which
            // re-enter Group_TotalSelectedItemChanged; while the loop runs the state passes
            // through Partial and settles on None or All when the last item flips.
            foreach (var leaveGroupItem in InboxGroupItems)
            {
                foreach (var leaveViewModel in leaveGroupItem)
                {
                    leaveViewModel.SelectedItem = isSelected;
                }
            }
        }

        private void SetAllowViewDetails(bool allowViewing)
        {
            foreach (var leaveGroupItem in InboxGroupItems)
            {
                foreach (var leaveViewModel in leaveGroupItem)
                {
                    leaveViewModel.AllowViewDetails = allowViewing;
                }
            }
        }

        public async Task<bool> BatchRejectConfirmationRequest()
        {
            // The count shown is the total at the time of the prompt; the method returns true only
            // when the user confirms, after the rejections have been awaited.
            if (await PromptAlert("Reject Leave?", $"You are about to reject {TotalSelectedLeaveItem} leave request(s).", "REJECT", "CANCEL"))
            {
                await BatchRejectLeave();
                return true;
            }

            return false;
        }

        public async Task<bool> BatchApproveConfirmationRequest()
        {
            if (await PromptAlert("Approve Leave?", $"You are about to approve {TotalSelectedLeaveItem} leave request(s).", "APPROVE", "CANCEL"))
            {
                await BatchApproveLeave();
                return true;
            }

            return false;
        }

        private Task BatchRejectLeave()
        {
            // The selection is collected across all shown groups before any call, so status
            // changes raised during submission do not alter the set being processed.
            return _commandPreventer.GuardAsync(async () =>
            {
                await GuardExceptionAsync(async () =>
                {
                    var selectedLeaveItems = new List<LeaveViewModel>();
                    foreach (var groupItem in InboxGroupItems)
                    {
                        selectedLeaveItems.AddRange(groupItem.Where(g => g.SelectedItem));
                    }

                    // Submissions run one after another in selection order; an exception stops the
                    // remaining ones and skips the analytics call, and GuardExceptionAsync
                    // receives it.
                    foreach (var item in selectedLeaveItems)
                    {
                        await _inboxLeaveService.SubmitReject(item.Leave.Id);
                    }
                    // Reports the number of items collected, not the number that succeeded; with
                    // nothing selected it logs 0 after making no calls.
                    _analytic.InboxAppliedLeave("Reject", (selectedLeaveItems?.Count()).GetValueOrDefault());
                });
            });
        }

        private Task BatchApproveLeave()
        {
            // Mirrors BatchRejectLeave but calls SubmitApprove; it shares the same guard instance,
            // so reject, approve and refresh all go through one ReentrantPreventer.
            return _commandPreventer.GuardAsync(async () =>
            {
                await GuardExceptionAsync(async () =>
                {
                    var selectedLeaveItems = new List<LeaveViewModel>();
                    foreach (var groupItem in InboxGroupItems)
                    {
                        selectedLeaveItems.AddRange(groupItem.Where(g => g.SelectedItem));
                    }

                    foreach (var item in selectedLeaveItems)
                    {
                        await _inboxLeaveService.SubmitApprove(item.Leave.Id);
                    }
                    _analytic.InboxAppliedLeave("Approve", (selectedLeaveItems?.Count()).GetValueOrDefault());
                });

            });
        }

        public async Task ViewLeave(InboxLeave inboxLeave)
        {
            await GuardExceptionAsync(async () =>
            {
                // Opening details requires storage permission: the status is checked first, then
                // requested once through Utility.Permission.Checker, and if it is still not
                // granted the method returns without navigating or telling the user.
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Storage);

                if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                    {
                        status = await Utility.Permission.Checker(Plugin.Permissions.Abstractions.Permission.Storage);
                    }

                if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    return;
                }

                // The details view model comes from the Autofac context and receives the raw
                // InboxLeave, not this row's LeaveViewModel.
                var viewModel = _componentContext.Resolve<InboxLeaveDetailsViewModel>();
                if (viewModel == null)
                {
                    return;
                }

                viewModel.Leave = inboxLeave;

                await NavigationCoordinator.PushAsync(viewModel);
            });
        }

        public async void Refreshing()
        {
            // Pull-to-refresh asks the sync operation for a result with true; IsListRefreshing and
            // the list rebuild follow from the SyncBegin and SyncEnded handlers, not from this
            // call.
            await GuardExceptionAsync(async () => { await _inboxLeaveService.InboxSyncOp.UpdateResultAsync(true); });
        }

        public async Task ApproveLeave(LeaveViewModel leave)
        {
            await GuardExceptionAsync(async () =>
            {
                // Single-item approval asks for confirmation with the employee and leave type in
                // the message and submits only on "Yes"; unlike the batch actions it does not go
                // through _commandPreventer or log analytics.
                if (await PromptAlert("Approve Leave?", $"You are about to approve {leave.EmployeeDescription}'s {leave.LeaveDescription}.{Environment.NewLine}{Environment.NewLine}Confirm to continue?", "Yes", "No"))
                {
                    await _inboxLeaveService.SubmitApprove(leave.Leave.Id);
                }
            });
        }

        private void UnsubsribeInboxEvent()
        {
            if (InboxGroupItems == null)
            {
                return;
            }

            // Detaching from every group before clearing matters: the groups would otherwise keep
            // calling Group_TotalSelectedItemChanged after they leave the screen.
            foreach (var leaveGroupItem in InboxGroupItems)
            {
                leaveGroupItem.TotalSelectedItemChanged -= Group_TotalSelectedItemChanged;
            }
            // Clears the collection currently bound to the view in place; callers then assign a
            // new collection or leave it empty.
            InboxGroupItems.Clear();
        }

        private void SubscribeInboxEvent()
        {
            if (InboxGroupItems == null)
            {
                return;
            }

            // Called only after InboxGroupItems holds its new collection, so it attaches to the
            // groups that are actually shown.
            foreach (var leaveGroupItem in InboxGroupItems)
            {
                leaveGroupItem.TotalSelectedItemChanged += Group_TotalSelectedItemChanged;
            }
        }

        private void RefreshLocalLeaveHistory()
        {
            UnsubsribeInboxEvent();

            var inboxEntries = _inboxLeaveService.GetInboxEntries().ToList();
            // New LeaveViewModel instances are created on every rebuild, so selection is reset;
            // the current search text is not applied here, and the full list is shown.
            _fullList = inboxEntries.Select(x => new LeaveViewModel(this, x, _inboxLeaveService)).ToList();
            // With no entries, _fullList is already empty and the cleared collection stays on
            // screen, so an emptied inbox shows no stale rows.
            if (inboxEntries.Count <= 0)
            {
                return;
            }
            InboxGroupItems = PerformInboxGrouping(_fullList);
            SubscribeInboxEvent();
        }

        private void Group_TotalSelectedItemChanged(object sender, int e)
        {
            // Recomputed from every group rather than adjusted by the event value, so the result
            // does not depend on which group raised the event.
            TotalSelectedLeaveItem = InboxGroupItems.Sum(x => x.TotalSelectedItem);

            var totalItems = InboxGroupItems.Sum(x => x.Count());

            // Example: groups of 3 and 2 items give totalItems 5; a total of 0 gives None, 5 gives
            // All, and anything in between gives Partial. With no items at all, a total of 0 gives
            // None first.
            if (TotalSelectedLeaveItem == 0)
            {
                IsAllItemSelected = ListCheckState.None;
            }
            else if (TotalSelectedLeaveItem == totalItems)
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

        /// <summary>
        /// A per-employee list of rows that also tracks how many of its rows are selected and
        /// forwards that count to the parent through TotalSelectedItemChanged.
        /// </summary>
        public class LeaveGroupItem : ObservableCollection<LeaveViewModel>, INotifyPropertyChanged
        {
            private readonly InboxLeaveViewModel _parent;
            private int _totalSelectedItem;

            public string DisplayName { get; private set; }

            public int TotalSelectedItem
            {
                get { return _totalSelectedItem; }
                set
                {
                    if (value != _totalSelectedItem)
                    {
                        _totalSelectedItem = value;
                        OnPropertyChanged(new PropertyChangedEventArgs("TotalSelectedItem"));
                        // Raised only when the count actually changes; the value passed is the
                        // group's own new count, not the screen total.
                        TotalSelectedItemChanged?.Invoke(this, value);
                    }
                }
            }

            public bool IsSelectedItem { get; private set; }

            /// <summary>
            /// The base collection gets a copy ordered by start date, then end date; the loop below
            /// subscribes to the same items through the original sequence.
            /// </summary>
            public LeaveGroupItem(string displayName, IEnumerable<LeaveViewModel> leaveViewModels, InboxLeaveViewModel inboxLeaveViewModel, IInboxLeaveService inboxLeaveService)
                : base(leaveViewModels.OrderBy(n => n.FromDate).ThenBy(n2 => n2.Leave.ToDate))
            {
                DisplayName = displayName;
                _parent = inboxLeaveViewModel;

                foreach (var vm in leaveViewModels)
                {
                    // Each group listens to the service's monitor for its own items so it can drop
                    // a row when its entry disappears; the LeaveViewModel listens on the same
                    // monitor entry for updates.
                    inboxLeaveService.InboxMonitor[vm.Leave.Id].Changed += InboxLeave_Changed;
                    vm.PropertyChanged += Vm_PropertyChanged;
                }

                TotalSelectedItem = (this.Where(x => x.SelectedItem)).Count();
            }

            /// <summary>
            /// Runs on every property change of any row: IsSelectedItem is recomputed each time,
            /// while the count is recomputed only for "SelectedItem" notifications.
            /// </summary>
            private void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                var isSelected = this.Any(x => x.SelectedItem);

                if (isSelected != IsSelectedItem)
                {
                    IsSelectedItem = isSelected;
                    IsSelectedItemChanged?.Invoke(this, IsSelectedItem);
                }

                if (e.PropertyName == "SelectedItem")
                {
                    TotalSelectedItem = (this.Where(x => x.SelectedItem)).Count();
                }
            }

            private void InboxLeave_Changed(object sender, ObjectChangedEventArgs<InboxLeave> e)
            {
                // A change with no previous value is a new entry; groups do not add rows, so new
                // entries appear only after the next full rebuild.
                if (e.Previous == null)
                {
                    return;
                }

                // A change with no current value means the entry is gone: the row is removed from
                // this group and from the parent's cached list, so a later search cannot bring it
                // back.
                if (e.Current == null)
                {
                    var vm = this.FirstOrDefault(x => x.Leave.Id == e.Previous.Id);
                    Remove(vm);
                    _parent._fullList.Remove(vm);
                }
            }

            public event EventHandler<bool> IsSelectedItemChanged;
            public event EventHandler<int> TotalSelectedItemChanged;
        }

        /// <summary>
        /// A row wrapping one InboxLeave; it derives display text, status and colours from the
        /// leave and rebuilds them whenever the monitor supplies a new InboxLeave.
        /// </summary>
        public class LeaveViewModel : INotifyPropertyChanged
        {
            private readonly InboxLeaveViewModel _parent;

            private bool _selectedItem;
            private Color _selectedColor = Color.White;
            private InboxLeave _leave;
            /// <summary>
            /// Starts true; only the parent's SetAllowViewDetails changes it.
            /// </summary>
            private bool _allowViewDetails = true;

            public string EmployeeDescription
            {
                // Built as "FirstName LastName - EmployeeCode"; this text is also the grouping
                // key, the group's DisplayName and one of the search fields.
                get { return Leave.FirstName + " " + Leave.LastName + " - " + Leave.EmployeeCode; }
            }

            public string LeaveDescription
            {
                get { return Leave.LeaveType; }
            }

            public string LeaveRangeDisplay { get; private set; }

            public DateTime FromDate
            {
                get { return Leave.FromDate; }
            }

            public string UnitsAvailable { get; private set; }
            public string UnitsToBeDeducted { get; private set; }

            public string StatusDisplay { get; private set; }

            public Color StatusColor { get; private set; }

            public ICommand ApproveCommand { private set; get; }

            public ICommand RejectCommand { private set; get; }

            public ICommand ResubmitCommand { private set; get; }

            public ICommand ViewCommand { private set; get; }

            public bool IsActionModeEnabled { get { return _parent.IsActionEnabled; } }

            public Color SelectedColor
            {
                get { return _selectedColor; }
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
                get { return _allowViewDetails; }
                set
                {
                    if (value != _allowViewDetails)
                    {
                        _allowViewDetails = value;
                        NotifyPropertyChanged("AllowViewDetails");
                    }
                }
            }

            public bool SelectedItem
            {
                get { return _selectedItem; }
                set
                {
                    if (value != _selectedItem)
                    {
                        _selectedItem = value;
                        // "SelectedItem" is raised before the colour changes, so the group
                        // recounts on this notification; the SelectedColor notification that
                        // follows only makes the group recompute IsSelectedItem.
                        NotifyPropertyChanged("SelectedItem");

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

            public int InboxLeaveUpdate { get; private set; }

            public InboxLeave Leave
            {
                get { return _leave; }
                // Every assignment recomputes the cached display properties through
                // RefreshProperties, including the first one from the constructor.
                private set
                {
                    _leave = value;
                    RefreshProperties();
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public LeaveViewModel(InboxLeaveViewModel parent, InboxLeave leave, IInboxLeaveService inboxLeaveService)
            {

                // Leave is assigned before _parent; this works because RefreshProperties reads
                // only the leave.
                Leave = leave;
                inboxLeaveService.InboxMonitor[leave.Id].Changed += InboxItem_Changed;
                _parent = parent;
                // The local guard is shared by this row's Approve and View commands only, separate
                // from the parent's _commandPreventer.
                ReentrantPreventer commandPreventer = new ReentrantPreventer();

                ApproveCommand = new Command(async () => { await commandPreventer.GuardAsync(() => _parent.ApproveLeave(this)); });

                ViewCommand = new Command(async () => { await commandPreventer.GuardAsync(() => _parent.ViewLeave(Leave)); });
            }

            public void SetIsActionEnabled(bool isActionEnabled)
            {
                if (_parent != null)
                {
                    _parent.IsActionEnabled = isActionEnabled;
                }
            }

            private void NotifyPropertyChanged(String info)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
            }

            private void InboxItem_Changed(object sender, ObjectChangedEventArgs<InboxLeave> e)
            {
                // Additions and removals are ignored here; removal is handled by the owning
                // LeaveGroupItem.
                if (e.Previous == null || e.Current == null)
                {
                    return;
                }

                // Replacing Leave recomputes every cached property at once, then notifications are
                // raised only for the properties whose source fields differ from the previous
                // value.
                Leave = e.Current;

                if (Leave.State != e.Previous.State)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StatusDisplay"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StatusColor"));
                }

                if (Leave.FromDate != e.Previous.FromDate || Leave.ToDate != e.Previous.ToDate || Leave.UnitsCapture != e.Previous.UnitsCapture ||
                    Leave.EntitlementUnits != e.Previous.EntitlementUnits)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LeaveRangeDisplay"));
                }

                if (Leave.StepStatus != e.Previous.StepStatus)
                {
                    // StatusDisplay can be raised twice when both State and StepStatus changed;
                    // listeners just read the same value again.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StatusDisplay"));
                }

                if (Leave.FirstName != e.Previous.FirstName || Leave.LastName != e.Previous.LastName)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("EmployeeDescription"));
                }

                if (Leave.LeaveType != e.Previous.LeaveType)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LeaveDescription"));
                }

            }


            private void RefreshProperties()
            {
                // Submitting states show a fixed grey message, refreshing states show green
                // StepStatus text or "Retrieving Status..." while it is empty, and every other
                // state shows bright green StepStatus text or " -".
                switch (_leave.State)
                {
                    case InboxLeaveState.SyncingApprove:
                        StatusDisplay = "Submitting Approve...";
                        StatusColor = ApolloColors.PrimaryMidGray;
                        break;

                    case InboxLeaveState.SyncingReject:
                        StatusDisplay = "Submitting Reject...";
                        StatusColor = ApolloColors.PrimaryMidGray;
                        break;

                    case InboxLeaveState.SyncingReassign:
                        StatusDisplay = "Submitting Reassign...";
                        StatusColor = ApolloColors.PrimaryMidGray;
                        break;

                    case InboxLeaveState.SyncingResubmit:
                        StatusDisplay = "Submitting Resubmit...";
                        StatusColor = ApolloColors.PrimaryMidGray;
                        break;

                    case InboxLeaveState.RefreshingApprove:
                    case InboxLeaveState.RefreshingReject:
                    case InboxLeaveState.RefreshingReassign:
                    case InboxLeaveState.RefreshingResubmit:
                        StatusDisplay = String.IsNullOrEmpty(Leave.StepStatus) ? "Retrieving Status..." : Leave.StepStatus;
                        StatusColor = ApolloColors.PrimaryGreen;
                        break;

                    default:
                        StatusDisplay = String.IsNullOrEmpty(Leave.StepStatus) ? " -" : Leave.StepStatus;
                        StatusColor = ApolloColors.PrimaryBrightGreen;
                        break;
                }

                // Compares calendar dates, ignoring time: a single-day leave shows one "dd MMM yy"
                // date, and a range within one month shows only the start day, so a range from the
                // 3rd to the 5th shows "03 - 05 " followed by the end date in "dd MMM yy".
                if (Leave.FromDate.Date == Leave.ToDate.Date)
                {
                    LeaveRangeDisplay = Leave.FromDate.ToString("dd MMM yy");
                }
                else if (Leave.FromDate.Year == Leave.ToDate.Year)
                {
                    if (Leave.FromDate.Month == Leave.ToDate.Month)
                    {
                        LeaveRangeDisplay = Leave.FromDate.ToString("dd") + " - " + Leave.ToDate.ToString("dd MMM yy");
                    }
                    else
                    {
                        // Same year but different months keeps month names on both ends and the
                        // year only at the end.
                        LeaveRangeDisplay = Leave.FromDate.ToString("dd MMM") + " - " + Leave.ToDate.ToString("dd MMM yy");
                    }
                }
                else
                {
                    LeaveRangeDisplay = Leave.FromDate.ToString("dd MMM yy") + " - " + Leave.ToDate.ToString("dd MMM yy");
                }

                // Each value is followed by a space and EntitlementUnits, so an Available of 5 is
                // shown as "5 " followed by the units text.
                UnitsAvailable = $"{Leave.Available} {Leave.EntitlementUnits}";
                UnitsToBeDeducted = $"{Leave.UnitsCapture} {Leave.EntitlementUnits}";
            }
        }

        public async void Init()
        {
            await GuardExceptionAsync(() =>
            {
                // Copies the current syncing flag first, because a sync already running raised
                // SyncBegin before the view was ready to show it.
                IsListRefreshing = _inboxLeaveService.InboxSyncOp.IsSyncing;
                RefreshLocalLeaveHistory();
            });
        }

        public void NavigatedTo(object stateObject)
        {
            // Each arrival on the page requests a sync result with false, while pull-to-refresh
            // passes true; the call is not awaited, and its results arrive through the SyncEnded
            // handler.
            _inboxLeaveService.InboxSyncOp.UpdateResultAsync(false);
        }

        public void NavigatingTo(object stateObject)
        {
        }
    }
}

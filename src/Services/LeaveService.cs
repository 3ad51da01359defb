/*
 * Keeps one employee's leave data in a local data store in step with a remote leave API, for
 * whichever session is active. This covers leave applications, attachments, leave types with
 * balances, leave reasons, access rights and work hours. Each session change sets the current
 * session, builds a new API client and starts the entries, access-rights and work-hours syncs. It
 * then forces a leave-types sync and starts one reason sync per returned type. The nested sync
 * classes read the service's private `_leaveApi`, `_dataStore` and `_currentSession` while they
 * run, so they act on whatever session is current at that moment. Leave writes go through
 * `SaveLeave` or the `LeaveChangeMonitor` helper so that `LeavesMonitor` is told which leave ids
 * changed.
 */
namespace MivoTro.Services {
#region Using Directives

using Constants;
using EventArguments;
using ExtensionMethods;
using Interfaces;
using Models;
using Utility;
using MivoTro.ApiProviders;
using MivoTro.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using System.Text;

#endregion

/// <summary>Provides core leave functionality</summary>
public class LeaveService : ILeaveService {
    #region Dependencies

    // ReSharper disable InconsistentNaming

    private readonly IDocumentService _documentService;

    /// <summary>
    /// Only used to create a per-session leave API client in `ConfigureToRunOnSession`.
    /// </summary>
    private readonly IApiService _apiService;

    /// <summary>
    /// The local store that every getter reads from and every sync writes to, mostly keyed by the
    /// current session id.
    /// </summary>
    private readonly IDataStore _dataStore;

    private const string AttachmentFolder = "Attachments";

    /// <summary>
    /// Owner tag passed to the document service together with the session id whenever an attachment
    /// is saved locally.
    /// </summary>
    private const string DocumentServiceOwner = "LeaveAttachment";

    // ReSharper restore InconsistentNaming

    #endregion


    #region Runtime Fields

    private ILeaveApi _leaveApi;

    /// <summary>
    /// Set on every session change and may become null. Members that read its Id, such as
    /// `CurrentSessionId` and the Get methods, need a non-null session.
    /// </summary>
    private ISession _currentSession;

    /// <summary>
    /// In-flight uploads keyed by attachment DocumentId. Because of this key, a document already
    /// being uploaded is not started again until its entry is removed.
    /// </summary>
    private readonly Dictionary<string, Task> _uploadTasks = new Dictionary<string, Task>();

    #endregion


    public string CurrentSessionId {
        get { return _currentSession.Id; }
    }


    #region Constructors

    /// <summary>
    /// The sync operation fields must exist before `ConfigureToRunOnSession` runs, because it calls
    /// `DoSync` on them straight away.
    /// </summary>
    public LeaveService(IDocumentService documentService, IApiService apiService, IDataStore dataStore, ISessionService sessionService) {
        _documentService = documentService;
        _apiService = apiService;
        _dataStore = dataStore;

        // The monitor reloads a leave by id from the store and uses `LeaveEqualComparer` to decide
        // whether it changed.
        LeavesMonitor = new ObjectChangeMonitor<LeaveApplication>.Group<int>(
            leaveId => _dataStore.GetLeaveApplication(leaveId),
            LeaveEqualComparer
        );

        _workHoursSyncOp = new WorkHoursSyncOpImpl(this);
        _accessRightsSyncOp = new AccessRightsSyncOpImpl(this);
        _leaveEntriesSyncOp = new LeaveEntriesSyncOpImpl(this);
        _leaveTypesSyncOp = new LeaveTypesSyncOpImpl(this);
        _leaveReasonsSyncOpGroup = new LeaveReasonsSyncOpGroupImpl(this);

        // Subscribing before the first configure call means a session switch arriving later
        // reconfigures the service again.
        sessionService.SessionChanged += (s, e) => OnSessionChanged(e.CurrentSession);
        ConfigureToRunOnSession(sessionService.ActiveSession);
    }

    #endregion


    #region Attachments

    /// <summary>Save attachment locally</summary>
    public Task<ILocalDocument> SaveAttachmentLocalAsync(CancellationToken cancellationToken, IDocument document) {
        // The saved document is tagged with the owner constant and the current session id, so a
        // session must be active.
        return _documentService.SaveAsync(cancellationToken, document, DocumentServiceOwner, _currentSession.Id);
    }

    /// <summary>View attachment locally</summary>
    public void ViewAttachmentLocal(String attachmentDocumentId) {
        _documentService.ViewDocument(attachmentDocumentId);
    }

    /// <summary>Delete attachment locally</summary>
    public void DeleteAttachmentLocal(String attachmentDocumentId) {
        _documentService.DeleteDocument(attachmentDocumentId);
    }

    /// <summary>Queue up all the unsent attachment to be uploaded ASAP</summary>
    public void QueueToUploadAttachment(LeaveApplication leave) {
        // never upload to leaves that aren't on the server yet
        if (leave.LeaveProcessID <= 0) return;

        // never upload to leaves that aren't open or are cancelling
        if (leave.State != LeaveState.Open) return;

        foreach (var attachment in _dataStore.GetLeaveAttachments(leave.Id).Where(d => !d.AttachmentSent).ToList()) {
            // `ToList` snapshots the unsent attachments before queueing. Each queued call runs
            // until its first incomplete await and then returns here.
            QueueToUploadAttachment(CancellationToken.None, attachment, leave);
        }
    }

    /// <summary>Queue this attachment to be uploaded ASAP</summary>
    private async void QueueToUploadAttachment(CancellationToken cancellationToken, LeaveAttachment attachment, LeaveApplication leave) {
        // never upload to leaves that aren't on the server yet
        if (leave.LeaveProcessID <= 0) return;

        // The DocumentId doubles as the de-duplication key in `_uploadTasks`.
        var uploadTaskId = attachment.DocumentId;
        // Already-sent attachments and ones with an upload in flight are skipped, so calling this
        // twice for the same document starts at most one upload.
        if (!attachment.AttachmentSent && !_uploadTasks.ContainsKey(uploadTaskId)) {
            // The task is started before it is registered. The finally block removes the key
            // whether the upload finished normally or threw, so a later call can retry.
            var operation = UploadAttachmentAsync(cancellationToken, attachment, leave);
            try {
                _uploadTasks.Add(uploadTaskId, operation);
                await operation;
            } finally {
                _uploadTasks.Remove(uploadTaskId);
            }
        }
    }

    /// <summary>Upload attachment to the server, then delete local document of it</summary>
    private async Task UploadAttachmentAsync(CancellationToken cancellationToken, LeaveAttachment attachment, LeaveApplication leave) {
        // never upload to leaves that aren't on the server yet
        if (leave.LeaveProcessID <= 0) return;

        // return if this attachment already sent
        if (attachment.AttachmentSent) return;

        // if not deleted locally, then upload the document to the data store
        if (!attachment.AttachmentDeleted) {
            try {
                // A null result is treated as missing local content. The attachment record is then
                // dropped from the store instead of being uploaded.
                var localDocument = await _documentService.VerifyContentAsync(cancellationToken, attachment.DocumentId);
                if (localDocument != null) {
                    using (var attachmentStream = await localDocument.OpenReadStreamAsync(cancellationToken)) {
                        try {
                            // If the upload fails, the method returns early. The attachment stays
                            // unsent and the local document is kept, so a later queue pass, such
                            // as the entries sync, tries again.
                            await _leaveApi.UploadAttachmentAsync(cancellationToken, leave, attachmentStream, localDocument.Name, localDocument.ContentType );
                        } catch {
                            // ignored
                            return;
                        }
                    }
                    // Marked sent only after the API call returned without throwing.
                    _dataStore.MarkLeaveAttachmentSent(attachment.Id, true);
                } else {
                    _dataStore.DeleteLeaveAttachment(attachment.Id);
                }
                // The local copy is removed in both cases: after a successful upload and when the
                // content was missing.
                DeleteAttachmentLocal(attachment.DocumentId);
            } catch {
                // ignored
            }
        }
    }

    #endregion


    #region Leave Entries

    /// <inheritdoc />
    public async Task SubmitLeaveApplication(Int32 leaveId, Boolean suppressWarning) {
        // Waits for the current entries sync first. That sync also submits NotSubmitted leaves, so
        // this keeps the two from overlapping.
        await LeaveEntriesSyncOp.SyncTask;

        var leaveSubmission = _dataStore.GetLeaveApplication(leaveId);
        if (leaveSubmission == null) return;
        // A positive transaction id means the server already has this leave, so there is nothing
        // to submit.
        if (leaveSubmission.LeaveTransactionID > 0) return;

        var call = await _leaveApi.SubmitLeaveApplicationAsync(CancellationToken.None, leaveSubmission, suppressWarning);
        // bad processing here, no leave application object
        if (call == null) return;

        if (call.LeaveApplication != null) {
            // The submitted date is stamped with the device's local time before the returned copy
            // is stored.
            call.LeaveApplication.SubmittedDate = DateTime.Now;
            SaveLeave(call.LeaveApplication, null);
        }
        // When the server reports exceptions, they are stored and no attachments or balances are
        // touched. Otherwise the leave is re-read from the store so the upload check sees the
        // server's process id and state.
        if (call.Exceptions != null && call.Exceptions.Count > 0) {
            // problem with saving leave
            _dataStore.SaveLeaveApplicationException(call.Exceptions);
        } else {
            // save the leaves were successful, now upload attachments
            QueueToUploadAttachment(_dataStore.GetLeaveApplication(leaveId));

            // update balances
            await UpdateLeaveTypesAndBalances();
        }
    }

    /// <inheritdoc />
    public async Task SubmitLeaveCancellation(Int32 leaveId) {
        // Waits for the current entries sync before reading the leave, as submission does.
        await LeaveEntriesSyncOp.SyncTask;

        var leaveSubmission = _dataStore.GetLeaveApplication(leaveId);
        if (leaveSubmission == null) return;
        // Only leaves the server knows about (transaction id above zero) can be cancelled.
        if (leaveSubmission.LeaveTransactionID <= 0) return;

        // if it's actually fully cancelled, don't cancel any more
        // (the history page marks the leave Deleting before it calls this, so that the sync re-sends it if this call fails)
        if (leaveSubmission.State == LeaveState.Cancelled) return;

        // cancel it
        await _leaveApi.SubmitLeaveCancellationAsync(CancellationToken.None, leaveSubmission);

        // Save the leave application
        SaveLeave(leaveSubmission, null);

        // update balances
        await UpdateLeaveTypesAndBalances();
    }

    /// <inheritdoc />
    public void SaveLeave(LeaveApplication leave, IEnumerable<LeaveAttachment> attachments) {
        // A missing SessionId is filled from the current session, so leaves returned by the server
        // are stored under it. An existing value is kept.
        if (leave.SessionId.IsNullOrEmpty()) leave.SessionId = _currentSession.Id;
        _dataStore.SaveLeaveApplication(leave, attachments);
        // Notifying after the save lets the monitor reload the stored version.
        LeavesMonitor.CheckAndNotifyChanges(leave.Id);
    }

    /// <inheritdoc />
    public void DeleteLeave(Int32 leaveId) {
        _dataStore.DeleteLeaveApplication(leaveId);
        // The monitor re-reads the deleted id, so subscribers can react to its removal.
        LeavesMonitor.CheckAndNotifyChanges(leaveId);
    }

    /// <summary>Refresh the balances</summary>
    private async Task UpdateLeaveTypesAndBalances() {
        // get the current one
        await LeaveTypesSyncOp.SyncTask;
        // The stored types decide which server rows are kept. Only leave types already stored for
        // this session get new balances.
        var oldData = _dataStore.GetEmployeeLeaveTypesWithBalances(_currentSession.Id);

        // pull in from the api
        var leaveTypes = await _leaveApi.GetEmployeeLeaveTypesWithBalancesAsync(CancellationToken.None);

        // map the new balance back the current leave types
        var userLeaveTypes = new List<LeaveType>();
        // Keyed by LeaveTypeId, so the stored types must have distinct ids for `ToDictionary` to
        // succeed.
        var mappedOldData = oldData.ToDictionary(x => x.LeaveTypeId, x => x);
        foreach (var newData in leaveTypes) {
            // A server type with no stored match is skipped. For example, stored types {1,2} and
            // server types {2,3} result in a save containing only type 2. Type 3 is ignored and
            // type 1 is not in the saved list.
            if (!mappedOldData.ContainsKey(newData.LeaveTypeId)) continue;
            var data = mappedOldData[newData.LeaveTypeId];
            // The server's values are copied onto the stored instance, and that instance is what
            // gets saved.
            data.UserId = newData.UserId;
            data.EmployeeId = newData.EmployeeId;
            data.LeaveTypeId = newData.LeaveTypeId;
            data.ShortDescription = newData.ShortDescription;
            data.Description = newData.Description;
            data.MandatoryLeaveReason = newData.MandatoryLeaveReason;

            data.Accrued = newData.Accrued;
            data.Adjustment = newData.Adjustment;
            data.Balance = newData.Balance;
            data.EntitlementUnits = newData.EntitlementUnits;
            data.IsSickLeave = newData.IsSickLeave;

            data.CountFullDay = newData.CountFullDay;
            data.IsCalendarDays = newData.IsCalendarDays;
            data.ActualUnitsAvailable = newData.ActualUnitsAvailable;
            data.UnprocessUnitsTaken = newData.UnprocessUnitsTaken;
            userLeaveTypes.Add(data);
        }

        // save it
        await _dataStore.SaveLeaveTypesAndBalancesAsync(userLeaveTypes);
    }

    #endregion


    #region Session Switching

    private void OnSessionChanged(ISession activeSession) {
        ConfigureToRunOnSession(activeSession);
    }

    /// <summary>
    /// The session is recorded before the null check, so a null session clears `_currentSession`
    /// while the rest of the setup is skipped.
    /// </summary>
    private async void ConfigureToRunOnSession(ISession session) {
        _currentSession = session;

        // do nothing if session is null
        if (_currentSession == null) return;

        // A new client is made for each session. The nested sync classes read this field each time
        // they run.
        _leaveApi = _apiService.CreateLeaveApi(_currentSession);

        // do for particular session
        _leaveEntriesSyncOp.DoSync();
        // Started without awaiting, so these runs may still be going when the leave-types sync
        // below begins.
        _accessRightsSyncOp.DoSync();
        _workHoursSyncOp.DoSync();

        // sync the leave types if connected
        try {
            // Reason syncs depend on the set of leave type ids, so they only start once a forced
            // leave-types sync returns.
            var types = await _leaveTypesSyncOp.GetResultAsync(forceSync: true);

            // ReSharper disable once LoopCanBeConvertedToQuery
            foreach (var typeId in types.Select(leaveType => leaveType.LeaveTypeId)) {
                // Each leave type id maps to its own entry in the reasons group, and each entry
                // syncs independently.
                _leaveReasonsSyncOpGroup[typeId].DoSync();
            }
        } catch {
            // ignored because this is just an init and I can still continue with cached
        }
    }

    #endregion


    #region Singular Objects - Leave Entries

    private readonly LeaveEntriesSyncOpImpl _leaveEntriesSyncOp;

    /// <summary>
    /// Observers subscribe here per leave id. Notifications come from `SaveLeave`, `DeleteLeave`
    /// and the entries sync's commit.
    /// </summary>
    public ObjectChangeMonitor<LeaveApplication>.Group<int> LeavesMonitor { get; private set; }

    /// <summary>Compare if both leave are the same</summary>
    private bool LeaveEqualComparer(LeaveApplication p1, LeaveApplication p2) {
        // Only state, message, units, type, reason, dates, half-day flags, cancellation, locality
        // and process status are compared. Changes limited to ids, reference number, submitted
        // date, unit type flag or session id don't count as a change.
        if (ReferenceEquals(p1, p2)) return true;
        // Exactly one side null, for example a leave that was just created or deleted, counts as a
        // change.
        if (p1 == null || p2 == null) return false;

        return p1.State == p2.State
               && p1.StateMessage == p2.StateMessage
               && p1.UnitsCapture == p2.UnitsCapture
               && p1.UnitsOverridden == p2.UnitsOverridden
               && p1.LeaveTypeID == p2.LeaveTypeID
               && p1.LeaveReasonID == p2.LeaveReasonID
               && p1.EndDate == p2.EndDate
               && p1.EndHalfDay == p2.EndHalfDay
               && p1.IsCancelled == p2.IsCancelled
               && p1.IsLocal == p2.IsLocal
               && p1.ProcessStatus == p2.ProcessStatus
               && p1.ProcessStatusDisplay == p2.ProcessStatusDisplay
               && p1.StartDate == p2.StartDate
               && p1.StartHalfDay == p2.StartHalfDay;
    }

    public DataSyncOp<IEnumerable<LeaveApplication>> LeaveEntriesSyncOp {
        get { return _leaveEntriesSyncOp; }
    }

    /// <inheritdoc />
    public IEnumerable<LeaveApplication> GetLeaveEntries() {
        // Reads the local store only. Fresh server data arrives through `LeaveEntriesSyncOp`.
        return _dataStore.GetLeaveApplications(_currentSession.Id);
    }

    /// <inheritdoc />
    public IEnumerable<LeaveException> GetLeaveException(string referenceNumber) {
        return _dataStore.GetEmployeeLeaveException(_currentSession.Id, referenceNumber);
    }

    /// <summary>
    /// Builds one line per stored exception in the form "PropertyFriendlyName:Message". For
    /// example, two exceptions give two lines, each ending with a newline. With no exceptions the
    /// result is an empty string.
    /// </summary>
    public string GetLeaveExceptionMessages(string referenceNumber) {
        var leaveExceptions = GetLeaveException(referenceNumber);
        var errorMessages = new StringBuilder();
        foreach (var exception in leaveExceptions) {
            errorMessages.AppendLine(exception.PropertyFriendlyName + ":" + exception.Message);
        }
        return errorMessages.ToString();
    }

    /// <summary>
    /// Its default result is an empty array.
    /// </summary>
    private class LeaveEntriesSyncOpImpl : DataSyncOp<IEnumerable<LeaveApplication>> {
        private readonly LeaveService _service;

        public LeaveEntriesSyncOpImpl(LeaveService service)
            : base(new LeaveApplication[0]) {
            _service = service;
        }

        /// <summary>
        /// Order matters: pending local submissions and cancellations are pushed first, then unsent
        /// attachments of open leaves are queued, then server entries and types are fetched and
        /// saved, and last, stored leaves the server didn't return are sent back. All saves go
        /// through one monitor, so notifications happen once at the end.
        /// </summary>
        protected override async Task<IEnumerable<LeaveApplication>> InternalSyncOpAsync() {
            await LeaveChangeMonitor.Monitor(
                _service,
                async leaveChangeMonitor => {
                    // deal with unsubmitted leave entries first
                    // they may be processed and won't be resubmitted after
                    var unsubmittedLeavesCalls = _service
                        .GetLeaveEntries()
                        .Where(d => d.State == LeaveState.NotSubmitted || d.State == LeaveState.Deleting)
                        .Select(
                            unsubmittedLeave => {
                                // The filter above only lets NotSubmitted and Deleting through, so
                                // the default branch returns an already completed task.
                                switch (unsubmittedLeave.State) {
                                case LeaveState.NotSubmitted:
                                    return SubmitLeaveApplication(leaveChangeMonitor, unsubmittedLeave);
                                case LeaveState.Deleting:
                                    return SubmitLeaveCancellation(leaveChangeMonitor, unsubmittedLeave);
                                default:
                                    return GlobalConstant.CompletedTask;
                                }
                            });
                    // The Select is lazy, so all submissions start together when `Task.WhenAll`
                    // enumerates it. Failures are swallowed here so the sync continues to the
                    // server fetch.
                    try {
                        await Task.WhenAll(unsubmittedLeavesCalls);
                    }
                    catch {
                        // ignored
                    }

                    // get attachments for open leaves
                    foreach (var openLeaves in _service
                        .GetLeaveEntries()
                        .Where(d => d.ReferenceNumber != null && d.State == LeaveState.Open)) {
                        // Only open leaves that have a reference number are considered.
                        foreach (var attachment in _service._dataStore
                            .GetLeaveAttachments(openLeaves.Id)
                            .Where(d => !d.AttachmentSent)
                            .ToList()) {
                            // Goes through the de-duplicating queue, so uploads already started
                            // elsewhere are not repeated.
                            _service.QueueToUploadAttachment(CancellationToken.None, attachment, openLeaves);
                        }
                    }

                    // now get the submitted leave entries
                    var serverLeaveTypesTask = _service.LeaveTypesSyncOp.GetResultAsync(forceSync: true);
                    // The fetch window starts at now plus the retention constant in years.
                    var serverLeaveEntriesTask = _service._leaveApi
                        .GetLeaveEntriesAsync(CancellationToken.None, DateTime.Now.AddYears(GlobalConstant.DATA_RETENTION_PREVIOUS_YEARS));
                    // The two requests run concurrently. If either throws, the exception leaves
                    // the action, but `Monitor` still commits the ids saved so far.
                    await Task.WhenAll(new Task[] {serverLeaveTypesTask, serverLeaveEntriesTask});
                    var serverLeaveEntries = serverLeaveEntriesTask.Result;
                    if (serverLeaveEntries != null) {
                        // Populate leave type description units type
                        if (serverLeaveTypesTask.Result != null) {
                            // This is an inner join, so entries whose LeaveTypeID has no matching
                            // type are dropped, not just left unlabelled. For example, entries of
                            // types {1,5} joined with types {1,2} keep only the type 1 entry. A
                            // type id listed twice would duplicate its entries.
                            serverLeaveEntries = serverLeaveEntries
                                .Join(
                                    serverLeaveTypesTask.Result,
                                    leave =>
                                    leave.LeaveTypeID,
                                    leaveType =>
                                    leaveType.LeaveTypeId,
                                    (leave, leaveType) => {
                                        // The entry object is changed in place and returned as the
                                        // join result.
                                        leave.UnitTypeFlag = leaveType.UnitsDescription;
                                        return leave;
                                    }
                                )
                                .ToList();
                        }

                        // save leave
                        await leaveChangeMonitor.SaveLeaveAsync(serverLeaveEntries);

                        // save the local only leaves
                        var localOnlyLeaveEntries = _service
                            .GetLeaveEntries()
                            .Where(d => d.LeaveProcessID > 0)
                            .Except(serverLeaveEntries, new LeaveComparer())
                            .ToList();
                        // Local-only means stored leaves with a process id that the joined server
                        // list lacks, matched by transaction and process id. For example, stored
                        // (10,3) and (11,4) against server (10,3) sends only (11,4) to the API
                        // before re-saving it.
                        await _service._leaveApi.UpdateLeaveEntriesAsync(CancellationToken.None, localOnlyLeaveEntries);

                        await leaveChangeMonitor.SaveLeaveAsync(localOnlyLeaveEntries);
                    }
                });

            // Returns whatever the store holds afterwards, including when the server returned no
            // entries.
            return _service.GetLeaveEntries();
        }

        /// <summary>
        /// An empty store counts as having no local result.
        /// </summary>
        protected override bool TryGetLocalResult(out IEnumerable<LeaveApplication> result) {
            result = _service.GetLeaveEntries();
            return result.Any();
        }


        /// <summary>
        /// Any failure, including a null submission result, is swallowed. That way one leave's
        /// error doesn't fail the other parallel submissions.
        /// </summary>
        private async Task SubmitLeaveApplication(LeaveChangeMonitor leaveChangeMonitor,
            LeaveApplication unsubmittedLeave) {
            try {
                var submission = await _service._leaveApi
                    .SubmitLeaveApplicationAsync(CancellationToken.None, unsubmittedLeave, false);
                submission.LeaveApplication.SubmittedDate = DateTime.Now;
                leaveChangeMonitor.SaveLeave(submission.LeaveApplication, null);
                _service._dataStore.SaveLeaveApplicationException(submission.Exceptions);
            } catch {
                // ignored
            }
        }

        /// <summary>
        /// The same local object is saved again after the cancel call; its State is not changed
        /// here.
        /// </summary>
        private async Task SubmitLeaveCancellation(LeaveChangeMonitor leaveChangeMonitor,
            LeaveApplication unsubmittedLeave) {
            try {
                await _service._leaveApi.SubmitLeaveCancellationAsync(CancellationToken.None, unsubmittedLeave);
                leaveChangeMonitor.SaveLeave(unsubmittedLeave, null);
            } catch {
                // ignored
            }
        }
    }

    #endregion


    #region Singular Objects - Access Right

    private readonly AccessRightsSyncOpImpl _accessRightsSyncOp;

    public DataSyncOp<AccessRightFlags> AccessRightsSyncOp {
        get { return _accessRightsSyncOp; }
    }

    /// <inheritdoc />
    public AccessRightFlags? GetAccessRights() {
        // Access rights are stored under the "Leave" key for the current session.
        return _dataStore.GetAccessRights(_currentSession.Id, "Leave");
    }

    private class AccessRightsSyncOpImpl : DataSyncOp<AccessRightFlags> {
        private readonly LeaveService _service;

        public AccessRightsSyncOpImpl(LeaveService service)
            : base(AccessRightFlags.None) {
            _service = service;
        }

        /// <summary>
        /// The server result is saved before it is returned, so `TryGetLocalResult` later finds it.
        /// </summary>
        protected override async Task<AccessRightFlags> InternalSyncOpAsync() {
            var accessRights = await _service._leaveApi.GetLeaveAccessRightAsync(CancellationToken.None);
            _service._dataStore.SaveAccessRights(_service._currentSession.Id, "Leave", accessRights);
            return accessRights;
        }

        protected override bool TryGetLocalResult(out AccessRightFlags result) {
            var accessRightFlags = _service.GetAccessRights();
            // With nothing stored, the result is `None` and the method reports no local result.
            result = accessRightFlags ?? AccessRightFlags.None;
            return accessRightFlags != null;
        }
    }

    #endregion


    #region Singular Objects - Working Hours

    private readonly WorkHoursSyncOpImpl _workHoursSyncOp;

    public DataSyncOp<decimal> WorkHoursSyncOp {
        get { return _workHoursSyncOp; }
    }

    /// <inheritdoc />
    public decimal? GetWorkHours() {
        return _dataStore.GetEmployeeWorkHours(_currentSession.Id).WorkHours;
    }

    private class WorkHoursSyncOpImpl : DataSyncOp<decimal> {
        private readonly LeaveService _service;

        public WorkHoursSyncOpImpl(LeaveService service)
            : base(GlobalConstant.DEFAULT_LEAVE_WORK_HOURS) {
            _service = service;
        }

        protected override async Task<decimal> InternalSyncOpAsync() {
            // The value is saved together with the current session id so `GetWorkHours` can read
            // it back.
            var workHours = await _service._leaveApi.GetWorkHoursAsync(CancellationToken.None);
            _service._dataStore.SaveEmployeeWorkHours(new EmployeeOccupationInfo {
                SessionId = _service._currentSession.Id,
                WorkHours = workHours
            });
            return workHours;
        }

        protected override bool TryGetLocalResult(out decimal result) {
            var localResult = _service.GetWorkHours();
            // Falls back to the default work-hours constant and reports false when nothing is
            // stored.
            result = localResult ?? GlobalConstant.DEFAULT_LEAVE_WORK_HOURS;
            return localResult != null;
        }
    }

    #endregion


    #region Singular Objects - Leave Types

    private readonly LeaveTypesSyncOpImpl _leaveTypesSyncOp;

    public DataSyncOp<IEnumerable<LeaveType>> LeaveTypesSyncOp {
        get { return _leaveTypesSyncOp; }
    }

    /// <summary>
    /// The same task that `LeaveTypesSyncOp` exposes.
    /// </summary>
    public Task SyncLeaveTypesTask {
        get { return _leaveTypesSyncOp.SyncTask; }
    }

    /// <inheritdoc />
    public IEnumerable<LeaveType> GetLeaveTypes() {
        return _dataStore.GetEmployeeLeaveTypesWithBalances(_currentSession.Id);
    }

    private class LeaveTypesSyncOpImpl : DataSyncOp<IEnumerable<LeaveType>> {
        private readonly LeaveService _service;

        public LeaveTypesSyncOpImpl(LeaveService service)
            : base(new LeaveType[0]) {
            _service = service;
        }

        protected override async Task<IEnumerable<LeaveType>> InternalSyncOpAsync() {
            var leaveTypes = await _service._leaveApi.GetLeaveTypesAsync(CancellationToken.None);
            // Stored through the same method the balance refresh uses after a submit or cancel.
            await _service._dataStore.SaveLeaveTypesAndBalancesAsync(leaveTypes);
            return leaveTypes;
        }

        protected override bool TryGetLocalResult(out IEnumerable<LeaveType> result) {
            result = _service.GetLeaveTypes();
            return result.Any();
        }
    }

    #endregion


    #region Grouped Objects - Leave Reasons

    private readonly LeaveReasonsSyncOpGroupImpl _leaveReasonsSyncOpGroup;

    public DataSyncOp<IEnumerable<LeaveReason>>.Group<int> LeaveReasonsSyncOpGroup {
        get { return _leaveReasonsSyncOpGroup; }
    }

    /// <inheritdoc />
    public IEnumerable<LeaveReason> GetLeaveReasonsByLeaveType(int leaveTypeId) {
        return _dataStore.GetLeaveReasonByLeaveType(_currentSession.Id, leaveTypeId);
    }

    /// <summary>
    /// Keeps one reason list per leave type id.
    /// </summary>
    private class LeaveReasonsSyncOpGroupImpl : DataSyncOp<IEnumerable<LeaveReason>>.Group<int> {
        private readonly LeaveService _service;

        public LeaveReasonsSyncOpGroupImpl(LeaveService service)
            : base(new LeaveReason[0]) {
            _service = service;
        }

        protected override async Task<IEnumerable<LeaveReason>> InternalSyncOpAsync(int leaveTypeId) {
            var leaveReasons = await _service._leaveApi.GetLeaveReasonsAsync(CancellationToken.None, leaveTypeId);
            // The result is saved before it is returned, so `GetLeaveReasonsByLeaveType` can read
            // it later.
            await _service._dataStore.SaveLeaveReasonsAsync(leaveReasons);
            return leaveReasons;
        }

        protected override bool TryGetLocalResult(int leaveTypeId, out IEnumerable<LeaveReason> result) {
            result = _service.GetLeaveReasonsByLeaveType(leaveTypeId);
            return result.Any();
        }
    }

    #endregion


    #region Helper Classes

    /// <summary>
    /// Collects the ids of leaves saved during one sync and notifies `LeavesMonitor` about them
    /// only after the sync's action finishes.
    /// </summary>
    private class LeaveChangeMonitor {
        private readonly LeaveService _service;

        /// <summary>
        /// A set, so a leave saved several times in one sync is notified only once.
        /// </summary>
        private HashSet<int> _savedIds = new HashSet<int>();

        private LeaveChangeMonitor(LeaveService service) {
            _service = service;
        }

        /// <summary>
        /// Unlike `LeaveService.SaveLeave`, this neither fills a missing SessionId nor notifies
        /// straight away.
        /// </summary>
        public void SaveLeave(LeaveApplication leave, IEnumerable<LeaveAttachment> attachments) {
            _service._dataStore.SaveLeaveApplication(leave, attachments);
            _savedIds.Add(leave.Id);
        }

        public async Task SaveLeaveAsync(IEnumerable<LeaveApplication> leaves) {
            // Ids are recorded only after the batch save completes. If the save throws, those
            // leaves are not notified.
            await _service._dataStore.SaveLeaveApplicationAsync(leaves);
            foreach (var leave in leaves) {
                _savedIds.Add(leave.Id);
            }
        }

        private async Task CommitAsync() {
            // Yields after each notification so the continuation does not hold the UI up between
            // notifications.
            foreach (var id in _savedIds) {
                _service.LeavesMonitor.CheckAndNotifyChanges(id);
                // intentionally yield, so continuation doesn't get in the way with UI
                await Task.Yield();
            }
        }

        /// <summary>
        /// The only way to create a monitor. The finally block commits after the action ends, even
        /// when the action throws, and the exception then propagates.
        /// </summary>
        public static async Task Monitor(LeaveService service, Func<LeaveChangeMonitor, Task> asyncAction) {
            var monitor = new LeaveChangeMonitor(service);
            try {
                await asyncAction(monitor);
            } finally {
                await monitor.CommitAsync();
            }
        }
    }

    /// <summary>
    /// Two leaves are treated as the same leave when both their transaction id and their process id
    /// match.
    /// </summary>
    private class LeaveComparer : IEqualityComparer<LeaveApplication> {
        public bool Equals(LeaveApplication x, LeaveApplication y) {
            if (ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;
            return x.LeaveTransactionID == y.LeaveTransactionID && x.LeaveProcessID == y.LeaveProcessID;
        }

        public int GetHashCode(LeaveApplication leave) {
            if (leave == null) return 0;
            long transactionId = leave.LeaveTransactionID;
            // Swaps the 16-bit halves of the transaction id inside a long, XORs in the process id
            // and truncates to an int. For example, transaction 1 and process 3 give 65536 ^ 3 =
            // 65539. Only the compared fields are used, so equal leaves always hash equally.
            return (Int32)((transactionId << 16 | transactionId >> 16) ^ leave.LeaveProcessID);
        }
    }

    #endregion
}
}

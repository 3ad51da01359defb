/*
 * Keeps an inbox of cancelled-leave items for approval in the local data store and forwards
 * approve, reject and resubmit decisions to the inbox API. Each session change, and the
 * constructor, records the session, creates the API and starts a sync. The sync first stores the
 * server's access rights, then removes local items missing from the server list and saves that
 * list. Each decision waits for the current sync, writes the new state locally, notifies
 * InboxMonitor, then submits to the server and deletes the item locally only when the server
 * reports success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MivoTro.ApiProviders;
using MivoTro.Models;
using MivoTro.EventArguments;
using MivoTro.Utility;
using MivoTro.Interfaces;
using MivoTro.Enums;

namespace MivoTro.Services
{
    public class InboxCancelledLeaveService : IInboxCancelledLeaveService
    {
        private readonly IApiService _apiService;
        private readonly IDataStore _dataStore;
        private IInboxApi<InboxCancelledLeave> _inboxCancelledLeaveApi;

        private ISession _currentSession;

        private InboxCancelLeaveEntriesSyncOpImpl _inboxCancelledLeaveEntriesSyncOp;

        public DataSyncOp<IEnumerable<InboxCancelledLeave>> InboxSyncOp
        {
            get
            {
                return _inboxCancelledLeaveEntriesSyncOp;
            }
        }

        public InboxCancelledLeaveService(IApiService apiService, IDataStore dataStore, ISessionService sessionService)
        {
			_apiService = apiService;
			_dataStore = dataStore;

            // The monitor group is keyed by leave id, reads the current item from the store
            // through this lambda, and uses LeaveEqualComparer to compare versions of an item.
            InboxMonitor = new ObjectChangeMonitor<InboxCancelledLeave>.Group<int>(
                leaveId => _dataStore.GetInboxCancelledLeave(leaveId),
                LeaveEqualComparer
            );

            _inboxCancelledLeaveEntriesSyncOp = new InboxCancelLeaveEntriesSyncOpImpl(this);

            sessionService.SessionChanged += (s, e) => OnSessionChanged(e.CurrentSession);
            ConfigureToRunOnSession(sessionService.ActiveSession);
        }

        private void OnSessionChanged(ISession activeSession)
        {
            ConfigureToRunOnSession(activeSession);
        }

        private void ConfigureToRunOnSession(ISession session)
        {
            _currentSession = session;
            if (_currentSession != null)
            {
                // The API is set before DoSync because the sync operation reads
                // _inboxCancelledLeaveApi.
                _inboxCancelledLeaveApi = _apiService.CreateInboxCancelledLeaveApi(session);
                _inboxCancelledLeaveEntriesSyncOp.DoSync();
            }
        }

        public IEnumerable<InboxCancelledLeave> GetInboxEntries()
		{
			return _dataStore.GetInboxCancelledLeaveEnteries(_currentSession.Id);
		}

		public bool GetResubmitPermission()
		{
			// The right is read from values stored by the sync; any level other than Full refuses
			// resubmission.
			var resubmitPermission = _dataStore.GetAccessRights(_currentSession.Id, "InboxCancelledLeaveResubmit");
			return resubmitPermission == AccessRightFlags.Full;
		}

		public async Task SubmitApprove(int itemId)
		{
			// Waiting for the sync ensures the item is read after the store holds the server's
			// latest list.
			await InboxSyncOp.SyncTask;

			var approveSubmission = _dataStore.GetInboxCancelledLeave(itemId);
			if (approveSubmission == null)
				return;
			// Items without a positive WorkflowBOID are skipped, and so is a missing item.
			if (approveSubmission.WorkflowBOID <= 0)
				return;
			// The state is saved and announced before the server call, so watchers see the
			// decision at once.
			approveSubmission.State = ApprovalState.Approved;
			_dataStore.SaveInboxCancelledLeave(approveSubmission);

			InboxMonitor.CheckAndNotifyChanges(approveSubmission.Id);

			var submitResponse = await _inboxCancelledLeaveApi.SubmitApproveItemAsync(CancellationToken.None, approveSubmission);
			// A null response returns with the local Approved state left in place; the item is not
			// deleted.
			if (submitResponse == null)
				return;

			if (submitResponse.Success)
			{
				// Only a successful response removes the item; an unsuccessful one leaves it
				// stored with the new state.
				DeleteInboxItem(approveSubmission.Id);
			}
		}

        public void DeleteInboxItem(int itemId)
		{
			_dataStore.DeleteInboxCancelLeave(itemId);
			// Notifying after the delete lets watchers of this id see that the item is gone.
			InboxMonitor.CheckAndNotifyChanges(itemId);
    	}

        public async Task SubmitReject(int itemId)
		{
			await InboxSyncOp.SyncTask;

			var rejectSubmission = _dataStore.GetInboxCancelledLeave(itemId);
			if (rejectSubmission == null)
				return;
			if (rejectSubmission.WorkflowBOID <= 0)
				return;
			// Same sequence as SubmitApprove, with the Rejected state and the decline endpoint.
			rejectSubmission.State = ApprovalState.Rejected;
			_dataStore.SaveInboxCancelledLeave(rejectSubmission);

			InboxMonitor.CheckAndNotifyChanges(rejectSubmission.Id);

			var submitResponse = await _inboxCancelledLeaveApi.SubmitDeclineItemAsync(CancellationToken.None, rejectSubmission);
			if (submitResponse == null)
				return;

			if (submitResponse.Success)
			{
				DeleteInboxItem(rejectSubmission.Id);
			}
		}

        public async Task SubmitResubmit(int itemId)
		{
			await InboxSyncOp.SyncTask;

			var submitResubmission = _dataStore.GetInboxCancelledLeave(itemId);
			if (submitResubmission == null)
				return;
			if (submitResubmission.WorkflowBOID <= 0)
				return;
			// Same sequence as SubmitApprove, with the ResubmitRequested state and the resubmit
			// endpoint.
			submitResubmission.State = ApprovalState.ResubmitRequested;
			_dataStore.SaveInboxCancelledLeave(submitResubmission);

			InboxMonitor.CheckAndNotifyChanges(submitResubmission.Id);

			var submitResponse = await _inboxCancelledLeaveApi.SubmitResubmitItemAsync(CancellationToken.None, submitResubmission);
			if (submitResponse == null)
				return;

			if (submitResponse.Success)
			{
				DeleteInboxItem(submitResubmission.Id);
			}
		}

        public ObjectChangeMonitor<InboxCancelledLeave>.Group<int> InboxMonitor { get; private set; }

        /// <summary>
        /// Decides whether two versions of an item differ for watchers: only the fields listed
        /// below count, so Id and WorkflowBOID are not compared.
        /// </summary>
        private bool LeaveEqualComparer(InboxCancelledLeave p1, InboxCancelledLeave p2)
        {
			if (ReferenceEquals(p1, p2))
				return true;
			if (ReferenceEquals(p1, null) || ReferenceEquals(p2, null))
				return false;

            return 
                p1.State == p2.State &&
                p1.StepStatus == p2.StepStatus &&
                p1.TotalUnits == p2.TotalUnits &&
                p1.EntitlementUnits == p2.EntitlementUnits &&
                p1.ApproverComment == p2.ApproverComment &&
                p1.TypeDescription == p2.TypeDescription &&
                p1.LeaveReason == p2.LeaveReason &&
                p1.FromDate == p2.FromDate &&
                p1.ToDate == p2.ToDate &&
                p1.DateSubmitted == p2.DateSubmitted &&
                p1.ExtraInformation == p2.ExtraInformation &&
                p1.ProcessStatus == p2.ProcessStatus &&
                p1.FirstName == p2.FirstName &&
                p1.LastName == p2.LastName &&
                p1.AttachmentCount == p2.AttachmentCount;
        }

        private class InboxCancelLeaveEntriesSyncOpImpl : DataSyncOp<IEnumerable<InboxCancelledLeave>>
        {

            private readonly InboxCancelledLeaveService _service;

            public InboxCancelLeaveEntriesSyncOpImpl(InboxCancelledLeaveService service)
                : base(new InboxCancelledLeave[0])
            {
                _service = service;
            }

            protected override async Task<IEnumerable<InboxCancelledLeave>> InternalSyncOpAsync()
            {
				// Permissions are stored before the inbox items, so GetResubmitPermission reflects
				// the server after a sync.
				var serverPermissions = await _service._inboxCancelledLeaveApi.GetPermissionSetting(CancellationToken.None);
				foreach (var serverPermission in serverPermissions)
				{
					_service._dataStore.SaveAccessRights(serverPermission.SessionId, serverPermission.ModuleName, serverPermission.Access);
				}

                var serverInbox = await _service._inboxCancelledLeaveApi.GetItemsAsync(CancellationToken.None); 
				// Except matches by WorkflowBOID through InboxComparer, so local items whose
				// workflow id is absent from the server list are the ones deleted.
				var deletedInboxEntries = _service.GetInboxEntries().Except(serverInbox, new InboxComparer()).ToList();
				_service._dataStore.DeleteData(deletedInboxEntries);
                // The server list is saved after the deletions, so the store ends up with the
                // server list and no removed items.
                await _service._dataStore.SaveInboxCancelledLeaveEnteriesAsync(serverInbox);
                return serverInbox;
            }

            protected override bool TryGetLocalResult(out IEnumerable<InboxCancelledLeave> result)
            {
                result = _service.GetInboxEntries();
                // An empty local inbox counts as no local result.
                return result.Any();
            }
        }

		/// <summary>
		/// Treats two items as equal when their WorkflowBOID matches, whatever their other fields
		/// hold.
		/// </summary>
		private class InboxComparer : IEqualityComparer<InboxCancelledLeave>
		{

			public bool Equals(InboxCancelledLeave p1, InboxCancelledLeave p2)
			{
				if (ReferenceEquals(p1, p2))
					return true;
				if (ReferenceEquals(p1, null) || ReferenceEquals(p2, null))
					return false;
				return p1.WorkflowBOID == p2.WorkflowBOID;
			}

			public int GetHashCode(InboxCancelledLeave leave)
			{
				if (leave == null)
					return 0;
				// Equal WorkflowBOID values give equal hashes, as Equals requires; e.g.
				// WorkflowBOID 1 gives (65536 | 0), cast to int 65536.
				var ret = (long)leave.WorkflowBOID;
				ret = (ret << 16 | ret >> 16);
				return (int)(ret);
			}
		}
    }
}

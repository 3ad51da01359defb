/*
 * Keeps the local copy of leave requests awaiting approval, and their attachments, matched to the
 * server for whichever session is active, and sends approve, decline and resubmit decisions. On
 * construction and on every session change it builds an API client for the session, starts a sync,
 * and restarts any attachment download still marked Downloading. Each decision waits for the
 * running sync, saves the new state locally so InboxMonitor notifies listeners, then calls the
 * server and deletes the local item when the server reports success. Attachment downloads are
 * tracked per attachment id in a task table, and status writes go through SaveInboxLeaveAttachment
 * so InboxAttachmentMonitor fires.
 */
using MivoTro.ApiProviders;
using MivoTro.ExtensionMethods;
using MivoTro.Interfaces;
using MivoTro.Models;
using MivoTro.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MivoTro.EventArguments;
using MivoTro.Constants;
using MivoTro.Enums;

namespace MivoTro.Services
{
	public class InboxLeaveService : IInboxLeaveService
	{
		private readonly IDocumentService _documentService;
		private readonly IApiService _apiService;
		private readonly IDataStore _dataStore;

		/// <summary>
		/// Owner tag handed to the document service, together with the session id, for every
		/// attachment document it saves.
		/// </summary>
		private const string DocumentServiceOwner = "InboxLeaveDocument";

		/// <summary>
		/// Replaced by ConfigureToRunOnSession for each non-null session; a null session leaves the
		/// previous client in place.
		/// </summary>
		private IInboxApi<InboxLeave> _inboxLeaveApi;
		/// <summary>
		/// GetInboxEntries, GetInboxAttachments, GetResubmitPermission and downloads dereference
		/// this, so they need a session to be set.
		/// </summary>
		private ISession _currentSession;
		private InboxLeaveEntriesSyncOpImpl _inboxLeaveEntriesSyncOp;

		public DataSyncOp<IEnumerable<InboxLeave>> InboxSyncOp => _inboxLeaveEntriesSyncOp;

		public InboxLeaveService(IDocumentService documentService, IApiService apiService, IDataStore dataStore, ISessionService sessionService)
		{
			_documentService = documentService;
			_apiService = apiService;
			_dataStore = dataStore;

			// The group is given a loader that re-reads a leave by id and a comparer;
			// CheckAndNotifyChanges(id) is called after each local write so listeners can see the
			// change.
			InboxMonitor = new ObjectChangeMonitor<InboxLeave>.Group<int>(
				leaveId => _dataStore.GetInboxLeave(leaveId),
				LeaveEqualComparer);

			// Attachments count as changed only when DocumentName or Status differs, so a
			// DocumentId change on its own raises no notification.
			InboxAttachmentMonitor = new ObjectChangeMonitor<InboxLeaveAttachment>.Group<int>(
				leaveAttachmentId => GetLeaveAttachment(leaveAttachmentId),
				InboxLeaveAttachmentEqualComparer);

			_inboxLeaveEntriesSyncOp = new InboxLeaveEntriesSyncOpImpl(this);

			sessionService.SessionChanged += (s, e) =>
			{
				OnSessionChanged(e.CurrentSession);
			};

			// Applies the session that is already active at construction; later changes arrive
			// through SessionChanged.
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
				_inboxLeaveApi = _apiService.CreateInboxLeaveApi(session);
				// Decision methods await InboxSyncOp.SyncTask, so they read the store only after
				// this sync finishes.
				_inboxLeaveEntriesSyncOp.DoSync();
				foreach (var inboxLeave in GetInboxEntries())
				{
					// Ids are copied with ToArray before any download starts, because downloads
					// rewrite the attachments this query reads.
					foreach (var inboxLeaveAttachmentId in GetInboxAttachments(inboxLeave.Id).Where(attachment => attachment.Status == AttachmentLocalStatus.Downloading).Select(attachment => attachment.Id).ToArray())
					{
						DownloadAttachmentDocument(inboxLeaveAttachmentId);
					}
				}
			}
		}

		/// <summary>
		/// Every attachment status change should pass through here so InboxAttachmentMonitor picks
		/// it up.
		/// </summary>
		private void SaveInboxLeaveAttachment(InboxLeaveAttachment inboxLeaveAttachment)
		{
			_dataStore.SaveInboxLeaveAttachment(inboxLeaveAttachment);
			InboxAttachmentMonitor.CheckAndNotifyChanges(inboxLeaveAttachment.Id);
		}

		public IEnumerable<InboxLeave> GetInboxEntries()
		{
			return _dataStore.GetInboxLeaveEnteries(_currentSession.Id);
		}

		public IEnumerable<InboxLeaveAttachment> GetInboxAttachments(int inboxLeaveId)
		{
			return _dataStore.GetInboxLeaveAttachments(_currentSession.Id, inboxLeaveId);
		}

		/// <summary>
		/// Only an exact Full value grants resubmit; any partial rights value returns false.
		/// </summary>
		public bool GetResubmitPermission()
		{
			var rights = _dataStore.GetAccessRights(_currentSession.Id, "InboxLeaveResubmit");

			return rights == AccessRightFlags.Full;
		}

		/// <summary>
		/// Items missing from the store or without a positive LeaveTransactionID are skipped. The
		/// Approved state is saved and announced before the server call; when the response is null
		/// or unsuccessful the item stays in the store marked Approved, and exceptions from the API
		/// call reach the caller.
		/// </summary>
		public async Task SubmitApprove(int itemId)
		{
			await InboxSyncOp.SyncTask;

			var approveSubmission = _dataStore.GetInboxLeave(itemId);
			if (approveSubmission == null)
			{
				return;
			}

			if (approveSubmission.LeaveTransactionID <= 0)
			{
				return;
			}

			approveSubmission.State = LeaveApprovalState.Approved;
			_dataStore.SaveInboxLeave(approveSubmission);
			InboxMonitor.CheckAndNotifyChanges(approveSubmission.Id);

			var approvalResponse = await _inboxLeaveApi.SubmitApproveItemAsync(System.Threading.CancellationToken.None, approveSubmission);
			if (approvalResponse == null)
			{
				return;
			}

			if (approvalResponse.Success)
			{
				DeleteInboxItem(approveSubmission.Id);
			}
		}

		/// <summary>
		/// Notifying after the delete lets the monitor's loader find nothing for this id, so
		/// listeners see the item gone.
		/// </summary>
		public void DeleteInboxItem(int itemId)
		{
			_dataStore.DeleteInboxLeave(itemId);
			InboxMonitor.CheckAndNotifyChanges(itemId);
		}

		/// <summary>
		/// Same flow as SubmitApprove, with the Declined state and the decline endpoint.
		/// </summary>
		public async Task SubmitReject(int itemId)
		{
			await InboxSyncOp.SyncTask;

			var rejectSubmission = _dataStore.GetInboxLeave(itemId);
			if (rejectSubmission == null)
			{
				return;
			}

			if (rejectSubmission.LeaveTransactionID <= 0)
			{
				return;
			}

			rejectSubmission.State = LeaveApprovalState.Declined;
			_dataStore.SaveInboxLeave(rejectSubmission);
			InboxMonitor.CheckAndNotifyChanges(rejectSubmission.Id);

			var rejectResponse = await _inboxLeaveApi.SubmitDeclineItemAsync(System.Threading.CancellationToken.None, rejectSubmission);
			if (rejectResponse == null)
			{
				return;
			}

			if (rejectResponse.Success)
			{
				DeleteInboxItem(rejectSubmission.Id);
			}
		}

		/// <summary>
		/// Same flow as SubmitApprove, with the ResubmitApproved state and the resubmit endpoint.
		/// </summary>
		public async Task SubmitResubmit(int itemId)
		{
			await InboxSyncOp.SyncTask;

			var submitResubmission = _dataStore.GetInboxLeave(itemId);
			if (submitResubmission == null)
			{
				return;
			}

			if (submitResubmission.LeaveTransactionID <= 0)
			{
				return;
			}

			submitResubmission.State = LeaveApprovalState.ResubmitApproved;
			_dataStore.SaveInboxLeave(submitResubmission);
			InboxMonitor.CheckAndNotifyChanges(submitResubmission.Id);

			var resubmitResponse = await _inboxLeaveApi.SubmitResubmitItemAsync(System.Threading.CancellationToken.None, submitResubmission);
			if (resubmitResponse == null)
			{
				return;
			}

			if (resubmitResponse.Success)
			{
				DeleteInboxItem(submitResubmission.Id);
			}
		}

		/// <summary>
		/// Callers cannot await this; progress is seen through the attachment's stored status and
		/// InboxAttachmentMonitor.
		/// </summary>
		public async void DownloadAttachmentDocument(int leaveAttachmentId)
		{
			var inboxLeaveAttachment = GetLeaveAttachment(leaveAttachmentId);
			if (inboxLeaveAttachment == null)
			{
				return;
			}

			// A Downloaded attachment without a DocumentId falls through and is fetched again.
			if (inboxLeaveAttachment.Status == AttachmentLocalStatus.Downloaded && inboxLeaveAttachment.DocumentId.NotNullNorEmpty())
			{
				return;
			}

			// No table entry yields an already completed task, so the download proceeds; a pending
			// task means a download for this id is running and this call returns.
			var downloadTask = _docDownloadTaskLut.GetValueOrDefault(leaveAttachmentId, GlobalConstant.CompletedTask);

			if (!downloadTask.IsCompleted)
			{
				return;
			}

			// **DO NOT** use InboxAttachmentMonitor.CheckAndNotifyChanges() here, or it would call DownloadAttachmentDocument
			// again and again. Use SaveInboxLeaveAttachment() to let it know file status have been changed from DL to Downloading.
			if (inboxLeaveAttachment.Status != AttachmentLocalStatus.Downloading)
			{
				inboxLeaveAttachment.Status = AttachmentLocalStatus.Downloading;
				SaveInboxLeaveAttachment(inboxLeaveAttachment);
			}

			try
			{
				// The task is stored before awaiting so overlapping calls for the same id see it
				// incomplete and return.
				_docDownloadTaskLut[leaveAttachmentId] = downloadTask = DownloadLeaveAttachmentAsync(leaveAttachmentId);
				await downloadTask;
			}
			catch (TaskCanceledException e)
			{
				// Only a cancellation whose token was signalled resets the record to None with no
				// document; the record is re-read because it may have changed during the await.
				if (e.CancellationToken.IsCancellationRequested)
				{
					inboxLeaveAttachment = GetLeaveAttachment(leaveAttachmentId);
					if (inboxLeaveAttachment != null)
					{
						inboxLeaveAttachment.Status = AttachmentLocalStatus.None;
						inboxLeaveAttachment.DocumentId = null;
						SaveInboxLeaveAttachment(inboxLeaveAttachment);
					}
				}
			}
			finally
			{
				// Removed on every exit so a later call can start a new download for this id.
				_docDownloadTaskLut.Remove(leaveAttachmentId);
			}
		}

		/// <summary>
		/// Returns true only when the document service opens the stored document; any other outcome
		/// resets the attachment to None with no DocumentId so it will be fetched again.
		/// </summary>
		public async Task<bool> ViewAttachmentDocument(int leaveAttachmentId)
		{
			var inboxLeaveAttachment = GetLeaveAttachment(leaveAttachmentId);
			if (inboxLeaveAttachment == null)
			{
				return false;
			}

			if (inboxLeaveAttachment.DocumentId.NotNullNorEmpty())
			{
				if (await _documentService.ViewDocument(inboxLeaveAttachment.DocumentId))
				{
					if (inboxLeaveAttachment.Status != AttachmentLocalStatus.Downloaded)
					{
						inboxLeaveAttachment.Status = AttachmentLocalStatus.Downloaded;
						SaveInboxLeaveAttachment(inboxLeaveAttachment);
					}
					return true;
				}
			}

			inboxLeaveAttachment.Status = AttachmentLocalStatus.None;
			inboxLeaveAttachment.DocumentId = null;

			SaveInboxLeaveAttachment(inboxLeaveAttachment);
			return false;
		}

		/// <summary>
		/// Runs in two stages: first it checks whether an already linked local document still
		/// verifies, marking Downloaded and stopping if so; otherwise it fetches the document from
		/// the API, saves it through the document service and records the new id. After each await
		/// the record is re-read, and if sync has deleted it the method stops without saving.
		/// </summary>
		private async Task DownloadLeaveAttachmentAsync(int inboxAttachmentId)
		{
			var inboxLeaveAttachment = GetLeaveAttachment(inboxAttachmentId);
			if (inboxLeaveAttachment == null)
			{
				return;
			}

			try
			{
				if (inboxLeaveAttachment.DocumentId.NotNullNorEmpty())
				{
					var localDocument = await _documentService.VerifyContentAsync(System.Threading.CancellationToken.None, inboxLeaveAttachment.DocumentId);
					inboxLeaveAttachment = GetLeaveAttachment(inboxAttachmentId);
					if (inboxLeaveAttachment == null)
					{
						return;
					}

					if (localDocument != null)
					{
						if (inboxLeaveAttachment.Status != AttachmentLocalStatus.Downloaded)
						{
							inboxLeaveAttachment.Status = AttachmentLocalStatus.Downloaded;
							SaveInboxLeaveAttachment(inboxLeaveAttachment);
						}
						return;
					}

					// The linked document failed verification, so the link is dropped before
					// fetching a new copy.
					inboxLeaveAttachment.DocumentId = null;
					SaveInboxLeaveAttachment(inboxLeaveAttachment);
				}
			}
			catch
			{
				// Do nothing if we failed to verify the document, then we will just redownload the document again.
			}

			try
			{
				var document = _inboxLeaveApi.GetAttachmentDocument(inboxLeaveAttachment);

				var localDocument = await _documentService.SaveAsync(System.Threading.CancellationToken.None, document, DocumentServiceOwner, _currentSession.Id);
				inboxLeaveAttachment = GetLeaveAttachment(inboxAttachmentId);
				if (inboxLeaveAttachment == null)
				{
					return;
				}
				inboxLeaveAttachment.Status = AttachmentLocalStatus.Downloaded;
				inboxLeaveAttachment.DocumentId = localDocument.Id;
			}
			catch
			{
				// Any failure while fetching or saving marks DownloadError; the save below still
				// runs so the monitor reports it.
				inboxLeaveAttachment.Status = AttachmentLocalStatus.DownloadError;
				inboxLeaveAttachment.DocumentId = null;
			}

			SaveInboxLeaveAttachment(inboxLeaveAttachment);
		}

		private InboxLeaveAttachment GetLeaveAttachment(int inboxLeaveAttachmentId)
		{
			return _dataStore.GetInboxLeaveAttachment(inboxLeaveAttachmentId);
		}

		#region Synchronisation

		/// <summary>
		/// Maps attachment id to its running download task; entries exist only while a download is
		/// in progress.
		/// </summary>
		private Dictionary<int, Task> _docDownloadTaskLut = new Dictionary<int, Task>();

		public ObjectChangeMonitor<InboxLeave>.Group<int> InboxMonitor
		{
			get;
			private set;
		}

		/// <summary>
		/// Same reference, including both null, counts as equal. Only the listed fields decide
		/// whether InboxMonitor treats a re-read leave as changed; Id and LeaveTransactionID are
		/// not compared.
		/// </summary>
		private bool LeaveEqualComparer(InboxLeave p1, InboxLeave p2)
		{
			if (p1 == p2)
			{
				return true;
			}
			if (p1 == null || p2 == null)
			{
				return false;
			}
			return 
				p1.State == p2.State &&
				p1.StepStatus == p2.StepStatus &&
				p1.UnitsCapture == p2.UnitsCapture &&
				p1.UnitsTaken == p2.UnitsTaken &&
				p1.EntitlementUnits == p2.EntitlementUnits &&
				p1.ApproverComment == p2.ApproverComment &&
				p1.Available == p2.Available &&
				p1.LeaveType == p2.LeaveType &&
				p1.LeaveReason == p2.LeaveReason &&
				p1.FromDate == p2.FromDate &&
				p1.ToDate == p2.ToDate &&
				p1.DateSubmitted == p2.DateSubmitted &&
				p1.ExtraInformation == p2.ExtraInformation &&
				p1.ProcessStatus == p2.ProcessStatus &&
				p1.FirstName == p2.FirstName &&
				p1.LastName == p2.LastName &&
				p1.HasAttachments == p2.HasAttachments;
		}

		public ObjectChangeMonitor<InboxLeaveAttachment>.Group<int> InboxAttachmentMonitor
		{
			get;
			private set;
		}

		private bool InboxLeaveAttachmentEqualComparer(InboxLeaveAttachment p1, InboxLeaveAttachment p2)
		{
			if (p1 == p2)
			{
				return true;
			}
			if (p1 == null || p2 == null)
			{
				return false;
			}
			return
				p1.DocumentName == p2.DocumentName &&
				p1.Status == p2.Status;
		}

		/// <summary>
		/// Starts with an empty array as its result. A sync saves permission settings first, then
		/// removes local leaves whose LeaveTransactionID is absent from the server list, saves the
		/// server list, and refreshes each leave's attachments. Example: local transaction ids 5
		/// and 7 with server ids 7 and 9 delete 5 and save 7 and 9. Deletes here go straight to the
		/// store without InboxMonitor notifications.
		/// </summary>
		private class InboxLeaveEntriesSyncOpImpl : DataSyncOp<IEnumerable<InboxLeave>>
		{
			private readonly InboxLeaveService _service;

			public InboxLeaveEntriesSyncOpImpl(InboxLeaveService service) : base(new InboxLeave[0])
			{
				_service = service;
			}

			protected override async Task<IEnumerable<InboxLeave>> InternalSyncOpAsync()
			{
				// Rights are stored before the inbox so GetResubmitPermission reflects them once
				// SyncTask completes.
				foreach (var item in await _service._inboxLeaveApi.GetPermissionSetting(System.Threading.CancellationToken.None))
				{
					_service._dataStore.SaveAccessRights(item.SessionId, item.ModuleName, item.Access);
				}

				var serverInbox = await _service._inboxLeaveApi.GetItemsAsync(System.Threading.CancellationToken.None);

				var localOnlyLeaves = _service.GetInboxEntries().Except(serverInbox, new InboxComparer()).ToList();
				foreach (var localLeave in localOnlyLeaves)
				{
					_service._dataStore.DeleteInboxLeave(localLeave.Id);
				}

				await _service._dataStore.SaveInboxLeaveEnteriesAsync(serverInbox);

				// Get attachment items - they are not part of the shapshot request like a list item and are added manually
				var localInboxLeaveEntries = _service.GetInboxEntries();
				if (localInboxLeaveEntries != null && localInboxLeaveEntries.Any())
				{
					foreach (var inboxLeave in localInboxLeaveEntries)
					{
						// By default every local attachment of this leave is deleted; the list
						// narrows only when the leave has attachments and the server returns a
						// non-empty list, leaving those whose SourceDocId the server no longer
						// lists.
						var localOnlyAttachments = _service.GetInboxAttachments(inboxLeave.Id).ToList();
						if (inboxLeave.HasAttachments)
						{
							var serverAttachments = await _service._inboxLeaveApi.GetItemAttachmentListAsync(System.Threading.CancellationToken.None, inboxLeave);
							if (serverAttachments != null && serverAttachments.Any())
							{
								await _service._dataStore.SaveInboxLeaveAttachmentsAsync(serverAttachments);
								localOnlyAttachments = _service.GetInboxAttachments(inboxLeave.Id).Except(serverAttachments, new InboxAttachmentComparer()).ToList();
							}
						}
						foreach (var localOnlyAttachment in localOnlyAttachments)
						{
							_service._dataStore.DeleteInboxAttachment(localOnlyAttachment.Id);
						}
					}
				}

				return serverInbox;
			}

			/// <summary>
			/// An empty store reports no local result.
			/// </summary>
			protected override bool TryGetLocalResult(out IEnumerable<InboxLeave> result)
			{
				result = _service.GetInboxEntries();
				return result.Any();
			}
		}

		/// <summary>
		/// Leaves are the same when their LeaveTransactionID matches; the hash is that id, so it
		/// agrees with Equals.
		/// </summary>
		private class InboxComparer : IEqualityComparer<InboxLeave>
		{
			public bool Equals(InboxLeave x, InboxLeave y)
			{
				if (x == y)
				{
					return true;
				}

				if (x == null || y == null)
				{
					return false;
				}

				return x.LeaveTransactionID == y.LeaveTransactionID;
			}

			public int GetHashCode(InboxLeave leave)
			{
				if (leave == null)
				{
					return 0;
				}
				return leave.LeaveTransactionID;
			}
		}

		/// <summary>
		/// Attachments are the same when their SourceDocId matches; the hash is that id, so it
		/// agrees with Equals.
		/// </summary>
		private class InboxAttachmentComparer : IEqualityComparer<InboxLeaveAttachment>
		{
			public bool Equals(InboxLeaveAttachment x, InboxLeaveAttachment y)
			{
				if (x == y)
				{
					return true;
				}

				if (x == null || y == null)
				{
					return false;
				}

				return x.SourceDocId == y.SourceDocId;
			}

			public int GetHashCode(InboxLeaveAttachment obj)
			{
				if (obj == null)
				{
					return 0;
				}
				return obj.SourceDocId;
			}
		}

		#endregion
	}
}

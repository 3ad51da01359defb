/*
 * Manages the current session's payslips: it caches the entries in the data store, syncs entries
 * and access rights from the payslip API, and downloads, views and deletes each payslip's document
 * through the document service. A session change rebinds the API client, starts an access-rights
 * sync and resumes downloads still marked Downloading. All writes go through SavePayslip or
 * SavePayslipsAsync, which ask PayslipsMonitor to check the stored object by id so watchers learn
 * of changes. Downloads are tracked per payslip id so only one runs for a payslip at a time. Each
 * step after an await re-reads the payslip, because the user may delete it meanwhile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MivoTro.ApiProviders;
using MivoTro.Constants;
using MivoTro.Enums;
using MivoTro.EventArguments;
using MivoTro.ExtensionMethods;
using MivoTro.Interfaces;
using MivoTro.Models;
using MivoTro.Utility;

namespace MivoTro.Services
{
	public class PayslipService : IPayslipService
	{
		/// <summary>
		/// Owner tag handed to the document service, together with the session id, whenever a
		/// payslip document is saved.
		/// </summary>
		private const string DocumentServiceOwner = "PayslipDocument";

		private readonly IDocumentService _documentService;
		private readonly IApiService _apiService;
		private readonly IDataStore _dataStore;
		private IPayslipApi _payslipApi;
		private ISession _currentSession;
		private readonly AccessRightsSyncOpImpl _accessRightsSyncOp;
		private readonly PayslipEntriesSyncOpImpl _payslipEntriesSyncOp;

		/// <summary>
		/// Maps a payslip id to its in-flight download task; an entry is added just before awaiting
		/// and removed in the finally block of DownloadPayslipDocument.
		/// </summary>
		private Dictionary<int, Task> _docDownloadTaskLut = new Dictionary<int, Task>();

		/// <summary>
		/// The monitor and both sync ops are built before ConfigureToRunOnSession runs, because
		/// that call syncs access rights and may save payslips through the monitor.
		/// </summary>
		public PayslipService(IDocumentService documentService, IApiService apiService, IDataStore dataStore, ISessionService sessionService)
		{
			_documentService = documentService;
			_apiService = apiService;
			_dataStore = dataStore;

			// The monitor loads a payslip by id from the data store and uses PayslipEqualComparer
			// to decide whether it changed.
			PayslipsMonitor = new ObjectChangeMonitor<Payslip>.Group<int>(payslipId => _dataStore.GetEmployeePayslip(payslipId), PayslipEqualComparer);

			_accessRightsSyncOp = new AccessRightsSyncOpImpl(this);
			_payslipEntriesSyncOp = new PayslipEntriesSyncOpImpl(this);

			sessionService.SessionChanged += (s, e) => OnSessionChanged(e.CurrentSession);
			ConfigureToRunOnSession(sessionService.ActiveSession);
		}

		private void OnSessionChanged(ISession activeSession)
		{
			ConfigureToRunOnSession(activeSession);
		}

		/// <summary>
		/// With a null session only _currentSession is cleared; the API client and pending
		/// downloads are left untouched.
		/// </summary>
		private void ConfigureToRunOnSession(ISession session)
		{
			_currentSession = session;
			if(_currentSession != null)
			{
				// initialized members
				_payslipApi = _apiService.CreatePayslipApi(_currentSession);

				// The sync runs only after the API client has been created, since
				// InternalSyncOpAsync calls _payslipApi.
				_accessRightsSyncOp.DoSync();

				// download any pending documents; also update UI for those that are downloaded but not viewed
				foreach(var payslipId in GetPayslipEntries().Where(payslip => payslip.LocalDocStatus == PayslipLocalDocStatus.Downloading)
					.Select(payslip => payslip.Id).ToArray())
				{
					// DownloadPayslipDocument is async void, so this loop does not wait. Each
					// payslip is already Downloading, so its status is not saved a second time.
					DownloadPayslipDocument(payslipId);
				}
			}
		}
		

		/// <summary>
		/// Bulk save first, then one change check per id; Task.Yield lets other queued work run
		/// between notifications.
		/// </summary>
		private async Task SavePayslipsAsync(IEnumerable<Payslip> payslips)
		{
			await _dataStore.SaveEmployeePayslipsAsync(payslips);

			// notify changed objects
			foreach(var id in payslips.Select(payslip => payslip.Id))
			{
				PayslipsMonitor.CheckAndNotifyChanges(id);
				await Task.Yield();
			}
		}

		private void SavePayslip(Payslip payslip)
		{
			_dataStore.SaveEmployeePayslip(payslip);
			PayslipsMonitor.CheckAndNotifyChanges(payslip.Id);
		}


		public ObjectChangeMonitor<Payslip>.Group<int> PayslipsMonitor { get; private set; }

		/// <summary>
		/// Two nulls are equal by reference, and exactly one null counts as a change; otherwise
		/// every listed field must match.
		/// </summary>
		private bool PayslipEqualComparer(Payslip p1, Payslip p2)
		{
			if(ReferenceEquals(p1, p2)) return true;

			if(p1 == null || p2 == null) return false;

			return p1.Company == p2.Company
				&& p1.Employee == p2.Employee
				&& p1.Period == p2.Period
				&& p1.Description == p2.Description
				&& p1.PayRun == p2.PayRun
				&& p1.PayslipType == p2.PayslipType
				&& p1.Type == p2.Type
				&& p1.LocalDocId == p2.LocalDocId
				&& p1.LocalDocStatus == p2.LocalDocStatus
				;
		}

		public DataSyncOp<AccessRightFlags> AccessRightsSyncOp { get { return _accessRightsSyncOp; } }

		/// <summary>
		/// Without a session this returns None rather than null, so the access-rights op treats
		/// that case as having a stored result.
		/// </summary>
		public AccessRightFlags? GetAccessRights()
		{
            var sessionId = _currentSession?.Id;
			if(sessionId.NotNullNorEmpty())
				return _dataStore.GetAccessRights(sessionId, "Payslip");

			return AccessRightFlags.None;
		}

		// IPayslipService implementations

		public DataSyncOp<IDateRange, IEnumerable<Payslip>> PayslipEntriesSyncOp { get { return _payslipEntriesSyncOp; } }

		/// <summary>
		/// Both bounds are inclusive, so a payslip whose Period equals ToDate is returned. The
		/// filter is applied lazily over the session's entries. _currentSession must be set.
		/// </summary>
		public IEnumerable<Payslip> GetPayslipEntries(IDateRange dateRange)
		{
			return _dataStore
				.GetEmployeePayslips(_currentSession.Id)
				.Where(payslip => payslip.Period >= dateRange.FromDate && payslip.Period <= dateRange.ToDate);
		}

		public IEnumerable<Payslip> GetPayslipEntries()
		{
			return _dataStore
				.GetEmployeePayslips(_currentSession.Id);
		}

		/// <summary>
		/// Callers cannot await this; they use GetDownloadPayslipDocumentTask. It returns early
		/// when the payslip is missing, is already Downloaded with a document id, or already has a
		/// download running.
		/// </summary>
		public async void DownloadPayslipDocument(int payslipId)
		{
			var payslip = GetPayslip(payslipId);
			if(payslip == null) return;

			if(payslip.LocalDocStatus == PayslipLocalDocStatus.Downloaded && payslip.LocalDocId.NotNullNorEmpty()) return;

			// No entry yields a completed task, so a payslip with no recorded download is free to
			// start one.
			var task = _docDownloadTaskLut.GetValueOrDefault(payslipId, GlobalConstant.CompletedTask);
			if(!task.IsCompleted) return; // is preceeded by active task

			// The save is skipped when the status is already Downloading, as when resuming after a
			// session change, which avoids a needless write and notification.
			if(payslip.LocalDocStatus != PayslipLocalDocStatus.Downloading)
			{
				// set and save document status to downloading
				payslip.LocalDocStatus = PayslipLocalDocStatus.Downloading;
				SavePayslip(payslip);
			}

			try
			{
				// The task is stored before it is awaited, so a second call arriving meanwhile
				// finds an incomplete task and returns.
				await (_docDownloadTaskLut[payslipId] = DownloadPayslipAsync(payslipId));
			}
			catch(TaskCanceledException ex) // API timeout may raise TaskCanceledException, with ex.CancellationToken.IsCancellationRequested == false
			{
				// Only a requested cancellation resets the payslip; any other
				// TaskCanceledException is swallowed and the status is left as it is.
				if(ex.CancellationToken.IsCancellationRequested)
				{
					// cancelled; clean up the payslip
					if((payslip = GetPayslip(payslipId)) != null)
					{
						payslip.LocalDocStatus = PayslipLocalDocStatus.None;
						payslip.LocalDocId = null;
						SavePayslip(payslip);
					}
				}
			}
			finally
			{
				// Removing the entry even on failure lets a later call start a fresh download.
				_docDownloadTaskLut.Remove(payslipId);
			}
		}

		/// <summary>
		/// Only a Downloaded payslip is changed; Downloading, DownloadError and None entries are
		/// left exactly as they are.
		/// </summary>
		public void DeletePayslipDocument(int payslipId)
		{
			var payslip = GetPayslip(payslipId);
			if(payslip == null) return;

			if(payslip.LocalDocStatus == PayslipLocalDocStatus.Downloaded)
			{
				if(payslip.LocalDocId.NotNullNorEmpty())
					_documentService.DeleteDocument(payslip.LocalDocId);

				payslip.LocalDocStatus = PayslipLocalDocStatus.None;
				payslip.LocalDocId = null;
				SavePayslip(payslip); // save to system DB and notification to UI
			}
		}

		/// <summary>
		/// Returns true only when a document id exists and the viewer succeeds. Every other case
		/// resets the payslip to None with no document id, whatever its status was, so it can be
		/// downloaded again.
		/// </summary>
		public async Task<bool> ViewPayslipDocument(int payslipId)
		{
			var payslip = GetPayslip(payslipId);
			if(payslip == null) return false;

			if(payslip.LocalDocId.NotNullNorEmpty() && await _documentService.ViewDocument(payslip.LocalDocId))
			{
				// update another view if payslip is iterated via ListView but document is only viewable via FullScreen
				if(payslip.LocalDocStatus != PayslipLocalDocStatus.Downloaded)
				{
					payslip.LocalDocStatus = PayslipLocalDocStatus.Downloaded;
					SavePayslip(payslip);
				}
				return true;
			}

			// reset status for document not downloadable
			payslip.LocalDocStatus = PayslipLocalDocStatus.None;
			payslip.LocalDocId = null;
			SavePayslip(payslip); // save to system DB and notification to UI

			return false;
		}

		/// <summary>
		/// Returns a completed task when no download is running, so callers can always await the
		/// result.
		/// </summary>
		public Task GetDownloadPayslipDocumentTask(int payslipId)
		{
			return _docDownloadTaskLut.GetValueOrDefault(payslipId, GlobalConstant.CompletedTask);
		}


		// internal implementations

		private async Task DownloadPayslipAsync(int payslipId)
		{
			// The first phase reuses an existing local document when the document service still
			// verifies it; any error there is ignored and a fresh download follows. The second
			// phase fetches from the API and stores the result, marking the payslip Downloaded
			// with the new id or DownloadError on any failure.
			var payslip = GetPayslip(payslipId);
			if(payslip == null) return;

			try
			{
				if(payslip.LocalDocId.NotNullNorEmpty())
				{
					var localDoc = await _documentService.VerifyContentAsync(CancellationToken.None, payslip.LocalDocId);
					// the payslip may now get deleted by user, verify before accessing further
					if((payslip = GetPayslip(payslipId)) == null) return;

					// if doc is here, payslip is downloaded
					if(localDoc != null)
					{
						if(payslip.LocalDocStatus != PayslipLocalDocStatus.Downloaded)
						{
							payslip.LocalDocStatus = PayslipLocalDocStatus.Downloaded;
							SavePayslip(payslip);
						}
						return;
					}
					payslip.LocalDocId = null; //the document get deleted so reset it
					SavePayslip(payslip);
				}
			}
			catch
			{ } // skip quietly, continue to download the document

			try
			{
				// The API fetch is synchronous; only the save through the document service is
				// awaited.
				var doc = _payslipApi.GetPayslipDocument(payslip);
				var localDocument = await _documentService.SaveAsync(CancellationToken.None, doc, DocumentServiceOwner, _currentSession.Id);

				// the payslip may now get deleted by user, verify before accessing further
				if((payslip = GetPayslip(payslipId)) == null) return;

				payslip.LocalDocStatus = PayslipLocalDocStatus.Downloaded;
				payslip.LocalDocId = localDocument.Id;
			}
			catch
			{
				// set and save document status to download error
				payslip.LocalDocStatus = PayslipLocalDocStatus.DownloadError;
				payslip.LocalDocId = null;
			}

			// One save persists either outcome of the block above; the deleted-payslip case has
			// already returned before this point.
			SavePayslip(payslip);
		}

		/// <summary>
		/// Scans all of the session's payslips on every call.
		/// </summary>
		private Payslip GetPayslip(int payslipId)
		{
			return GetPayslipEntries().FirstOrDefault(payslip => payslip.Id == payslipId);
		}


		/// <summary>
		/// Fetches the payslip access rights from the API, stores them under the "Payslip" key for
		/// the current session and returns them; the local lookup reports whether any value is
		/// stored.
		/// </summary>
		private class AccessRightsSyncOpImpl : DataSyncOp<AccessRightFlags>
		{
			private readonly PayslipService _service;

			public AccessRightsSyncOpImpl(PayslipService service) : base(AccessRightFlags.None)
			{
				_service = service;
			}

			protected override async Task<AccessRightFlags> InternalSyncOpAsync()
			{
				var accessRight = await _service._payslipApi.GetPayslipAccessRightAsync(CancellationToken.None);
				_service._dataStore.SaveAccessRights(_service._currentSession.Id, "Payslip", accessRight);
				return accessRight;
			}

			protected override bool TryGetLocalResult(out AccessRightFlags result)
			{
				var cached = _service.GetAccessRights();
				// A missing stored value becomes None here, but HasValue is false, so it is not
				// reported as a local result.
				result = cached.GetValueOrDefault(AccessRightFlags.None);
				return cached.HasValue;
			}
		}

		private class PayslipEntriesSyncOpImpl : DataSyncOp<IDateRange, IEnumerable<Payslip>>
		{
			private readonly PayslipService _service;

			public PayslipEntriesSyncOpImpl(PayslipService service) : base(Enumerable.Empty<Payslip>())
			{
				_service = service;
			}

			/// <summary>
			/// Replaces the cached entries for the range with the ones from the API and returns the
			/// stored entries for that range. A null response from the API leaves the cache
			/// unchanged.
			/// </summary>
			protected override async Task<IEnumerable<Payslip>> InternalSyncOpAsync(IDateRange dateRange)
			{
				// obtain new data covering the dateRange from the API
				var payslips = await _service._payslipApi.GetPayslipEntriesAsync(CancellationToken.None, dateRange.FromDate, dateRange.ToDate);

				// delete old
				var oldPayslips = _service.GetPayslipEntries(dateRange);
				if(payslips != null)
				{
					// Only old entries with status None or DownloadError are deleted, so entries
					// that are downloaded or still downloading keep their records and local
					// documents.
					foreach(var payslip in oldPayslips)
					{
						// clean up document
						if(payslip.LocalDocStatus == PayslipLocalDocStatus.None || payslip.LocalDocStatus == PayslipLocalDocStatus.DownloadError)
						{
							_service.DeletePayslipDocument(payslip.Id);

							// entry will either be replaced later or not; delete it
							_service._dataStore.DeleteData(payslip);
						}
					}
				}

				// save new
				if(payslips != null)
					await _service.SavePayslipsAsync(payslips);
				// The result is read back from the store, so it includes the downloaded entries
				// that were kept as well as the new ones.
				return _service.GetPayslipEntries(dateRange);
			}

			protected override bool TryGetLocalResult(IDateRange dateRange, out IEnumerable<Payslip> result)
			{
				result = _service.GetPayslipEntries(dateRange);
				// An empty range counts as having no local result.
				return result.Any();
			}
		}
	}
}

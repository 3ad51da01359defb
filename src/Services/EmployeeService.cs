/*
 * Keeps the active user's personal details, contact details and photo in the local data store and
 * refreshes each from the employee API. The constructor creates one sync operation per kind of
 * data, subscribes to session changes and configures for the session that is active now.
 * Configuring records the session, creates the employee API for it and starts all three syncs.
 * Each sync fetches from the API, saves the result synchronously to the store and returns it. Its
 * local check reads the store by the current session id and reports a result only when the value
 * is not null.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using MivoTro.ApiProviders;
using MivoTro.EventArguments;
using MivoTro.Interfaces;
using MivoTro.Models;
using MivoTro.Utility;

namespace MivoTro.Services
{
	public class EmployeeService: IEmployeeService
	{
		private readonly IApiService _apiService;
		private readonly IDataStore _dataStore;
		private IEmployeeApi _employeeApi;
		private ISession _currentSession;

		private UserPersonalDetailsSyncOpImpl _personalDetailsSyncOp;
		private UserContactDetailsSyncOpImpl _contactDetailsSyncOp;
		private EmployeePhotoSyncOpImpl _employeePhotoSyncOp;

		/// <summary>
		/// The sync operations are created before configuring, because ConfigureToRunOnSession
		/// calls DoSync on all three.
		/// </summary>
		public EmployeeService(IApiService apiService, IDataStore dataStore, ISessionService sessionService)
		{
			_apiService = apiService;
			_dataStore = dataStore;

			_personalDetailsSyncOp = new UserPersonalDetailsSyncOpImpl(this);
			_contactDetailsSyncOp = new UserContactDetailsSyncOpImpl(this);
			_employeePhotoSyncOp = new EmployeePhotoSyncOpImpl(this);

			// A later SessionChanged event reconfigures the service in the same way as this first
			// call.
			sessionService.SessionChanged += (s, e) => OnSessionChanged(e.CurrentSession);
			ConfigureToRunOnSession(sessionService.ActiveSession);
		}

		private void OnSessionChanged(ISession activeSession)
		{
			ConfigureToRunOnSession(activeSession);
		}

		private void ConfigureToRunOnSession(ISession session)
		{
			// With a null session only _currentSession is cleared; the old API object stays and no
			// sync is started.
			_currentSession = session;
			if (_currentSession != null)
			{
				// The new API must be set before the DoSync calls, since each sync reads
				// _employeeApi from this service.
				_employeeApi = _apiService.CreateEmployeeApi(_currentSession);
				// The three syncs are started one after another in this order; none is awaited
				// here.
				_personalDetailsSyncOp.DoSync();
				_contactDetailsSyncOp.DoSync();
				_employeePhotoSyncOp.DoSync();
			}
		}

		public DataSyncOp<UserPersonalDetails> PersonalDetailsSyncOp => _personalDetailsSyncOp;

		public UserPersonalDetails GetPersonalDetails()
		{
			// Every local getter keys the store by the current session id.
			return _dataStore.GetEmployeeBasicInfo(_currentSession.Id);
		}

		public DataSyncOp<UserContactDetails> ContactDetailsSyncOp => _contactDetailsSyncOp;

		public UserContactDetails GetContactDetails()
		{
			return _dataStore.GetEmployeeContactDetails(_currentSession.Id);
		}

		public DataSyncOp<EmployeePhoto> EmployeePhotoSyncOp => _employeePhotoSyncOp;

		public EmployeePhoto GetEmployeePhoto()
		{
			return _dataStore.GetEmployeePhoto(_currentSession.Id);
		}

		private class UserPersonalDetailsSyncOpImpl : DataSyncOp<UserPersonalDetails>
		{

			private readonly EmployeeService _service;

			public UserPersonalDetailsSyncOpImpl(EmployeeService service)
			{
				_service = service;
			}

			protected override async Task<UserPersonalDetails> InternalSyncOpAsync()
			{
				// Fetched with no cancellation token, so the call cannot be cancelled from here.
				var userDetails = await _service._employeeApi.GetBasicInfoAsync(CancellationToken.None);
				// The store is updated before the value is returned, so later local reads see it.
				_service._dataStore.SaveEmployeeBasicInfo(userDetails);
				return userDetails;
			}

			protected override bool TryGetLocalResult(out UserPersonalDetails result)
			{
				result = _service.GetPersonalDetails();
				// A missing record (null) means there is no local result.
				return result != null;
			}

		}

		class UserContactDetailsSyncOpImpl : DataSyncOp<UserContactDetails>
		{

			private readonly EmployeeService _service;

			public UserContactDetailsSyncOpImpl(EmployeeService service)
			{
				_service = service;
			}

			protected override async Task<UserContactDetails> InternalSyncOpAsync()
			{
				var userDetails = await _service._employeeApi.GetContactDetailsAsync(CancellationToken.None);
				_service._dataStore.SaveEmployeeContactDetails(userDetails);

				return userDetails;
			}

			protected override bool TryGetLocalResult(out UserContactDetails result)
			{
				// Same local check as personal details, but reading the contact record for the
				// session.
				result = _service.GetContactDetails();
				return result != null;
			}

		}

		class EmployeePhotoSyncOpImpl : DataSyncOp<EmployeePhoto>
		{

			private readonly EmployeeService _service;

			public EmployeePhotoSyncOpImpl(EmployeeService service)
			{
				_service = service;
			}

			protected override async Task<EmployeePhoto> InternalSyncOpAsync()
			{
				var photo = await _service._employeeApi.GetEmployeePhotoAsync(CancellationToken.None);
				// The photo is saved locally before it is returned, like the other two kinds of
				// data.
				_service._dataStore.SaveEmployeePhoto(photo);
				return photo;
			}

			protected override bool TryGetLocalResult(out EmployeePhoto result)
			{
				result = _service.GetEmployeePhoto();
				return result != null;
			}
		}
	}
}

/*
 * Keeps one user's calendar entries in the local data store and refreshes them from the employee
 * API of the active session. On construction and on each SessionChanged event it records the
 * session, creates the employee API for it and starts the nested sync operation. That operation
 * fetches entries for a window around the current time, saves them, and reports local data as
 * present only when the store holds at least one entry for the session.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using MivoTro.ApiProviders;
using MivoTro.Constants;
using MivoTro.EventArguments;
using MivoTro.Interfaces;
using MivoTro.Models;
using MivoTro.Utility;

namespace MivoTro.Services
{
	public class CalendarService : ICalendarService
	{
		private readonly IApiService _apiService;
		private readonly IDataStore _dataStore;
		private IEmployeeApi _employeeApi;
		private ISession _currentSession;

		private CalendarEntriesSyncOpImpl _calendarEntriesSyncOp;

		public CalendarService(IApiService apiService, IDataStore dataStore, ISessionService sessionService)
		{
			_apiService = apiService;
			_dataStore = dataStore;

			_calendarEntriesSyncOp = new CalendarEntriesSyncOpImpl(this);

			// Subscribing before the first configure call means a session change during
			// construction is still picked up.
			sessionService.SessionChanged += (s, e) => OnSessionChanged(e.CurrentSession);
			ConfigureToRunOnSession(sessionService.ActiveSession);
		}

		private void OnSessionChanged(ISession activeSession)
		{
			ConfigureToRunOnSession(activeSession);
		}

		/// <summary>
		/// With a null session only _currentSession is cleared; _employeeApi keeps its previous
		/// value and no sync starts.
		/// </summary>
		private void ConfigureToRunOnSession(ISession session)
		{
			_currentSession = session;
			if (_currentSession != null)
			{
				// The API must be set before DoSync, because the sync operation reads _employeeApi
				// from this service.
				_employeeApi = _apiService.CreateEmployeeApi(_currentSession);
				_calendarEntriesSyncOp.DoSync();
			}
		}

		public DataSyncOp<IEnumerable<UserCalendar>> CalendarEntriesSyncOp => _calendarEntriesSyncOp;

		public IEnumerable<UserCalendar> GetCalendarEntries()
		{
			// Reads entries for the current session id only.
			return _dataStore.GetCalendarByUser(_currentSession.Id);
		}

		private class CalendarEntriesSyncOpImpl : DataSyncOp<IEnumerable<UserCalendar>>
		{

			private readonly CalendarService _service;

			public CalendarEntriesSyncOpImpl(CalendarService service)
				: base(new UserCalendar[0])
			{
				_service = service;
			}

			protected override async Task<IEnumerable<UserCalendar>> InternalSyncOpAsync()
			{
				// Window bounds are DateTime.Now shifted by the two retention constants in years.
				var calendarEntries = await _service._employeeApi.GetUserCalendarEntriesAsync(CancellationToken.None, DateTime.Now.AddYears(GlobalConstant.DATA_RETENTION_PREVIOUS_YEARS), DateTime.Now.AddYears(GlobalConstant.DATA_RETENTION_UPCOMING_YEARS));
				// The save is awaited before returning, so the store already holds the fetched
				// entries when the result is returned.
				await _service._dataStore.SaveCalendarEntriesAsync(calendarEntries);
				return calendarEntries;
			}

			protected override bool TryGetLocalResult(out IEnumerable<UserCalendar> result)
			{
				result = _service.GetCalendarEntries();
				// An empty local list counts as no local result.
				return result.Any();
			}

		}
	}
}

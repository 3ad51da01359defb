/*
 * Forwards PDF password changes to a settings API built for the active session. The API object is
 * created at construction and again each time the session service reports a new non-null session.
 */
using System.Threading;
using System.Threading.Tasks;
using MivoTro.ApiProviders;
using MivoTro.EventArguments;
using MivoTro.Interfaces;

namespace MivoTro.Services
{
	public class SettingService : ISettingService
	{
		private readonly IApiService _apiService;

		private ISettingsApi _settingsApi;
		private ISession _currentSession;

		public SettingService(IApiService apiService, IDataStore dataStore, ISessionService sessionService)
		{
			_apiService = apiService;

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
			// When the session becomes null, the previous settings API is kept, so calls keep
			// using the last session's API.
			if (_currentSession != null)
			{
				_settingsApi = _apiService.CreateSettingsApi(_currentSession);
			}
		}

		/// <summary>
		/// Requires that a session has been active at least once, since _settingsApi is null until
		/// then.
		/// </summary>
		public async Task<bool> SetPdfPassword(CancellationToken cancellationToken, string authenticationPhrase, string pdfPassword)
		{
			return await _settingsApi.SetPdfPassword(cancellationToken, authenticationPhrase, pdfPassword);
		}

		public async Task<bool> RemovePdfPassword(CancellationToken cancellationToken, string authenticationPhrase)
		{
			return await _settingsApi.RemovePdfPassword(cancellationToken, authenticationPhrase);
		}
	}
}

/*
 * Manages user sessions: registration, authentication, the local PIN and fingerprint settings, and
 * which session is active. Persistent state lives in SessionInfo records in IDataStore. Live
 * ISession objects are rebuilt from those records by the provider's ISessionModule, which is
 * looked up by provider name through IApiService. Switching the active session deactivates the old
 * one, activates the new one, persists the new id in configuration, and notifies listeners through
 * SessionChanged and MessagingCenter messages. A device registration is created once, saved, and
 * reused for every registration call.
 */
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using MivoTro.ApiProviders;
using MivoTro.EventArguments;
using MivoTro.Exceptions;
using MivoTro.ExtensionMethods;
using MivoTro.Interfaces;
using MivoTro.Models;
using MivoTro.Utility;
using Xamarin.Forms;

namespace MivoTro.Services
{
	public class SessionService : ISessionService
	{
		readonly WeakEvent<SessionChangedEventArgs>.Source _sessionChangedEvent = new WeakEvent<SessionChangedEventArgs>.Source();

		private readonly IComponentContext _componentContext;
		private readonly IPlatformCapabilities _platformCapabilities;
		private readonly IConfigurationStore _configuration;
		private readonly IDataStore _dataStore;
		private readonly IApiService _apiService;
		private readonly IAnalyticService _analytic;

		private DeviceRegistration _deviceInfo;
		/// <summary>
		/// Loads the stored registration on first use. If none exists, it builds one from the
		/// platform's device id and description and saves it, so later runs reuse the same
		/// identifier.
		/// </summary>
		private DeviceRegistration DeviceInfo
		{
			get
			{ 
				if (_deviceInfo == null)
				{
					_deviceInfo = _dataStore.GetDeviceRegistration();

					if (_deviceInfo == null)
					{
						_deviceInfo = new DeviceRegistration
						{
							DeviceId = _platformCapabilities.GetDeviceId(), 
							DeviceName = _platformCapabilities.GetDeviceDescription()
						};
						_dataStore.SaveDeviceRegistration(_deviceInfo);
					}
				}

				return _deviceInfo; 
			}
		}

		public ISession ActiveSession { get; private set; }

		public event System.EventHandler<SessionChangedEventArgs> SessionChanged
		{
			add { _sessionChangedEvent.Add(value); }
			remove { _sessionChangedEvent.Remove(value); }
		}

		public SessionService(IComponentContext componentContext, IPlatformCapabilities platformCapabilities, IConfigurationStore configuration, IDataStore dataStore, IApiService apiService, IAnalyticService analytic)
		{
			_componentContext = componentContext;
			_platformCapabilities = platformCapabilities;
			_configuration = configuration;
			_dataStore = dataStore;
			_apiService = apiService;
			_analytic = analytic;
		}

		#region Session Authentication
		/// <summary>
		/// Tries each provider in ProviderNames order and returns the first non-null result. A
		/// provider that throws UnsupportedRegistrationInfoException is skipped, while any other
		/// exception propagates. A null result means no provider accepted the data.
		/// </summary>
		public ISessionRegistrationInfo RetrieveRegistrationInfo(string authorizationData)
		{
			foreach (string providerName in _apiService.ProviderNames)
			{
				try
				{
					ISessionRegistrationInfo registrationInfo = GetModule(providerName).RetrieveRegistrationInfo(authorizationData);
					if (registrationInfo != null)
					{
						return registrationInfo;
					}
				}
				catch (UnsupportedRegistrationInfoException)
				{
				}
			}

			return null;
		}

		/// <summary>
		/// The session is saved before activation, so it is stored even when setAsActive is false.
		/// With the default of true, it also becomes active and change notifications are raised.
		/// </summary>
		public async Task<ISession> RegisterSessionAsync(CancellationToken cancellationToken, ISessionRegistrationInfo registrationInfo, bool setAsActive = true)
		{
			ISessionModule providerModule = GetModule(registrationInfo.Provider);
			ISession session = await providerModule.RegisterSession(cancellationToken, registrationInfo, DeviceInfo.DeviceId, DeviceInfo.DeviceName);

			SaveSession(session, providerModule);

			if (setAsActive)
			{
				SetActiveSession(session);
			}

			return session;
		}

		/// <summary>
		/// A session with no stored info counts as not agreed.
		/// </summary>
		public bool IsSessionAgreedOnTnc(string sessionId)
		{
			SessionInfo sessionInfo = _dataStore.GetSessionInfo(sessionId);
			return sessionInfo != null && sessionInfo.TncAgreed;
		}

		/// <summary>
		/// Does nothing when no SessionInfo exists for the id.
		/// </summary>
		public void MarkSessionAgreedOnTnc(string sessionId)
		{
			SessionInfo sessionInfo = _dataStore.GetSessionInfo(sessionId);
			if (sessionInfo != null)
			{
				sessionInfo.TncAgreed = true;
				_dataStore.SaveSessionInfo(sessionInfo);
			}
		}

		#endregion

		#region Session Management
		/// <summary>
		/// Precondition: an active session must exist, because ActiveSession is used without a null
		/// check.
		/// </summary>
		public async Task ReAuthenticateActiveSession(CancellationToken cancellationToken, string authenticationPhrase)
		{
			ISessionModule providerModule = GetModule(ActiveSession.Provider);
			await providerModule.AuthenticateSession(cancellationToken, ActiveSession, authenticationPhrase);
		}

		/// <summary>
		/// Builds a separate session from stored info so it can be authenticated without making it
		/// active. Precondition: the id must be stored, because CreateSession returns null
		/// otherwise.
		/// </summary>
		public async Task AuthenticateSession(CancellationToken cancellationToken, string sessionId, string authenticationPhrase)
		{
			ISession session = CreateSession(sessionId);
			ISessionModule providerModule = GetModule(session.Provider);
			await providerModule.AuthenticateSession(cancellationToken, session, authenticationPhrase);
		}

		/// <summary>
		/// Writes the active session's current names, provider data and landing page back to its
		/// SessionInfo. Requires an active session.
		/// </summary>
		public void UpdateActiveSession()
		{
			SaveSession(ActiveSession, GetModule(ActiveSession.Provider));
		}

		/// <summary>
		/// Reads the id that SetActiveSession last wrote to configuration.
		/// </summary>
		public string GetLastActiveSessionId()
		{
			return _configuration.ActiveSessionId;
		}

		/// <summary>
		/// If the session is active, it is deactivated and logged out before its stored info is
		/// deleted.
		/// </summary>
		public void RemoveSession(string sessionId)
		{
			if (sessionId == null)
			{
				throw new System.ArgumentNullException(nameof(sessionId));
			}

			if (ActiveSession?.Id == sessionId)
			{
				SetActiveSession(null);
			}

			_dataStore.DeleteSessionInfo(sessionId, true);
		}

		/// <summary>
		/// A null or blank id logs out and returns true. An unknown id returns false and leaves the
		/// active session unchanged.
		/// </summary>
		public bool SetActiveSessionId(string sessionId)
		{
			if (string.IsNullOrWhiteSpace(sessionId))
			{
				SetActiveSession(null);
				return true;
			}

			ISession session = CreateSession(sessionId);
			if (session != null)
			{
				SetActiveSession(session);
				return true;
			}
			else
			{
				return false;
			}
		}

		public string GetSessionUserName(string sessionId)
		{
			var sessionInfo = _dataStore.GetSessionInfo(sessionId);
			return sessionInfo?.UserName;
		}
		#endregion

		#region Owned Session Behaviours
		/// <summary>
		/// Returns null when no SessionInfo exists for the id. Otherwise the provider module
		/// rebuilds the session from the saved data.
		/// </summary>
		public ISession CreateSession(string sessionId)
		{
			var sessionInfo = _dataStore.GetSessionInfo(sessionId);

			if (sessionInfo != null)
				return CreateSession(sessionInfo);
			else
				return null;
		}

		/// <summary>
		/// A PIN counts as enabled only when the stored value is non-empty.
		/// </summary>
		public bool IsPinEnabled(string sessionId)
		{
			SessionInfo sessionInfo = _dataStore.GetSessionInfo(sessionId);
			return sessionInfo != null && !string.IsNullOrEmpty(sessionInfo.LocalPin);
		}

		public bool SetLocalPin(string sessionId, string pin)
		{
			SessionInfo sessionInfo = _dataStore.GetSessionInfo(sessionId);
			if (sessionInfo != null)
			{
				sessionInfo.LocalPin = pin;
				_dataStore.SaveSessionInfo(sessionInfo);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Exact string comparison with the stored PIN; an unknown session always fails.
		/// </summary>
		public bool ValidateLocalPin(string sessionId, string pin)
		{
			SessionInfo sessionInfo = _dataStore.GetSessionInfo(sessionId);
			return sessionInfo != null
				   && pin == sessionInfo.LocalPin;
		}

		/// <summary>
		/// Fingerprint counts as enrolled only while a PIN is also set, so clearing the PIN
		/// disables it without changing the stored flag.
		/// </summary>
		public bool IsFingerprintEnrolled(string sessionId)
		{
			SessionInfo sessionInfo = _dataStore.GetSessionInfo(sessionId);
			return sessionInfo != null
				   && (sessionInfo.LocalPin.NotNullNorEmpty() && sessionInfo.FingerprintEnrolled);
		}

		/// <summary>
		/// Enrollment is forced off when no PIN is set. Returns true only if the stored flag
		/// actually changed. Example: a request to enroll with no PIN becomes false; if the flag
		/// was already false, nothing is saved and false is returned.
		/// </summary>
		public bool SetFingerprintEnrollment(string sessionId, bool enroll)
		{
			SessionInfo sessionInfo = _dataStore.GetSessionInfo(sessionId);
			if (sessionInfo != null)
			{
				enroll = enroll && sessionInfo.LocalPin.NotNullNorEmpty();

				if (sessionInfo.FingerprintEnrolled != enroll)
				{
					sessionInfo.FingerprintEnrolled = enroll;
					_dataStore.SaveSessionInfo(sessionInfo);
					return true;
				}
			}
			return false;
		}
		#endregion

		#region Internal methods
		/// <summary>
		/// Steps run in this order: deactivate the old session, swap, activate the new one, persist
		/// the id only if it differs, then notify. Notifications depend on reference inequality, so
		/// setting the same instance again raises nothing, though the module still deactivates and
		/// reactivates it. UserLoggedIn and UserLoggedOut are sent only when moving between no
		/// session and some session; switching between two sessions sends neither.
		/// </summary>
		private void SetActiveSession(ISession session)
		{
			if (ActiveSession != null)
			{
				GetModule(ActiveSession.Provider).DeactivateSession(ActiveSession);
			}

			var oldSession = ActiveSession;

			ActiveSession = session;

			if (ActiveSession != null)
			{
				GetModule(ActiveSession.Provider).ActivateSession(ActiveSession);
			}

			var sessionId = ActiveSession?.Id;
			if (_configuration.ActiveSessionId != sessionId)
			{
				_configuration.ActiveSessionId = sessionId;
				_configuration.PersistStore();
			}

			if (oldSession != ActiveSession)
			{
				_sessionChangedEvent.RaiseEvent(this, new SessionChangedEventArgs(oldSession, ActiveSession));
				MessagingCenter.Send<ISessionService>(this, "SessionChanged");
			}

			if (oldSession == null && ActiveSession != null)
			{
				MessagingCenter.Send<ISessionService>(this, "UserLoggedIn");
			}
			else if(oldSession != null && ActiveSession == null)
			{
				MessagingCenter.Send<ISessionService>(this, "UserLoggedOut");
			}
		}

		private void SaveSession(ISession session, ISessionModule provider)
		{
			// Updates an existing record in place, keeping fields not set here such as the PIN,
			// fingerprint and terms flags. A new record starts with only the id.
			var sessionInfo = _dataStore.GetSessionInfo(session.Id) ?? new SessionInfo {Id = session.Id};

			sessionInfo.Provider = provider.Name;
			sessionInfo.CompanyName = session.CompanyName;
			sessionInfo.UserName = session.UserName;
			sessionInfo.Data = provider.GetSessionData(session);
			sessionInfo.PreferredLandingPage = session.PreferredLandingPage;

			_dataStore.SaveSessionInfo(sessionInfo);
		}

		private ISession CreateSession(SessionInfo sessionInfo)
		{
			// PreferredLandingPage is copied separately because ConstructSession receives only the
			// saved Data.
			var session = GetModule(sessionInfo.Provider).ConstructSession(sessionInfo.Data);

			session.PreferredLandingPage = sessionInfo.PreferredLandingPage;

			return session;
		}

		private ISessionModule GetModule(string providerName)
		{
			return _apiService.GetProvider(providerName).SessionModule;
		}
		#endregion
	}
}

/*
 * Keeps two flags for the active session in step with the session service: whether a local PIN is
 * set, and whether fingerprint is enrolled. PINs are never stored as typed; the session service
 * receives a SHA-256 hash of session id, PIN text and PIN length joined together, and it holds all
 * per-session state. The flags are recomputed at construction, on every SessionChanged, and after
 * each set or remove call. Their private setters raise the matching event only when the value
 * actually flips. Every method that changes state needs an active session, while validation takes
 * an explicit session id.
 */
using System;
using System.Threading.Tasks;
using MivoTro.Enums;
using MivoTro.Exceptions;
using MivoTro.ExtensionMethods;
using MivoTro.Interfaces;
using MivoTro.Models;
using MivoTro.Constants;
using MivoTro.Utility;

namespace MivoTro.Services
{
	public class LocalPinService : ILocalPinService
	{
		private readonly IDataStore _dataStore;
		private readonly ISessionService _sessionService;
		private readonly ICryptographyService _crytographyService;
		private bool _isActiveSessionPinEnabled;
		private bool _isActiveSessionFingerprintEnrolled;
		public event EventHandler<EventArgs> ActiveSessionPinEnableChanged
		{
			add { _activeSessionPinEnableChangedEvent.Add(value); }
			remove { _activeSessionPinEnableChangedEvent.Remove(value); }
		}
		private readonly WeakEvent<EventArgs>.Source _activeSessionPinEnableChangedEvent = new WeakEvent<EventArgs>.Source();
		public bool IsActiveSessionPinEnabled
		{
			get { return _isActiveSessionPinEnabled; }
			// Raising only on a real change means repeated recomputation with the same result
			// stays silent for subscribers.
			private set
			{
				if(_isActiveSessionPinEnabled != value)
				{
					_isActiveSessionPinEnabled = value;
					_activeSessionPinEnableChangedEvent.RaiseEvent(this, EventArgs.Empty);
				}
			}
		}
        public event EventHandler<EventArgs> ActiveSessionFingerprintEnrollmentChanged
		{
			add { _activeSessionFingerprintEnrollmentChangedEvent.Add(value); }
			remove { _activeSessionFingerprintEnrollmentChangedEvent.Remove(value); }
		}
		private readonly WeakEvent<EventArgs>.Source _activeSessionFingerprintEnrollmentChangedEvent = new WeakEvent<EventArgs>.Source();
		public bool IsActiveSessionFingerprintEnrolled
		{
			get { return _isActiveSessionFingerprintEnrolled; }
			private set
			{
				if(_isActiveSessionFingerprintEnrolled != value)
				{
					_isActiveSessionFingerprintEnrolled = value;
					_activeSessionFingerprintEnrollmentChangedEvent.RaiseEvent(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Subscribing first and then computing from the current ActiveSession makes the flags
		/// correct before any SessionChanged ever fires.
		/// </summary>
		public LocalPinService(IDataStore dataStore, ISessionService sessionService, ICryptographyService localSecurityEngine)
		{
			_dataStore = dataStore;
			_sessionService = sessionService;
			_crytographyService = localSecurityEngine;

			_sessionService.SessionChanged += (s, e) => UpdateActiveSessionRelatedStatus(e.CurrentSession);
			UpdateActiveSessionRelatedStatus(_sessionService.ActiveSession);
		}
		/// <summary>
		/// A null or empty PIN returns at once without touching the stored PIN or the flag.
		/// Otherwise, for session "ab" and PIN "1234", the hashed text is "ab12344".
		/// </summary>
		public Task SetActiveSessionLocalPin(string plainText)
		{
			if(string.IsNullOrEmpty(plainText))
				return GlobalConstant.CompletedTask;

			if(_sessionService.ActiveSession == null)
				throw new InvalidOperationException("Cannot call SetActiveSessionLocalPin method before active session is set.");

			// The stored value is the BytesToString form of the hash, so ValidatePin must build
			// exactly the same text and string form; changing the format stops every existing PIN
			// from matching.
			_sessionService.SetLocalPin(_sessionService.ActiveSession.Id, _crytographyService.ComputeSHA256(string.Format("{0}{1}{2}", _sessionService.ActiveSession.Id, plainText, plainText.Length)).BytesToString());
			// The flag is read back from the session service instead of being set to true, so it
			// reflects what the store reports.
			IsActiveSessionPinEnabled = _sessionService.IsPinEnabled(_sessionService.ActiveSession.Id);
			return GlobalConstant.CompletedTask;
		}

		/// <summary>
		/// Passing null clears the PIN, and fingerprint enrollment is then switched off as well, so
		/// removing a PIN always leaves fingerprint unenrolled too.
		/// </summary>
		public void RemoveActiveSessionLocalPin()
		{
			if(_sessionService.ActiveSession == null)
				throw new InvalidOperationException("Cannot call RemoveActiveSessionLocalPin method before active session is set.");

			_sessionService.SetLocalPin(_sessionService.ActiveSession.Id, null);
			IsActiveSessionPinEnabled = _sessionService.IsPinEnabled(_sessionService.ActiveSession.Id);
			SetActiveSessionFingerprintEnrollment(false);
		}

        /// <summary>
        /// Enrollment is written regardless of whether a PIN is currently enabled; the flag is then
        /// re-read through IsFingerprintEnrolled.
        /// </summary>
        public Task SetActiveSessionFingerprintEnrollment(bool enroll)
		{
			if(_sessionService.ActiveSession == null)
				throw new InvalidOperationException("Cannot call SetActiveSessionFingerprintEnrollment method before active session is set.");

			_sessionService.SetFingerprintEnrollment(_sessionService.ActiveSession.Id, enroll);

			IsActiveSessionFingerprintEnrolled = IsFingerprintEnrolled(_sessionService.ActiveSession.Id);
			return GlobalConstant.CompletedTask;
		}


		/// <summary>
		/// Works for any session id, not only the active one. A mismatch is reported by throwing
		/// ServiceException rather than by a result value; success returns an already completed
		/// task.
		/// </summary>
		public Task ValidatePin(string sessionId, string plainText)
		{
			var pinHash = _crytographyService.ComputeSHA256(string.Format("{0}{1}{2}", sessionId, plainText, plainText.Length)).BytesToString();

			if(!_sessionService.ValidateLocalPin(sessionId, pinHash))
				throw new ServiceException("Local PIN is invalid.");

			return GlobalConstant.CompletedTask;
		}

		public bool IsFingerprintEnrolled(string sessionId)
		{
			return _sessionService.IsFingerprintEnrolled(sessionId);
		}

		/// <summary>
		/// With no session both flags drop to false, which raises their events if they were true
		/// before.
		/// </summary>
		private void UpdateActiveSessionRelatedStatus(ISession session)
		{
			if(session != null)
			{
				IsActiveSessionPinEnabled = _sessionService.IsPinEnabled(session.Id);
				IsActiveSessionFingerprintEnrolled = IsFingerprintEnrolled(session.Id);
			}
			else
			{
				IsActiveSessionPinEnabled = false;
				IsActiveSessionFingerprintEnrolled = false;
			}
		}
	}
}

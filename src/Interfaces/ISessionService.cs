using System;
using System.Threading;
using System.Threading.Tasks;
using MivoTro.EventArguments;

namespace MivoTro.Interfaces
{
    public interface ISessionService
    {
        /// <summary>
        /// Gets the active session.
        /// </summary>
        ISession ActiveSession { get; }

        /// <summary>
        /// Triggered when the active session changed.
        /// </summary>
        event EventHandler<SessionChangedEventArgs> SessionChanged;

        /// <summary>
        /// Re-authenticates the active session.
        /// </summary>
        /// <param name="cancellationToken">To cancel the operation.</param>
        /// <param name="authenticationPhrase">Authentication phrase.</param>
        Task ReAuthenticateActiveSession(CancellationToken cancellationToken, string authenticationPhrase);

        /// <summary>
        /// Authenticates the session if it exists.
        /// </summary>
        /// <param name="cancellationToken">To cancel the operation.</param>
        /// <param name="sessionId">Session identifier.</param>
        /// <param name="authenticationPhrase">Authentication phrase.</param>
        /// <remarks>
        /// This method persists the session as the active session when the authentication
        /// is successful. But doesn't trigger the <see cref="SessionChanged"/> event.
        /// </remarks>
        Task AuthenticateSession(CancellationToken cancellationToken, string sessionId, string authenticationPhrase);

        /// <summary>
        /// Updates a property of the active session and fires the SessionChanged event.
        /// </summary>
        void UpdateActiveSession();

        /// <summary>
        /// Gets the last active session identifier.
        /// </summary>
        string GetLastActiveSessionId();

        /// <summary>
        /// Removes the specified session.
        /// </summary>
        /// <param name="sessionId">Session identifier.</param>
        void RemoveSession(string sessionId);

        /// <summary>
        /// The bool result reports whether the identifier was set.
        /// </summary>
        bool SetActiveSessionId(string sessionId);

        string GetSessionUserName(string sessionId);

        bool IsPinEnabled(string sessionId);

        /// <summary>
        /// Sets the PIN for any session by identifier. ILocalPinService sets it for the active
        /// session only.
        /// </summary>
        bool SetLocalPin(string sessionId, string pin);

        /// <summary>
        /// Returns bool, while ILocalPinService.ValidatePin returns a Task with no result.
        /// </summary>
        bool ValidateLocalPin(string sessionId, string pin);

        /// <summary>
        /// Tracked per session identifier and set through MarkSessionAgreedOnTnc.
        /// </summary>
        bool IsSessionAgreedOnTnc(string sessionId);

        void MarkSessionAgreedOnTnc(string sessionId);

        bool IsFingerprintEnrolled(string sessionId);

        /// <summary>
        /// The bool result reports whether the enrollment change took effect.
        /// </summary>
        bool SetFingerprintEnrollment(string sessionId, bool enroll);

        /// <summary>
        /// Its result has the type that RegisterSessionAsync takes as registrationInfo.
        /// </summary>
        ISessionRegistrationInfo RetrieveRegistrationInfo(string authorizationData);

        /// <summary>
        /// Registers a Mobile session.
        /// </summary>
        /// <param name="setAsActive">If set to <c>true</c> sets the session as active.</param>
        /// <remarks>
        /// The Views are responsible in handling the following exceptions: UnauthorizedException.
        /// </remarks>
        Task<ISession> RegisterSessionAsync(CancellationToken cancellationToken,
            ISessionRegistrationInfo registrationInfo, bool setAsActive = true);
    }
}

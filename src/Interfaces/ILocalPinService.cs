using System;
using System.Threading.Tasks;

namespace MivoTro.Interfaces
{
    /// <summary>
    /// Local PIN and fingerprint state for the active session. Only ValidatePin and
    /// IsFingerprintEnrolled take an explicit session identifier.
    /// </summary>
    public interface ILocalPinService
    {
        /// <summary>
        /// Event triggered when the active session's local Pin enabled value changed.
        /// </summary>
        event EventHandler<EventArgs> ActiveSessionPinEnableChanged;

        /// <summary>
        /// Fingerprint counterpart of ActiveSessionPinEnableChanged.
        /// </summary>
        event EventHandler<EventArgs> ActiveSessionFingerprintEnrollmentChanged;

        /// <summary>
        /// Gets a value indicating whether the active session has a local PIN enabled.
        /// </summary>
        /// <value><c>true</c> if the session has a local PIN enabled; <c>false</c> otherwise.</value>
        bool IsActiveSessionPinEnabled { get; }

        /// <summary>
        /// Fingerprint counterpart of IsActiveSessionPinEnabled, for the active session only.
        /// </summary>
        bool IsActiveSessionFingerprintEnrolled { get; }

        /// <summary>
        /// Sets the PIN value for the active session.
        /// </summary>
        /// <param name="plainText">The PIN value in plain text.</param>
        Task SetActiveSessionLocalPin(string plainText);

        /// <summary>
        /// Removes the PIN value for the active session.
        /// </summary>
        void RemoveActiveSessionLocalPin();

        /// <summary>
        /// Works on the active session. Passing false asks for the enrollment to be removed.
        /// </summary>
        Task SetActiveSessionFingerprintEnrollment(bool enroll);

        /// <summary>
        /// Validates the PIN of the specified session.
        /// </summary>
        /// <param name="sessionId">Session identifier.</param>
        /// <param name="plainText">The PIN value to check against the session's PIN saved value.</param>
        Task ValidatePin(string sessionId, string plainText);

        /// <summary>
        /// Checks any session by identifier, not just the active one.
        /// </summary>
        bool IsFingerprintEnrolled(string sessionId);
    }
}

using MivoTro.Models;

namespace MivoTro.Enums
{
    /// <summary>
    /// The states of <see cref="LeaveApplication.State"/> as the leave history shows them (see <see cref="LeaveStatus"/>).
    /// </summary>
    public enum LeaveApplicationState
    {
        /// <summary>
        /// Each member takes its value from LeaveStatus, so a LeaveApplication.State int casts
        /// straight to this enum and back.
        /// </summary>
        AwaitingSubmission = LeaveStatus.Applying,
        SubmittedApprovalNotVerified = LeaveStatus.ApplicationSuccess,
        ApprovalFailedWithError = LeaveStatus.ApplicationError,
        ApprovalFailedWithWarning = LeaveStatus.ApplicationWarning,
        Draft = LeaveStatus.Draft,
        CancelApproved = LeaveStatus.Cancelled,
        SubmittedCancellationNotVerified = LeaveStatus.Cancelling,
        Declined = LeaveStatus.Declined
    }
}

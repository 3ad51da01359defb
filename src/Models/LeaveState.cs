namespace MivoTro.Models
{
    /// <summary>
    /// Values of <see cref="LeaveApplication.State"/> that the leave service acts on (see <see cref="LeaveStatus"/>).
    /// </summary>
    public static class LeaveState
    {
        /// <summary>
        /// The leave sync re-submits NotSubmitted leaves, and attachments upload only for Open
        /// ones.
        /// </summary>
        public const int NotSubmitted = LeaveStatus.Applying;
        public const int Open = LeaveStatus.ApplicationSuccess;
        public const int Cancelled = LeaveStatus.Cancelled;
        /// <summary>A cancellation asked for on the phone and not yet confirmed by the server (the sync re-sends it).</summary>
        public const int Deleting = LeaveStatus.Cancelling;
    }
}

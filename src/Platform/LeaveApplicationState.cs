using MivoTro.Models;

namespace MivoTro.Platform
{
    /// <summary>
    /// Values of <see cref="LeaveApplication.State"/> that the leave application page sets and shows (see <see cref="LeaveStatus"/>).
    /// </summary>
    public static class LeaveApplicationState
    {
        /// <summary>
        /// Pending is the same LeaveStatus value as LeaveState.NotSubmitted, so the leave sync
        /// submits pending leaves.
        /// </summary>
        public const int Pending = LeaveStatus.Applying;
        public const int Error = LeaveStatus.ApplicationError;
        public const int Warning = LeaveStatus.ApplicationWarning;
        public const int Draft = LeaveStatus.Draft;
    }
}

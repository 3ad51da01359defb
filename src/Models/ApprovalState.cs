namespace MivoTro.Models
{
    /// <summary>
    /// The action an approver took on an <see cref="InboxCancelledLeave"/>, kept in its State while it is sent.
    /// </summary>
    public static class ApprovalState
    {
        /// <summary>
        /// Aliases of InboxCancelledLeave.LeaveState, so they compare equal with State. There is no
        /// reassign alias.
        /// </summary>
        public const int Approved = InboxCancelledLeave.LeaveState.ToApprove;
        public const int Rejected = InboxCancelledLeave.LeaveState.ToReject;
        public const int ResubmitRequested = InboxCancelledLeave.LeaveState.ToResubmit;
    }
}

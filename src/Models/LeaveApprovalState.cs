namespace MivoTro.Models
{
    /// <summary>
    /// The action an approver took on an <see cref="InboxLeave"/>, kept in its State while it is sent.
    /// </summary>
    public static class LeaveApprovalState
    {
        /// <summary>
        /// Each action reuses an InboxLeaveState syncing value, so the stored State marks the
        /// pending send.
        /// </summary>
        public const int Approved = InboxLeaveState.SyncingApprove;
        public const int Declined = InboxLeaveState.SyncingReject;
        public const int ResubmitApproved = InboxLeaveState.SyncingResubmit;
    }
}

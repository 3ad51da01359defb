namespace MivoTro.Models
{
    /// <summary>
    /// Values of <see cref="InboxLeave.State"/>: an approver's action being sent, then its outcome being refreshed.
    /// </summary>
    public static class InboxLeaveState
    {
        /// <summary>
        /// The same numbers as InboxCancelledLeave.LeaveState under other names. Syncing* equals
        /// To*, and Refreshing* equals the past-tense values.
        /// </summary>
        public const int SyncingApprove = InboxApprovalState.SubmittingApprove;
        public const int SyncingReject = InboxApprovalState.SubmittingReject;
        public const int SyncingReassign = InboxApprovalState.SubmittingReassign;
        public const int SyncingResubmit = InboxApprovalState.SubmittingResubmit;
        public const int RefreshingApprove = InboxApprovalState.Approved;
        public const int RefreshingReject = InboxApprovalState.Rejected;
        public const int RefreshingReassign = InboxApprovalState.Reassigned;
        public const int RefreshingResubmit = InboxApprovalState.Resubmitted;
    }
}

/*
 * Integer codes for inbox approval actions: each odd value marks an action being submitted, and
 * the even value after it marks that action's completed outcome.
 */
namespace MivoTro.Models
{
    public static class InboxApprovalState
    {
        public const int SubmittingApprove = 1;
        public const int Approved = 2;
        public const int SubmittingReject = 3;
        public const int Rejected = 4;
        public const int SubmittingReassign = 5;
        public const int Reassigned = 6;
        public const int SubmittingResubmit = 7;
        public const int Resubmitted = 8;
    }
}

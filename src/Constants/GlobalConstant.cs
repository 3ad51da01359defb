/*
 * Holds shared constants: year offsets for data retention, default leave hours, a copy buffer
 * size, a completed task, policy links and module name strings.
 */
using System.Threading.Tasks;

namespace MivoTro.Constants
{
    /// <summary>
    /// This is the numeric constants (UX) used throughout the application
    /// </summary>
    public static class GlobalConstant
    {
        /// <summary>
        /// Signed year counts: previous is negative, upcoming positive.
        /// </summary>
        public const int DATA_RETENTION_PREVIOUS_YEARS = -1;
        public const int DATA_RETENTION_UPCOMING_YEARS = 1;
        public const int DEFAULT_LEAVE_WORK_HOURS = 8;
        public const int STREAM_COPY_BUFFER_SIZE = 10240;
        /// <summary>
        /// Task.FromResult gives an already finished task, so one shared instance can stand in
        /// wherever a completed Task is needed.
        /// </summary>
        public readonly static Task CompletedTask = Task.FromResult(false);

        public const string URL_PRIVACY_POLICY = "https://www.vendor.example/company/privacy-policy-and-cookies";
        public const string URL_TERMS_AND_CONDITIONS = "https://www.vendor.example/media/files/products/global-app-terms-and-conditions.pdf";

        //Module names
        public const string MODULENAME_LEAVE = "Leave";
        public const string MODULENAME_PAYSLIP = "Payslip";
        public const string MODULENAME_INBOX_LEAVE_RESUBMIT = "InboxLeaveResubmit";
        public const string MODULENAME_INBOX_CANCELLEDLEAVE_RESUBMIT = "InboxCancelledLeaveResubmit";
    }
}

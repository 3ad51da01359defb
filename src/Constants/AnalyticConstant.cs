/*
 * Holds fixed strings for inbox actions: approve, reject, resubmit, and downloading or viewing an
 * attachment.
 */
namespace MivoTro.Constants
{
    public static class AnalyticConstant
    {
        public static class Inbox
        {
            /// <summary>
            /// These values are const, so they are copied into the code that uses them at compile
            /// time; "ReSubmit" keeps its capital S.
            /// </summary>
            public const string APPROVE = "Approve";
            public const string REJECT = "Reject";
            public const string RESUBMIT = "ReSubmit";
            public const string DOWNLOAD_ATTACHMENT = "DownloadAttachment";
            public const string VIEW_ATTACHMENT = "ViewAttachment";
        }
    }
}

/*
 * Integer codes for a leave application's status, running from 1 to 8: applying and its outcomes,
 * then draft, cancellation and decline.
 */
namespace MivoTro.Models
{
    public static class LeaveStatus
    {
        public const int Applying = 1;
        public const int ApplicationSuccess = 2;
        public const int ApplicationError = 3;
        public const int ApplicationWarning = 4;
        public const int Draft = 5;
        public const int Cancelled = 6;
        public const int Cancelling = 7;
        public const int Declined = 8;
    }
}

/*
 * Identifies menu entries with explicit numbers from 1 to 14.
 */
namespace MivoTro.Enums
{
    public enum MenuTypeEnum
    {
        /// <summary>
        /// No member has the value 0, so default(MenuTypeEnum) matches no named entry.
        /// </summary>
        Landing = 1,

        Login = 2,

        SampleData = 3,

        Logout = 4,

        Preferences = 5,

        SecuredSampleData = 6,

        LeaveApplication = 7,

        LeaveHistory = 8,

        Payslip = 9,

        PayslipHistory = 10,

        RegisterDevice = 11,

        SelectSession = 12,

        LeaveInbox = 13,

        CancelledLeaveInbox = 14
    }
}

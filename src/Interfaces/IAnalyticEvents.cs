/*
 * Names the app events recorded for analytics: session registration, change and removal, local PIN
 * changes, leave applications and cancellations, payslip actions, page activation and inbox
 * actions.
 */
using MivoTro.Models;

namespace MivoTro.Interfaces
{
    public interface IAnalyticEvents
    {
        void RegisterSession(ISessionRegistrationInfo registrationInfo);

        void ChangeSession(string currentProvider, string previousProvider);

        void RemoveSession(string providerName);

        void LocalPinSet();

        void LocalPinRemove();

        /// <summary>
        /// isResubmit defaults to false, so a call that omits it passes false.
        /// </summary>
        void LeaveApplication(LeaveApplication leave, bool isResubmit = false);

        void LeaveCancellation(LeaveApplication leave);

        void PayslipViewRange(string viewRangeChoice);

        void PayslipDownload(int payslipId);

        void PayslipDelete(int payslipId);

        void PayslipView(int payslipId);

        void ActivatePage(string pageName);

        /// <summary>
        /// The list variants take an action name and an item count, while the details variants take
        /// only the action name.
        /// </summary>
        void InboxAppliedLeave(string actionChoice, int itemCount);

        void InboxAppliedLeaveDetails(string actionChoice);

        void InboxCancelledLeave(string actionChoice, int itemCount);

        void InboxCancelledLeaveDetails(string actionChoice);
    }
}

/*
 * Describes a named backend whose SessionModule yields the ISession that each factory below needs
 * in order to build an API bound to that session.
 */
using MivoTro.Interfaces;
using MivoTro.Models;

namespace MivoTro.ApiProviders
{
    public interface IApiProvider
    {
        string Name { get; }

        ISessionModule SessionModule { get; }

        IEmployeeApi CreateEmployeeApi(ISession session);
        
        ILeaveApi CreateLeaveApi(ISession session);
        
        IPayslipApi CreatePayslipApi(ISession session);

        ISettingsApi CreateSettingsApi(ISession session);

        /// <summary>
        /// The inbox API is generic, and two instances are built: one for InboxLeave items and one
        /// for InboxCancelledLeave items.
        /// </summary>
        IInboxApi<InboxLeave> CreateInboxLeaveApi(ISession session);

        IInboxApi<InboxCancelledLeave> CreateInboxCancelledLeaveApi(ISession session);

    }
}

/*
 * Registers API providers and hands out per-session APIs through the same six factory methods that
 * IApiProvider has.
 */
using System.Collections.Generic;

using MivoTro.ApiProviders;
using MivoTro.Models;

namespace MivoTro.Interfaces
{
    public interface IApiService
    {
        IEnumerable<string> ProviderNames { get; }

        /// <summary>
        /// The provider is given as a type argument rather than an instance, and it must implement
        /// IApiProvider.
        /// </summary>
        void RegisterProvider<TApiServiceProvider>()
            where TApiServiceProvider: IApiProvider;

        /// <summary>
        /// Looks a provider up by its name string.
        /// </summary>
        IApiProvider GetProvider(string providerName);

        IEmployeeApi CreateEmployeeApi(ISession session);
        ILeaveApi CreateLeaveApi(ISession session);
        IPayslipApi CreatePayslipApi(ISession session);
        ISettingsApi CreateSettingsApi(ISession session);
        IInboxApi<InboxLeave> CreateInboxLeaveApi(ISession session);        
        IInboxApi<InboxCancelledLeave> CreateInboxCancelledLeaveApi(ISession session);
    }
}

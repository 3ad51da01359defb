/*
 * Maps provider names to provider types and routes each API factory call to the provider named by
 * a session. Providers are registered by type: one instance is resolved from the Autofac context
 * only to read its Name, and the type is stored under that name. Each Create call looks up
 * session.Provider, resolves that type again from the context, and delegates to the matching
 * factory method on the provider.
 */
using System.Collections.Generic;
using Autofac;
using MivoTro.ApiProviders;
using MivoTro.Interfaces;
using MivoTro.Models;

namespace MivoTro.Services
{
    public class ApiService : IApiService
	{
		public IEnumerable<string> ProviderNames => _providerLut.Keys;

		private readonly IComponentContext _componentContext;

		/// <summary>
		/// Name-to-type table filled only by RegisterProvider; GetProvider and every Create method
		/// read it.
		/// </summary>
		private Dictionary<string, System.Type> _providerLut = new Dictionary<string, System.Type>();

		public ApiService(IComponentContext componentContext)
		{
			_componentContext = componentContext;
		}

		public void RegisterProvider<TApiServiceProvider>()
			where TApiServiceProvider : IApiProvider
		{
			// A resolved instance is needed because the lookup key is the provider's Name;
			// Dictionary.Add then throws if a second provider reports a name already registered.
			var provider = _componentContext.Resolve<TApiServiceProvider>();
			_providerLut.Add(provider.Name, typeof(TApiServiceProvider));
		}

		public IApiProvider GetProvider(string providerName)
		{
			// An unregistered name throws KeyNotFoundException from the indexer; the type is
			// resolved from the context on every call.
			var providerType = _providerLut[providerName];
			return (IApiProvider)_componentContext.Resolve(providerType);
		}

		public IEmployeeApi CreateEmployeeApi(ISession session)
		{
			return GetProvider(session.Provider).CreateEmployeeApi(session);
		}

		public ILeaveApi CreateLeaveApi(ISession session)
		{
			return GetProvider(session.Provider).CreateLeaveApi(session);
		}

        public IPayslipApi CreatePayslipApi(ISession session)
		{
			return GetProvider(session.Provider).CreatePayslipApi(session);
		}

		public ISettingsApi CreateSettingsApi(ISession session)
		{
			return GetProvider(session.Provider).CreateSettingsApi(session);
		}

        public IInboxApi<InboxLeave> CreateInboxLeaveApi(ISession session)
        {
            return GetProvider(session.Provider).CreateInboxLeaveApi(session);
        }
 
        public IInboxApi<InboxCancelledLeave> CreateInboxCancelledLeaveApi(ISession session)
        {
            return GetProvider(session.Provider).CreateInboxCancelledLeaveApi(session);
        }
    }
}

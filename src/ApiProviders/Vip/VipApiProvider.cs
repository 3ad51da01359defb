/*
 * Entry point of the provider. It exposes the provider name and the session module, and builds
 * each per-session API object by resolving that API's Factory delegate from the container and
 * calling it with the session. Every Create method casts the session to VipSession, so it expects
 * a session made by this provider's session module. The file also holds the access-right
 * conversion and the general response shape shared by the nested API classes.
 */
using System;
using System.Linq;
using Autofac;
using Newtonsoft.Json;
using MivoTro.Enums;
using MivoTro.Interfaces;

namespace MivoTro.ApiProviders.Vip
{
    public partial class VipApiProvider : IApiProvider
    {
        public const string ProviderName = "Vip";

        public string Name { get { return ProviderName; } }

        /// <summary>
        /// The session module is resolved on every access. The module registers it as a single
        /// instance, so each call returns the same object.
        /// </summary>
        public ISessionModule SessionModule { get { return _componentContext.Resolve<VipSessionModule>(); } }

        public readonly IComponentContext _componentContext;

        public VipApiProvider(IComponentContext componentContext)
        {
            _componentContext = componentContext;
        }

        /// <summary>
        /// The cast throws InvalidCastException for a session from another provider. Each call
        /// builds a new API object bound to that session.
        /// </summary>
        public IEmployeeApi CreateEmployeeApi(ISession session)
        {
            return _componentContext.Resolve<VipEmployeeApi.Factory>()((VipSession)session);
        }
        public ILeaveApi CreateLeaveApi(ISession session)
        {
            return _componentContext.Resolve<VipLeaveApi.Factory>()((VipSession)session);
        }
        public IPayslipApi CreatePayslipApi(ISession session)
        {
            return _componentContext.Resolve<VipPayslipApi.Factory>()((VipSession)session);
        }
        public ISettingsApi CreateSettingsApi(ISession session)
        {
            return _componentContext.Resolve<VipSettingsApi.Factory>()((VipSession)session);
        }

        public IInboxApi<Models.InboxLeave> CreateInboxLeaveApi(ISession session)
        {
            return _componentContext.Resolve<VipInboxLeaveApi.Factory>()((VipSession)session);
        }

        public IInboxApi<Models.InboxCancelledLeave> CreateInboxCancelledLeaveApi(ISession session)
        {
            return _componentContext.Resolve<VipInboxCancelLeaveApi.Factory>()((VipSession)session);
        }

        #region Helper functions

        /// <summary>
        /// Converts an access right from People to AccessRightFlags
        /// </summary>
        /// <param name="vipAccessRight"></param>
        /// <returns></returns>
        private static AccessRightFlags ConvertVipAccessRightToAccessRightFlags(VipAccessRight vipAccessRight)
        {
            // Any value other than 1 or 2 falls to the default and yields None. That includes
            // NoAccess (0) and numbers outside the enum, such as 5.
            switch (vipAccessRight)
            {
                case VipAccessRight.FullAccess:
                    return AccessRightFlags.Full;
                case VipAccessRight.ReadOnly:
                    return AccessRightFlags.Read;
                default:
                    return AccessRightFlags.None;
            }
        }
        #endregion

        #region Data Transfer Object classes
        /// <summary>
        /// Success flag and message. The settings API reads this reply, and the leave cancellation
        /// request uses it as its result type.
        /// </summary>
        private class DtoVipGeneralResponse
        {
            public bool Success { get; set; }
            public string Message { get; set; }
        }
        #endregion
    }
}

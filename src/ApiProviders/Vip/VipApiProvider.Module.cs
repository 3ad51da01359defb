/*
 * Registers the provider's types with Autofac. The provider and the session module are registered
 * as single shared instances. The per-session API classes are registered as externally owned, so
 * the container does not dispose them.
 */
using Autofac;

namespace MivoTro.ApiProviders.Vip
{
    public partial class VipApiProvider
    {
        public class Module : Autofac.Module
        {
            protected override void Load(ContainerBuilder builder)
            {
                base.Load(builder);

                builder.RegisterType<VipApiProvider>()
                       .SingleInstance();
                               
                builder.RegisterType<VipSessionModule>()
                       .SingleInstance();
                
                // Autofac creates each of these API classes through the Factory delegate declared
                // on it. The delegate takes the session, and the container fills in the other
                // constructor arguments.
                builder.RegisterType<VipEmployeeApi>()
                       .ExternallyOwned();
                builder.RegisterType<VipPayslipApi>()
                       .ExternallyOwned();
                builder.RegisterType<VipLeaveApi>()
                       .ExternallyOwned();
                builder.RegisterType<VipSettingsApi>()
                       .ExternallyOwned();

                builder.RegisterType<VipInboxLeaveApi>()
                       .ExternallyOwned();
                builder.RegisterType<VipInboxCancelLeaveApi>()
                       .ExternallyOwned();
            }
        }
    }
}

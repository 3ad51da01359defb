// Stand-in for the phone's platform project (Android's MainActivity setup): registers the platform services.
using Autofac;
using MivoTro.Interfaces;
using MivoTro.Ioc;
using MivoTro.Services;

namespace MivoTro.Phone
{
    public class Bootstrapper : SharedBootstrapper
    {
        public Bootstrapper(App application) : base(application)
        {
        }

        protected override void RegisterInitial(ContainerBuilder builder)
        {
            RegisterPlatform(builder);
        }

        /// <summary>The services this platform gives the app.</summary>
        public static void RegisterPlatform(ContainerBuilder builder)
        {
            // real services of the app
            builder.RegisterType<SqLite>().As<ISqLite>().SingleInstance();
            builder.RegisterType<PreferenceDatabase>().As<IPreferenceDatabase>().SingleInstance();
            builder.RegisterType<CryptographyService>().As<ICryptographyService>().SingleInstance();
            builder.RegisterType<Security>().As<ISecurity>().SingleInstance();
            builder.RegisterType<ImageService>().As<IImageService>().SingleInstance();

            // the device
            builder.RegisterType<PhoneDocumentService>().As<IDocumentService>().SingleInstance();
            builder.RegisterType<PlatformCapabilities>().As<IPlatformCapabilities>().SingleInstance();
            builder.RegisterType<PlatformService>().As<IPlatformService>().SingleInstance();
            builder.RegisterType<NotificationService>().As<INotificationService>().SingleInstance();
            builder.RegisterType<AnalyticService>().As<IAnalyticService>().As<IFirebaseAnalyticService>().SingleInstance();
            builder.RegisterType<BiometricsService>().As<IBiometricsService>().SingleInstance();
            builder.RegisterType<CameraService>().As<ICameraService>().SingleInstance();
            builder.RegisterType<DocumentSelector>().As<IDocumentSelector>().SingleInstance();
        }
    }
}

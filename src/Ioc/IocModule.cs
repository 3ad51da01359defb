/*
 * Registers the application's services, view models and views with Autofac. Services and the two
 * shell pairs (master-detail and menu) are single instances shared by every resolve. The other
 * view models and views are built anew on each resolve and marked externally owned, so the
 * container does not dispose them. SharedBootstrapper registers this module and then pairs the
 * same view model and view types in its view factory.
 */
namespace MivoTro.Ioc
{
	using Autofac;
	using Interfaces;
	using Services;
	using ViewFactory;
	using ViewModels;
	using Views;

	public class IocModule : global::Autofac.Module
	{
		/// <summary>
		/// Autofac calls this when the module is added to a builder. If a service is registered
		/// more than once, the last registration becomes the default.
		/// </summary>
		protected override void Load(ContainerBuilder builder)
		{
			// Property injection with circular dependencies allowed lets the store receive
			// properties from services that themselves depend on it. Autofac sets these properties
			// after the instances exist, so they are not yet filled inside the constructor.
			builder.RegisterType<ConfigurationStore>()
				.As<IConfigurationStore>()
				.SingleInstance()
				.PropertiesAutowired(PropertyWiringOptions.AllowCircularDependencies);

			builder.RegisterType<LocalDataStore>().As<IDataStore>().SingleInstance();

			builder.RegisterType<PreferenceDataStore>()
				.As<IPreferencesDataStore>()
				.SingleInstance();

			builder.RegisterType<SimpleViewFactory>().As<IViewFactory>().SingleInstance();
			builder.RegisterType<LandingPageService>().As<ILandingPageService>().SingleInstance();

			builder.RegisterType<LeaveService>().As<ILeaveService>().SingleInstance();
			builder.RegisterType<InboxLeaveService>().As<IInboxLeaveService>().SingleInstance();
			builder.RegisterType<InboxCancelledLeaveService>().As<IInboxCancelledLeaveService>().SingleInstance();
			builder.RegisterType<CalendarService>().As<ICalendarService>().SingleInstance();
			builder.RegisterType<PayslipService>().As<IPayslipService>().SingleInstance();
			builder.RegisterType<EmployeeService>().As<IEmployeeService>().SingleInstance();
			builder.RegisterType<SettingService>().As<ISettingService>().SingleInstance();
			builder.RegisterType<LocalPinService>().As<ILocalPinService>().SingleInstance();
			builder.RegisterType<AnalyticEvents>().As<IAnalyticEvents>().SingleInstance();

			// One singleton backs both interfaces, so INavigationCoordinator and IToolbarManager
			// resolve to the same object. The bootstrapper relies on this when it applies the
			// connection indicator to the toolbar manager after navigating.
			builder
				.RegisterType<MasterDetailNavigationCoordinator>()
				.As<INavigationCoordinator>()
				.As<IToolbarManager>()
				.SingleInstance();

			builder.RegisterType<SessionService>().As<ISessionService>().SingleInstance();

			builder.RegisterType<ServerConnectionStatusService>().As<IServerConnectionStatusService>().SingleInstance();
			builder.RegisterType<ApiService>().As<IApiService>().SingleInstance();
			// Adds the registrations declared by the provider's nested module to this same
			// builder.
			builder.RegisterModule<ApiProviders.Vip.VipApiProvider.Module>();

			// The shell view models are singletons whose public settable properties are filled
			// from the container after construction. A property whose type is not registered keeps
			// its default value.
			builder.RegisterType<MasterDetailViewModel>().SingleInstance().PropertiesAutowired();
			builder.RegisterType<MenuViewModel>().SingleInstance().PropertiesAutowired();

			//view models
			builder.RegisterType<IntroViewModel>().ExternallyOwned().PropertiesAutowired();
			builder.RegisterType<MyDetailsViewModel>().ExternallyOwned().PropertiesAutowired();
			builder.RegisterType<LeaveDetailsViewModel>().ExternallyOwned().PropertiesAutowired();
			builder.RegisterType<SessionViewModel>().ExternallyOwned().PropertiesAutowired();
			builder.RegisterType<QRCodeScannerViewModel>().ExternallyOwned().PropertiesAutowired();
			builder.RegisterType<RegisterDeviceViewModel>().ExternallyOwned().PropertiesAutowired();
			builder.RegisterType<LeaveApplicationViewModel>().ExternallyOwned().PropertiesAutowired();
			builder.RegisterType<LeaveHistoryViewModel>().ExternallyOwned().PropertiesAutowired();
			builder.RegisterType<InboxLeaveViewModel>().ExternallyOwned().PropertiesAutowired();
			builder.RegisterType<InboxCancelledLeaveViewModel>().ExternallyOwned().PropertiesAutowired();
			builder.RegisterType<InboxLeaveDetailsViewModel>().ExternallyOwned().PropertiesAutowired();
			builder.RegisterType<InboxCancelledLeaveDetailsViewModel>().ExternallyOwned().PropertiesAutowired();
			builder.RegisterType<PayslipHistoryViewModel>().ExternallyOwned().PropertiesAutowired();
			builder.RegisterType<PreferenceViewModel>().ExternallyOwned().PropertiesAutowired();
			builder.RegisterType<PdfPasswordViewModel>().ExternallyOwned().PropertiesAutowired();
			builder.RegisterType<LocalPinSettingViewModel>().ExternallyOwned().PropertiesAutowired();
			builder.RegisterType<SessionValidationViewModel>().ExternallyOwned().PropertiesAutowired();
			builder.RegisterType<LegalUpdatesViewModel>().ExternallyOwned().PropertiesAutowired();
			builder.RegisterType<GeneralWebViewModel>().ExternallyOwned().PropertiesAutowired();
			builder.RegisterType<ServerConnectionStatusViewModel>().ExternallyOwned().PropertiesAutowired();
			builder.RegisterType<HelpIntroViewModel>().ExternallyOwned().PropertiesAutowired();

			// Singletons, so the bootstrapper's cast of the resolved master-detail page and its
			// Master assignment act on the one shared instance.
			builder.RegisterType<MasterDetailView>().SingleInstance();
			builder.RegisterType<MenuView>().SingleInstance();

			//main and or pages
			builder.RegisterType<IntroView>().ExternallyOwned();
			builder.RegisterType<MyDetailsView>().ExternallyOwned();
			builder.RegisterType<SessionView>().ExternallyOwned();
			builder.RegisterType<QRCodeScannerView>().ExternallyOwned();
			builder.RegisterType<RegisterDeviceView>().ExternallyOwned();
			builder.RegisterType<LeaveApplicationView>().ExternallyOwned();
			builder.RegisterType<LeaveHistoryView>().ExternallyOwned();
			builder.RegisterType<InboxLeaveView>().ExternallyOwned();
			builder.RegisterType<InboxCancelledLeaveView>().ExternallyOwned();
			builder.RegisterType<InboxLeaveDetailsView>().ExternallyOwned();
			builder.RegisterType<InboxCancelledLeaveDetailsView>().ExternallyOwned();
			builder.RegisterType<LeaveDetailsView>().ExternallyOwned();
			builder.RegisterType<PayslipHistoryView>().ExternallyOwned();
			builder.RegisterType<PreferencesView>().ExternallyOwned();
			builder.RegisterType<PdfPasswordView>().ExternallyOwned();
			builder.RegisterType<LocalPinSettingView>().ExternallyOwned();
			builder.RegisterType<SessionValidationView>().ExternallyOwned();
			builder.RegisterType<LegalUpdatesView>().ExternallyOwned();
			builder.RegisterType<GeneralWebView>().ExternallyOwned();
			builder.RegisterType<ServerConnectionStatusToolbarItemView>().ExternallyOwned();
			builder.RegisterType<HelpIntroView>().ExternallyOwned();
		}
	}
}

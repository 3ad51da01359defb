/*
 * Builds the Autofac container and starts the app. Run takes subclass registrations through
 * RegisterInitial, then adds IocModule and builds the container. It then pairs view models with
 * views in the view factory, registers the API provider, calls the final hooks and hands off to
 * RunApplication. RunApplication eagerly creates the main services and prepares local storage and
 * the master-detail shell. It then restores the last session or shows the landing page, and only
 * after that sets the application's main page.
 */
namespace MivoTro.Ioc
{
	using System;
	using ApiProviders.Vip;
	using Autofac;
	using EventArguments;
	using ExtensionMethods;
	using Interfaces;
	using ViewFactory;
	using ViewModels;
	using Views;
	using Xamarin.Forms;

	public abstract class SharedBootstrapper
	{
		private readonly App _application;

		/// <summary>
		/// The application is kept only so RunApplication can set its MainPage at the end.
		/// </summary>
		protected SharedBootstrapper(App application)
		{
			_application = application;
		}

		/// <summary>
		/// Null until Run builds it; every later step in Run resolves from it.
		/// </summary>
		public IContainer Container { get; set; }

		public void Run()
		{
			//initiating autofac builder
			var builder = new ContainerBuilder();
			// Subclass registrations come before the module's. For a service registered in both,
			// the module's later registration becomes the default.
			RegisterInitial(builder);
			builder.RegisterModule<IocModule>(); //register generic module

			//build container
			Container = builder.Build();

			//register views etc
			var viewFactory = Container.Resolve<IViewFactory>();
			RegisterViewFactory(viewFactory);

			var api = Container.Resolve<IApiService>();
			RegisterApiProviders(api);

			RegisterFinalShared(builder);
			RegisterFinal(builder);

			//run application
			RunApplication();
		}

		protected void RegisterFinalShared(ContainerBuilder builder)
		{
		}

		protected virtual void RegisterInitial(ContainerBuilder builder)
		{
		}

		//called after everything else registered
		protected virtual void RegisterFinal(ContainerBuilder builder)
		{
		}

		/// <summary>
		/// VipApiProvider is the only provider registered with the API service.
		/// </summary>
		protected void RegisterApiProviders(IApiService apiService)
		{
			apiService.RegisterProvider<VipApiProvider>();
		}

		/// <summary>
		/// Each call maps a view model type to the view type that displays it. Both types of every
		/// pair are also registered in IocModule.
		/// </summary>
		protected void RegisterViewFactory(IViewFactory viewFactory)
		{
			//pages
			viewFactory.RegisterPage<MasterDetailViewModel, MasterDetailView>();
			viewFactory.RegisterPage<MenuViewModel, MenuView>();

			//viewModel resolving
			viewFactory.RegisterPage<IntroViewModel, IntroView>();
			viewFactory.RegisterPage<MyDetailsViewModel, MyDetailsView>();
			viewFactory.RegisterPage<SessionViewModel, SessionView>();
			viewFactory.RegisterPage<QRCodeScannerViewModel, QRCodeScannerView>();
			viewFactory.RegisterPage<RegisterDeviceViewModel, RegisterDeviceView>();
			viewFactory.RegisterPage<LeaveApplicationViewModel, LeaveApplicationView>();
			viewFactory.RegisterPage<LeaveHistoryViewModel, LeaveHistoryView>();
			viewFactory.RegisterPage<InboxLeaveViewModel, InboxLeaveView>();
			viewFactory.RegisterPage<InboxCancelledLeaveViewModel, InboxCancelledLeaveView>();
			viewFactory.RegisterPage<InboxLeaveDetailsViewModel, InboxLeaveDetailsView>();
			viewFactory.RegisterPage<InboxCancelledLeaveDetailsViewModel, InboxCancelledLeaveDetailsView>();
			viewFactory.RegisterPage<LeaveDetailsViewModel, LeaveDetailsView>();
			viewFactory.RegisterPage<PayslipHistoryViewModel, PayslipHistoryView>();
			viewFactory.RegisterPage<PreferenceViewModel, PreferencesView>();
			viewFactory.RegisterPage<PdfPasswordViewModel, PdfPasswordView>();
			viewFactory.RegisterPage<LocalPinSettingViewModel, LocalPinSettingView>();
			viewFactory.RegisterPage<SessionValidationViewModel, SessionValidationView>();
			viewFactory.RegisterPage<LegalUpdatesViewModel, LegalUpdatesView>();
			viewFactory.RegisterPage<GeneralWebViewModel, GeneralWebView>();
			viewFactory.RegisterPage<HelpIntroViewModel, HelpIntroView>();

			//reusable views
			viewFactory.RegisterView<ServerConnectionStatusViewModel, ServerConnectionStatusToolbarItemView>();
		}

		/// <summary>
		/// Because this is async void, Run returns at the first await that does not complete
		/// synchronously, and exceptions after that point do not reach Run's caller. MainPage is
		/// assigned only once the session or landing-page navigation has been awaited.
		/// </summary>
		private async void RunApplication()
		{
			var provider = Container.Resolve<IDataStore>();
			var analytic = Container.Resolve<IAnalyticEvents>();
			var viewFactory = Container.Resolve<IViewFactory>();
			var toolbarManager = Container.Resolve<IToolbarManager>();
			var session = Container.Resolve<ISessionService>();
			var landingPageService = Container.Resolve<ILandingPageService>();
			var navCoordinator = Container.Resolve<INavigationCoordinator>();
			var serverConnectionStatusService = Container.Resolve<IServerConnectionStatusService>();

			// The results are discarded; resolving these singletons here makes the container
			// construct them now, before any page is shown.
			Container.Resolve<INotificationService>();
			Container.Resolve<ILeaveService>();
			Container.Resolve<IInboxLeaveService>();
			Container.Resolve<IInboxCancelledLeaveService>();
			Container.Resolve<IPayslipService>();
			Container.Resolve<IEmployeeService>();
			Container.Resolve<ICalendarService>();

			// Local tables are created before the shell is resolved and before any session is
			// restored.
			provider.CreateLocalTables();

			var menu = viewFactory.ResolvePage<MenuViewModel>();
			menu.Title = "Menu"; /* Menu item name - for internal usage */

			var masterDetailView = (MasterDetailView)viewFactory.ResolvePage<MasterDetailViewModel>();

			masterDetailView.Master = menu;
			masterDetailView.Title = "Main"; /* Menu title name for windows phone 8 */

			// The handler is attached before the session is restored, so a SessionChanged raised
			// during LoginSession is also logged. Only changes that leave a current session are
			// reported. With no previous session, null goes to NullToEmpty.
			session.SessionChanged += (s, e) =>
			{
				if (e.CurrentSession != null)
					analytic.ChangeSession(e.CurrentSession.Provider, (e.PreviousSession?.Provider).NullToEmpty());
			};

			// With a stored id, the app navigates to the session page and logs that session in.
			// With a null or empty id, it goes to the landing page instead.
			var sessionId = session.GetLastActiveSessionId();

			if (sessionId.NotNullNorEmpty())
			{
				var sessionContentPage = await navCoordinator.SetAsync<SessionViewModel>();
				await sessionContentPage.LoginSession(sessionId);
			}
			else
			{
				await landingPageService.NavigateToLandingPageAsync();
			}

			// toolbarManager is the same singleton as navCoordinator, so the indicator is applied
			// to the coordinator that just navigated.
			serverConnectionStatusService.ApplyIndicatorTo(toolbarManager);

			// Set last, after the session login or landing-page navigation above has been awaited.
			_application.MainPage = masterDetailView;
		}
	}
}

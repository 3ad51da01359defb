/*
 * Picks the first screen after the intro. Signing in goes to the help intro when the data store
 * counts no sessions, and to the session screen otherwise. Every push goes through the navigation
 * coordinator, wrapped in the base class's GuardExceptionAsync.
 */
using Autofac;
using MivoTro.Interfaces;
using MivoTro.ViewFactory;
using System.Windows.Input;
using Xamarin.Forms;

namespace MivoTro.ViewModels
{
    public class IntroViewModel : BaseViewModel, IViewModel
    {
        private readonly IDataStore _datastore;
        private readonly IComponentContext _componentContext;

        public override bool HideToolbar => true;

        public ICommand SignInCommand { get; protected set; }

        public IntroViewModel(IConfigurationStore configurationStore,
            INavigationCoordinator navigationCoordinator,
            IDataStore datastore,
            IComponentContext componentContext) : base(configurationStore, navigationCoordinator)
        {
            _datastore = datastore;
            _componentContext = componentContext;
            // SignIn is async void, so executing the command returns before navigation finishes.
            SignInCommand = new Command(SignIn);
        }

        private async void SignIn()
        {
            await GuardExceptionAsync(async () =>
            {
                // A count of 0 opens the help intro; a count of 3 opens sessions.
                if (_datastore.GetAllSessionCount() <= 0)
                {
                    // Resolved here rather than by PushAsync so the toolbar flag is set before the
                    // push.
                    var vm = _componentContext.Resolve<HelpIntroViewModel>();
                    vm.SetHideToolbar(true);
                    await NavigationCoordinator.PushAsync<HelpIntroViewModel>(vm);
                }
                else
                {
                    await NavigationCoordinator.PushAsync<SessionViewModel>();
                }
            });
        }

        public void NavigatingTo(object stateObject)
        {
        }

        public void NavigatedTo(object stateObject)
        {
        }

        public string GetTitle()
        {
            return Title;
        }

        public void Init()
        {
            
        }
    }
}

/*
 * Declares navigation driven by view models: pop, modal pop, pop to root and back-stack clearing,
 * plus Set, Swap, Push and PushModal. Each of these comes in three overloads, taking a state
 * object, nothing, or an existing view model of the requested type, and each returns a view model
 * task. Set overloads default to no animation and Swap defaults to animated, while Push and
 * PushModal take no animation flag.
 */
using System.Threading.Tasks;
using MivoTro.Enums;

namespace MivoTro.ViewFactory
{
    public interface INavigationCoordinator
    {
        IViewModel ActiveViewModel { get; }

        Task<IViewModel> PopAsync ();

        Task<IViewModel> PopModalAsync ();

        Task PopToRootAsync(bool animated = true);

        void ClearBackStack ();

        void RemoveLoginPageFromStack ();

        Task<TViewModel> SetAsync<TViewModel>(object stateObject, bool animated = false)
            where TViewModel : class, IViewModel;

        Task<TViewModel> SetAsync<TViewModel>(bool animated = false)
            where TViewModel : class, IViewModel;

        Task<TViewModel> SetAsync<TViewModel>(TViewModel viewModel, bool animated = false)
            where TViewModel : class, IViewModel;

        Task<TViewModel> SwapAsync<TViewModel>(object stateObject, bool animated = true)
            where TViewModel : class, IViewModel;

        Task<TViewModel> SwapAsync<TViewModel>(bool animated = true)
            where TViewModel : class, IViewModel;

        Task<TViewModel> SwapAsync<TViewModel>(TViewModel viewModel, bool animated = true)
            where TViewModel : class, IViewModel;

        /// <summary>
        /// IViewModel declares NavigatingTo and NavigatedTo, each taking an object state, which
        /// matches the stateObject parameter here.
        /// </summary>
        Task<TViewModel> PushAsync<TViewModel>(object stateObject)
            where TViewModel : class, IViewModel;

        Task<TViewModel> PushAsync<TViewModel>()
            where TViewModel : class, IViewModel;

        Task<TViewModel> PushAsync<TViewModel>(TViewModel viewModel)
            where TViewModel : class, IViewModel;

        Task<TViewModel> PushModalAsync<TViewModel>(object stateObject)
            where TViewModel : class, IViewModel;

        Task<TViewModel> PushModalAsync<TViewModel>()
            where TViewModel : class, IViewModel;

        Task<TViewModel> PushModalAsync<TViewModel>(TViewModel viewModel)
            where TViewModel : class, IViewModel;
    }
}

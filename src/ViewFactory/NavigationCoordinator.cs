/*
 * Drives page navigation on a lazily created NavigationPage, building pages and view models
 * through IViewFactory. Push, modal push, set, swap and pop each take the process-wide
 * NavigationLock first, and return null without navigating if it is already held. An exception
 * inside releases the lock and is swallowed, which also gives null. New view models get
 * NavigatingTo before their page is shown and NavigatedTo afterwards. Pages leaving the stack go
 * through DisposePage, which disposes the page and any auto-dispose view model and detaches them.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MivoTro.ViewFactory
{
    public class NavigationCoordinator : INavigationCoordinator
    {
        /// <summary>
        /// Lazy, so the NavigationPage is only created on the first navigation or the first read of
        /// ActiveViewModel.
        /// </summary>
        private readonly Lazy<NavigationPage> _navigation;
        private readonly IViewFactory _viewFactory;

        /// <summary>
        /// Null when there is no current page or when its binding context is not an IViewModel.
        /// </summary>
        public IViewModel ActiveViewModel => _navigation.Value.CurrentPage?.BindingContext as IViewModel;

        public NavigationCoordinator(Lazy<NavigationPage> navigation, IViewFactory viewFactory)
        {
            _navigation = navigation;
            _viewFactory = viewFactory;
        }

        public void ClearBackStack()
        {
            var nav = _navigation.Value.Navigation;
            // Snapshotted with ToList because RemovePage changes the stack being enumerated; this
            // runs without taking NavigationLock.
            foreach(var page in nav.NavigationStack.Where(p => p != _navigation.Value.CurrentPage).ToList())
            {
                nav.RemovePage(page);
                DisposePage(page);
            }
        }

        public void RemoveLoginPageFromStack()
        {
            var view = _navigation.Value;
        }

        public async Task<IViewModel> PopAsync()
        {
            try
            {
                if(NavigationLock.ObtainLock("PopupAsync"))
                {
                    var page = await _navigation.Value.Navigation.PopAsync();
                    NavigationLock.ReleaseLock();
                    // The lock is released before the popped page is disposed; a null popped page
                    // gives null.
                    return page == null ? null : DisposePage(page) as IViewModel;
                }
            }
            catch(Exception)
            {
                NavigationLock.ReleaseLock();
            }
            return null;
        }

        public async Task<IViewModel> PopModalAsync()
        {
            try
            {
                if(NavigationLock.ObtainLock("PopupModalAsync"))
                {
                    var page = await _navigation.Value.Navigation.PopModalAsync();
                    NavigationLock.ReleaseLock();
                    return DisposePage(page) as IViewModel;
                }
            }
            catch(Exception)
            {
                NavigationLock.ReleaseLock();
            }
            return null;
        }

        public async Task PopToRootAsync(bool animated = true)
        {
            // The stack is copied before popping so the removed pages can still be disposed
            // afterwards. The loop stops above index 0 and leaves the root alive: for [A,B,C] it
            // disposes C, then B. Takes no NavigationLock.
            var pages = _navigation.Value.Navigation.NavigationStack.ToArray();
            await _navigation.Value.PopToRootAsync(animated);
            for(var i = pages.Count() - 1; i > 0; i--)
            {
                DisposePage(pages[i]);
            }
        }

        /// <summary>
        /// The lockId strings passed by these overloads only label the lock holder in
        /// NavigationLock.LockedBy.
        /// </summary>
        public async Task<TViewModel> SetAsync<TViewModel>(object stateObject, bool animated = false) where TViewModel : class, IViewModel
        {
            return await SetAsync<TViewModel>("SetAsyncStateObject", null, stateObject, animated);
        }

        public async Task<TViewModel> SetAsync<TViewModel>(bool animated = false) where TViewModel : class, IViewModel
        {
            return await SetAsync<TViewModel>("SetAsync", null, null, animated);
        }

        /// <summary>
        /// Passing an existing view model makes the factory reuse it; the other overloads pass null
        /// and let the factory create one.
        /// </summary>
        public async Task<TViewModel> SetAsync<TViewModel>(TViewModel viewModel, bool animated = false) where TViewModel : class, IViewModel
        {
            return await SetAsync("SetAsyncViewModel", viewModel, null, animated);
        }

        public async Task<TViewModel> SwapAsync<TViewModel>(object stateObject, bool animated = true) where TViewModel : class, IViewModel
        {
            return await SwapAsync<TViewModel>("SwapAsyncStateObject", null, stateObject, animated);
        }

        public async Task<TViewModel> SwapAsync<TViewModel>(bool animated = true) where TViewModel : class, IViewModel
        {
            return await SwapAsync<TViewModel>("SwapAsync", null, null, animated);
        }

        public async Task<TViewModel> SwapAsync<TViewModel>(TViewModel viewModel, bool animated = true) where TViewModel : class, IViewModel
        {
            return await SwapAsync("SwapAsyncViewModel", viewModel, null, animated);
        }

        public async Task<TViewModel> PushAsync<TViewModel>(object stateObject) where TViewModel : class, IViewModel
        {
            return await PushAsync<TViewModel>("PushAsyncStateObject", null, stateObject);
        }

        public async Task<TViewModel> PushAsync<TViewModel>() where TViewModel : class, IViewModel
        {
            return await PushAsync<TViewModel>("PushAsync", null, null);
        }

        public async Task<TViewModel> PushAsync<TViewModel>(TViewModel viewModel) where TViewModel : class, IViewModel
        {
            return await PushAsync("PushAsyncViewModel", viewModel, null);
        }

        public async Task<TViewModel> PushModalAsync<TViewModel>(object stateObject) where TViewModel : class, IViewModel
        {
            return await PushModalAsync<TViewModel>("PushModalAsyncStateObject", null, stateObject);
        }
        public async Task<TViewModel> PushModalAsync<TViewModel>() where TViewModel : class, IViewModel
        {
            return await PushModalAsync<TViewModel>("PushModalAsync", null, null);
        }

        public async Task<TViewModel> PushModalAsync<TViewModel>(TViewModel viewModel) where TViewModel : class, IViewModel
        {
            return await PushModalAsync("PushModalAsyncViewModel", viewModel, null);
        }

        // ***************************************PRIVATE METHODS**************************************************

        private async Task<TViewModel> SetAsync<TViewModel>(string lockId, TViewModel viewModel, object stateObject, bool animated) where TViewModel : class, IViewModel
        {
            try
            {
                if(NavigationLock.ObtainLock(lockId))
                {
                    // ResolvePage takes the view model by ref, so a null one is replaced by the
                    // instance the factory creates, and that instance is what gets returned.
                    var view = _viewFactory.ResolvePage(ref viewModel);
                    viewModel?.NavigatingTo(stateObject);
                    var nav = _navigation.Value.Navigation;
                    // The snapshot is taken before the push, so the loop below removes every older
                    // page but not the new one, which leaves the new page as the root.
                    var pages = nav.NavigationStack.ToArray();
                    await nav.PushAsync(view, animated);
                    foreach(var page in pages)
                    {
                        nav.RemovePage(page);
                        DisposePage(page);
                    }
                    viewModel?.NavigatedTo(stateObject);
                    NavigationLock.ReleaseLock();
                    return viewModel;
                }
            }
            catch(Exception)
            {
                // Any exception from resolving, the view model hooks or navigation ends here, so
                // the caller sees null rather than the exception.
                NavigationLock.ReleaseLock();
            }
            return null;
            
        }

        private async Task<TViewModel> SwapAsync<TViewModel>(string lockId, TViewModel viewModel, object stateObject, bool animated) where TViewModel : class, IViewModel
        {
            try
            {
                if(NavigationLock.ObtainLock(lockId))
                {
                    var view = _viewFactory.ResolvePage(ref viewModel);
                    viewModel?.NavigatingTo(stateObject);
                    var nav = _navigation.Value.Navigation;
                    var oldPage = _navigation.Value.CurrentPage;
                    // On Android with more than one page, the old page is popped before the new
                    // one is pushed. Otherwise the new page is pushed first and the old one is
                    // removed from beneath it. In both paths oldPage leaves the stack and is
                    // disposed after the lock is released.
                    if(Device.RuntimePlatform == Device.Android && nav.NavigationStack.Count > 1)
                    {
                        await nav.PopAsync();
                        await nav.PushAsync(view, animated);
                    }
                    else
                    {
                        await nav.PushAsync(view, animated);
                        nav.RemovePage(oldPage);
                    }
                    viewModel?.NavigatedTo(stateObject);
                    NavigationLock.ReleaseLock();
                    DisposePage(oldPage);
                    return viewModel;
                }
            }
            catch(Exception)
            {
                NavigationLock.ReleaseLock();
            }
            return null;
        }

        /// <summary>
        /// Adds the page on top and keeps the earlier pages on the stack.
        /// </summary>
        private async Task<TViewModel> PushAsync<TViewModel>(string lockId, TViewModel viewModel, object stateObject) where TViewModel : class, IViewModel
        {
            try
            {
                if(NavigationLock.ObtainLock(lockId))
                {
                    var view = _viewFactory.ResolvePage(ref viewModel);
                    viewModel?.NavigatingTo(stateObject);
                    // Takes no animated flag and uses the navigation's default for PushAsync.
                    await _navigation.Value.Navigation.PushAsync(view);
                    viewModel?.NavigatedTo(stateObject);
                    NavigationLock.ReleaseLock();
                    return viewModel;
                }
            }
            catch(Exception)
            {
                NavigationLock.ReleaseLock();
            }
            return null;
        }

        private async Task<TViewModel> PushModalAsync<TViewModel>(string lockId, TViewModel viewModel, object stateObject) where TViewModel : class, IViewModel
        {
            try
            {
                if(NavigationLock.ObtainLock(lockId))
                {
                    var view = _viewFactory.ResolvePage(ref viewModel);
                    viewModel?.NavigatingTo(stateObject);
                    // Modal pages go on the modal stack, which PopModalAsync later pops;
                    // ClearBackStack and SetAsync work on NavigationStack and do not remove them.
                    await _navigation.Value.Navigation.PushModalAsync(view);
                    viewModel?.NavigatedTo(stateObject);
                    NavigationLock.ReleaseLock();
                    return viewModel;
                }
            }
            catch(Exception)
            {
                NavigationLock.ReleaseLock();
            }
            return null;
        }

        /// <summary>
        /// Disposes the page if it implements IDisposable, and the view model only if it is an
        /// IAutoDisposeViewModel, then clears BindingContext. It returns the former binding context
        /// so pop callers can hand the view model back.
        /// </summary>
        private object DisposePage(Page page)
        {
            var viewModel = page.BindingContext;
            (page as IDisposable)?.Dispose();
            (viewModel as IAutoDisposeViewModel)?.Dispose();
            page.BindingContext = null;            
            return viewModel;
        }
    }
}

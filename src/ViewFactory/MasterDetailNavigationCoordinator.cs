/*
 * Drives page navigation inside a master-detail shell and keeps its right-hand toolbar items. The
 * public Set, Swap, Push and PushModal overloads all forward to private workers that share one
 * sequence: take the NavigationLock, resolve the page and view model through the view factory,
 * call NavigatingTo, close the flyout, change the detail or its stack, report the page to
 * analytics, call NavigatedTo and release the lock. Pages that leave the stack go through
 * DisposePage, which detaches and disposes them. Toolbar items live in a lookup that outlasts each
 * navigation page, so CreateNavigationPage can copy them onto every new bar.
 */
using Autofac;
using MivoTro.Core;
using MivoTro.Interfaces;
using MivoTro.ViewModels;
using MivoTro.Views;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MivoTro.ViewFactory
{
    public class MasterDetailNavigationCoordinator : INavigationCoordinator, IToolbarManager
    {
        private readonly MasterDetailView _masterDetailPage;
        private readonly IComponentContext _componentContext;
        private readonly IViewFactory _viewFactory;
        private readonly IAnalyticEvents _analytic;
        private CustomNavigationView _customNavPage;

        /// <summary>
        /// Maps each toolbar item object to the View resolved for it. Because it is kept apart from
        /// any navigation page, the items survive when SetAsync replaces the whole detail.
        /// </summary>
        private readonly Dictionary<object, View> _rightItemLut = new Dictionary<object, View>();

        public MasterDetailNavigationCoordinator(MasterDetailView masterDetailPage, IComponentContext componentContext, IViewFactory viewFactory, IAnalyticEvents analytic)
        {
            _masterDetailPage = masterDetailPage;
            _componentContext = componentContext;
            _viewFactory = viewFactory;
            _analytic = analytic;
        }

        /// <summary>
        /// Reads the binding context of the page the user sees: the top page when the detail is a
        /// NavigationPage, otherwise the detail page itself.
        /// </summary>
        public IViewModel ActiveViewModel
        {
            get
            {
                var navPage = _masterDetailPage.Detail as NavigationPage;
                if (navPage != null)
                {
                    return navPage.CurrentPage?.BindingContext as IViewModel;
                }
                return _masterDetailPage.Detail.BindingContext as IViewModel;
            }
        }

        /// <summary>
        /// Pops the top page without animation, then disposes it and returns its former binding
        /// context as an IViewModel, or null if it is not one. Null is also returned when the lock
        /// is held, the detail has no stack, or the pop throws, and every exit releases the lock it
        /// took.
        /// </summary>
        public async Task<IViewModel> PopAsync()
        {
            try
            {
                if (!NavigationLock.ObtainLock("PopupAsync"))
                    return null;

                var navigation = _masterDetailPage.Detail as NavigationPage;
                if (navigation != null)
                {
                    var oldPage = await navigation.Navigation.PopAsync(false);
                    NavigationLock.ReleaseLock();

                    // PopAsync can return null when nothing is popped; that case skips
                    // DisposePage, which would otherwise read BindingContext from a null page.
                    return oldPage == null ? null : DisposePage(oldPage) as IViewModel;
                }
                NavigationLock.ReleaseLock();
            }
            catch (Exception)
            {
                NavigationLock.ReleaseLock();
            }

            return null;
        }

        /// <summary>
        /// Works like PopAsync but removes the top modal page. It shares the "PopupAsync" lock id
        /// with PopAsync.
        /// </summary>
        public async Task<IViewModel> PopModalAsync()
        {
            try
            {
                if (!NavigationLock.ObtainLock("PopupAsync"))
                    return null;

                var navigation = _masterDetailPage.Detail as NavigationPage;
                if (navigation != null)
                {
                    var oldPage = await navigation.Navigation.PopModalAsync(false);
                    NavigationLock.ReleaseLock();

                    return DisposePage(oldPage) as IViewModel;
                }
                NavigationLock.ReleaseLock();
            }
            catch (Exception)
            {
                NavigationLock.ReleaseLock();
            }

            return null;
        }

        public async Task PopToRootAsync(bool animated = true)
        {
            var navigation = _masterDetailPage.Detail as NavigationPage;
            if (navigation != null)
            {
                // The stack is copied before popping because afterwards only the root is left in
                // it, and the removed pages are still needed for disposal.
                var oldPages = navigation.Navigation.NavigationStack.ToArray();

                await navigation.PopToRootAsync(animated);

                // dispose of all pages on stack, except the first
                for (var i = oldPages.Count() - 1; i > 0; i--)
                {
                    // Walks the copy from the top down to index 1, so the root at index 0 is kept.
                    // For a stack [A, B, C] this disposes C, then B.
                    DisposePage(oldPages[i]);
                }                        
            }
        }

        /// <summary>
        /// Drops every page under the current one so that going back is no longer possible.
        /// </summary>
        public void ClearBackStack()
        {
            var navigation = _masterDetailPage.Detail as NavigationPage;
            if (navigation != null)
            {
                // ToArray copies the list before the loop runs RemovePage, so the filter is never
                // enumerated over a stack that is changing. For [A, B, C] with C current, A and B
                // are removed and disposed.
                var oldPages = navigation.Navigation.NavigationStack.Where(page => page != navigation.CurrentPage).ToArray();

                foreach (var oldPage in oldPages)
                {
                    navigation.Navigation.RemovePage(oldPage);
                    DisposePage(oldPage);
                }
            }
        }

        public void RemoveLoginPageFromStack()
        {
            // no login page is kept on the master-detail stack: SetAsync replaces the detail page
        }

        /// <summary>
        /// Each public overload passes its own lock id to the matching private worker, along with
        /// either a ready view model or a state object for NavigatingTo and NavigatedTo; a
        /// parameterless overload passes neither.
        /// </summary>
        public async Task<TViewModel> SetAsync<TViewModel>(object stateObject, bool animated = false) where TViewModel : class, IViewModel
        {
            return await SetAsync<TViewModel>("SetAsyncStateObject", null, stateObject, animated);
        }

        public async Task<TViewModel> SetAsync<TViewModel>(bool animated = false) where TViewModel : class, IViewModel
        {
            return await SetAsync<TViewModel>("SetAsync", null, null, animated);
        }

        public async Task<TViewModel> SetAsync<TViewModel>(TViewModel viewModel, bool animated = false) where TViewModel : class, IViewModel
        {
            return await SetAsync<TViewModel>("SetAsyncViewModel", viewModel, null, animated);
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
            return await SwapAsync<TViewModel>("SwapAsyncViewModel", viewModel, null, animated);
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
            return await PushAsync<TViewModel>("PushAsyncViewModel", viewModel, null);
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
            return await PushModalAsync<TViewModel>("PushModalAsyncViewModel", viewModel, null);
        }

        /// <summary>
        /// Yields the toolbar item objects, not the Views resolved for them.
        /// </summary>
        public IEnumerable RightItems => _rightItemLut.Keys;

        /// <summary>
        /// Without a navigation page yet, the View is only stored; CreateNavigationPage adds it to
        /// the bar later. Dictionary.Add throws on a duplicate item before the bar is touched.
        /// </summary>
        public void AddItemOnRight(object toolbarItem)
        {
            var view = _viewFactory.ResolveView(toolbarItem);
            _rightItemLut.Add(toolbarItem, view);

            _customNavPage?.BarRightItems.Add(view);
        }

        public void RemoveItemOnRight(object toolbarItem)
        {
            View viewLoaded;
            // An unknown item is ignored.
            if (_rightItemLut.TryGetValue(toolbarItem, out viewLoaded))
            {
                _rightItemLut.Remove(toolbarItem);
                viewLoaded.BindingContext = null; // let the binding do the work
                _customNavPage?.BarRightItems.Remove(viewLoaded);
            }
        }

        /// <summary>
        /// Shows the navigation bar unless the view model asks to hide it. A page with no view
        /// model always gets a bar.
        /// </summary>
        private static void UpdateToolbar(Page view, IViewModel viewModel)
        {
            // set toolbar
            if (viewModel != null)
            {
                NavigationPage.SetHasNavigationBar(view, !viewModel.HideToolbar);
            }
            else
            {
                NavigationPage.SetHasNavigationBar(view, true);
            }
        }

        /// <summary>
        /// Replaces the whole detail instead of pushing onto it, and disposes everything it
        /// replaces. It works synchronously and wraps its result in a completed task; the animated
        /// flag is not read. Any exception releases the lock and yields null.
        /// </summary>
        private Task<TViewModel> SetAsync<TViewModel>(string lockId, TViewModel viewModel, object stateObject, bool animated) where TViewModel : class, IViewModel
        {
            try
            {
                if (!NavigationLock.ObtainLock(lockId))
                    return Task.FromResult(default(TViewModel));

                // resolve view/viewmodel                
                var view = _viewFactory.ResolvePage(ref viewModel);

                // set toolbar
                UpdateToolbar(view, viewModel);

                // indicate we are navigating
                viewModel?.NavigatingTo(stateObject);

                // after we call bindingContext (above) we can now kill the master flyout
                try
                {
                    // Failures while closing the flyout are swallowed so they cannot stop the
                    // navigation.
                    _masterDetailPage.IsPresented = false;
                }
                catch
                {
                }

                if (_masterDetailPage.Detail == null)
                {
                    _masterDetailPage.Detail = CreateNavigationPage(view);
                }
                else
                {
                    var navigation = _masterDetailPage.Detail as NavigationPage;
                    if (navigation != null)
                    {
                        // push new page to stack and fade out old page
                        var oldPages = navigation.Navigation.NavigationStack.ToArray();

                        // CreateNavigationPage first clears the old bar's items and then moves
                        // them onto the new page, so it runs before the old pages are disposed.
                        _masterDetailPage.Detail = CreateNavigationPage(view);

                        // dispose of all old pages
                        foreach (var oldPage in oldPages)
                        {
                            DisposePage(oldPage);
                        }
                    }
                    else
                    {
                        // set detail to new page
                        var oldPage = _masterDetailPage.Detail;
                        // The detail is not a NavigationPage here, so the page is set directly and
                        // no toolbar items are attached.
                        _masterDetailPage.Detail = view;
                        DisposePage(oldPage);
                    }
                }

                // notify the analytics service
                _analytic.ActivatePage(view.GetType().Name);

                //id like to do this in the pages appearing event, but since we are reusing pages this doesnt get hit.
                //hense we do it here                
                viewModel?.NavigatedTo(stateObject);

                NavigationLock.ReleaseLock();

                return Task.FromResult(viewModel);
            }
            catch (Exception)
            {
                NavigationLock.ReleaseLock();
            }
            return Task.FromResult(default(TViewModel));
        }

        /// <summary>
        /// Replaces the current page while leaving the pages below it in place. It requires a
        /// NavigationPage detail; otherwise it returns null without taking the lock.
        /// </summary>
        private async Task<TViewModel> SwapAsync<TViewModel>(string lockId, TViewModel viewModel, object stateObject, bool animated) where TViewModel : class, IViewModel
        {
            try
            {
                var navigation = _masterDetailPage.Detail as NavigationPage;

                if (navigation == null || !NavigationLock.ObtainLock(lockId)) 
                    return default(TViewModel);

                // resolve view/viewmodel                
                var view = _viewFactory.ResolvePage(ref viewModel);

                // set toolbar
                UpdateToolbar(view, viewModel);

                // indicate we are navigating
                if (viewModel != null)
                    viewModel.NavigatingTo(stateObject);

                // after we call bindingContext (above) we can now kill the master flyout
                try
                {
                    _masterDetailPage.IsPresented = false;
                }
                catch
                {
                }

                var oldPage = navigation.CurrentPage;

                // push new page to stack and fade out old page                
                await navigation.Navigation.PushAsync(view, animated);
                // The new page is pushed before the old one is removed, so the stack never empties
                // and its depth stays the same: [A, B] becomes [A, B, C], then [A, C].
                navigation.Navigation.RemovePage(oldPage); // setting immediate = true causes exception                

                // notify the analytics service
                _analytic.ActivatePage(view.GetType().Name);

                //id like to do this in the pages appearing event, but since we are reusing pages this doesnt get hit.
                //hense we do it here                
                viewModel?.NavigatedTo(stateObject);

                NavigationLock.ReleaseLock();

                // dispose of oldpage
                DisposePage(oldPage);

                return viewModel;
            }
            catch (Exception)
            {
                NavigationLock.ReleaseLock();
            }
            return default(TViewModel);
        }

        /// <summary>
        /// Adds the page on top of the stack and disposes nothing, so the previous page stays
        /// reachable with back navigation. It needs a NavigationPage detail, as SwapAsync does.
        /// </summary>
        private async Task<TViewModel> PushAsync<TViewModel>(string lockId, TViewModel viewModel, object stateObject) where TViewModel : class, IViewModel
        {
            try
            {
                var navigation = _masterDetailPage.Detail as NavigationPage;

                if (navigation == null || !NavigationLock.ObtainLock(lockId))
                    return default(TViewModel);
                

                // resolve view/viewmodel                
                var view = _viewFactory.ResolvePage(ref viewModel);

                // set toolbar
                UpdateToolbar(view, viewModel);

                // indicate we are navigating
                if (viewModel != null)
                    viewModel.NavigatingTo(stateObject);

                // after we call bindingContext (above) we can now kill the master flyout
                try
                {
                    _masterDetailPage.IsPresented = false;
                }
                catch
                {
                }

                // push new page to stack
                await navigation.Navigation.PushAsync(view);

                // notify the analytics service
                _analytic.ActivatePage(view.GetType().Name);

                //id like to do this in the pages appearing event, but since we are reusing pages this doesnt get hit.
                //hense we do it here                
                viewModel?.NavigatedTo(stateObject);

                NavigationLock.ReleaseLock();

                return viewModel;
            }
            catch (Exception)
            {
                NavigationLock.ReleaseLock();
            }
            return default(TViewModel);
        }

        /// <summary>
        /// Shows the page modally over the detail's stack. Unlike the other workers, it does not
        /// call UpdateToolbar, so the page's navigation-bar setting is left as it is.
        /// </summary>
        private async Task<TViewModel> PushModalAsync<TViewModel>(string lockId, TViewModel viewModel, object stateObject) where TViewModel : class, IViewModel
        {
            try
            {
                var navigation = _masterDetailPage.Detail as NavigationPage;

                if (navigation == null || !NavigationLock.ObtainLock(lockId)) 
                    return default(TViewModel);
                
                // resolve view/viewmodel                
                var view = _viewFactory.ResolvePage(ref viewModel);

                // indicate we are navigating
                if (viewModel != null)
                    viewModel.NavigatingTo(stateObject);

                // after we call bindingContext (above) we can now kill the master flyout
                try
                {
                    _masterDetailPage.IsPresented = false;
                }
                catch
                {
                }

                // push new page to stack
                await navigation.Navigation.PushModalAsync(view);

                // notify the analytics service
                _analytic.ActivatePage(view.GetType().Name);

                //id like to do this in the pages appearing event, but since we are reusing pages this doesnt get hit.
                //hense we do it here                
                viewModel?.NavigatedTo(stateObject);

                NavigationLock.ReleaseLock();

                return viewModel;
            }
            catch (Exception)
            {
                NavigationLock.ReleaseLock();
            }
            return default(TViewModel); 
        }

        /// <summary>
        /// The binding context is read first because it is cleared at the end, and the pop methods
        /// return it. The page is disposed only if it implements IDisposable, and the view model
        /// only if it opts in through IAutoDisposeViewModel. Clearing BindingContext detaches the
        /// page's bindings from the view model.
        /// </summary>
        private object DisposePage(Page page)
        {            
            var viewModel = page.BindingContext;

            var disposablePage = page as IDisposable;
            disposablePage?.Dispose();

            var autoDisposeViewModel = viewModel as IAutoDisposeViewModel;
            autoDisposeViewModel?.Dispose();

            page.BindingContext = null;
            return viewModel;
        }

        /// <summary>
        /// Builds a fresh navigation page around the given page, which becomes its root, and
        /// records it as the page whose bar AddItemOnRight and RemoveItemOnRight change.
        /// </summary>
        private CustomNavigationView CreateNavigationPage(Page view)
        {
            if (_customNavPage != null)
            {
                // The stored Views are cleared from the outgoing bar before they are added to the
                // new one, so neither bar's list still holds them from the last page.
                _customNavPage.BarRightItems.Clear();
            }
            _customNavPage = new NavigationView(_componentContext, view);

            _customNavPage?.BarRightItems.AddRange(_rightItemLut.Values);

            return _customNavPage;
        }
    }
}

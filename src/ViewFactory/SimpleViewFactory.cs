/*
 * Maps view model types to page and view types and builds them through the Autofac container.
 * Pages are wired to their view model, given a title and initialized; views only get their binding
 * context.
 */
using System;
using System.Collections.Generic;
using Autofac;
using Xamarin.Forms;
using MivoTro.Views;

namespace MivoTro.ViewFactory
{
    public class SimpleViewFactory : IViewFactory
    {
        #region **** Private Member Variables ****

        //Dictionary of "TViewModel" and it's corrosponding "TView" type
        private Dictionary<Type, Type> _viewMap = new Dictionary<Type, Type>();

        private Dictionary<Type, Type> _pageMap = new Dictionary<Type, Type>();

        private readonly IComponentContext _componentContext;
        #endregion
        

        #region **** Construction ****
        public SimpleViewFactory(IComponentContext componentContext)
        {
            _componentContext = componentContext;
        }

        #endregion


        #region **** IViewFactory Interface ****

        public void RegisterPage<TPageModel, TView>() where TPageModel : class, IViewModel where TView : Page
        {
            // Registering the same view model type again replaces the earlier page type.
            _pageMap[typeof(TPageModel)] = typeof(TView);
        }

        /// <summary>
        /// Resolve a page from the viewmodel type, which is registered with RegisterPage
        /// 
        /// Generate the viewmodel
        ///  resolve the page
        /// Set the Binding context
        /// </summary>
        /// <typeparam name="TPageModel"></typeparam>
        /// <returns></returns>
        public Page ResolvePage<TPageModel>() where TPageModel : class, IViewModel
        {
            var viewModel = default(TPageModel);
            return ResolvePage(ref viewModel);
        }

        public Page ResolvePage<TPageModel>(ref TPageModel viewModel) where TPageModel : class, IViewModel
        {
            if(viewModel == null)
            {
                viewModel = _componentContext.Resolve<TPageModel>(); //Creates the viewmodel using the IoCContainer
            }
            // Throws KeyNotFoundException if no page was registered for TPageModel; the lookup
            // uses TPageModel, not the runtime type of a supplied view model.
            var pageType = _pageMap[typeof(TPageModel)];
            var view = _componentContext.Resolve(pageType) as Page; //Creates the view using the IoCContainer
            // If the container's object is not a Page, null is returned, yet a newly created view
            // model is still passed back through ref without Init.
            if(view != null)
            {
                view.BindingContext = viewModel;
                view.Title = viewModel.GetTitle();
                // Runs after BindingContext and Title are set, and before the page's own Init when
                // the page is a BasePage.
                viewModel.Init();
                var baseView = view as BasePage;
                if(baseView != null)
                {
                    baseView.Init();
                }
            }
            return view;
        }

        public void RegisterView<TViewModel, TView>() where TView : View
        {
            _viewMap[typeof (TViewModel)] = typeof (TView);
        }

        public View ResolveView<TViewModel>(TViewModel viewModel)
        {
            // Looked up by the runtime type of viewModel, so a subclass needs its own
            // registration; a null view model throws, and no Init runs for views.
            var viewType = _viewMap[viewModel.GetType()];
            var view = _componentContext.Resolve(viewType) as View;
            view.BindingContext = viewModel;
            return view;
        }

        #endregion
    }
}

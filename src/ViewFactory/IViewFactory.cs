using System;
using Xamarin.Forms;

namespace MivoTro.ViewFactory
{
    /// <summary>
    /// Factory for Pages and Views
    /// </summary>
    public interface IViewFactory
    {
        /// <summary>
        /// Registers the page.
        /// </summary>
        /// <typeparam name="TPageModel">Type of model object the page represents.</typeparam>
        /// <typeparam name="TPage">Type of the page.</typeparam>
        void RegisterPage<TPageModel, TPage>()
            where TPageModel : class, IViewModel
            where TPage : Page;

        /// <summary>
        /// Resolve a Page using an existing View Model.
        /// </summary>
        /// <param name="viewModel">View model.</param>
        Page ResolvePage<TPageModel>(ref TPageModel viewModel)
            where TPageModel : class, IViewModel;

        /// <summary>
        /// Resolve a Page and its View Model based on its regitered equivalent View Model type.
        /// </summary>
        /// <typeparam name="TPageModel">View model type.</typeparam>
        Page ResolvePage<TPageModel>()
            where TPageModel : class, IViewModel;

        /// <summary>
        /// Registers the view.
        /// </summary>
        /// <typeparam name="TViewModel">Type of model object the view represents.
        /// Typically, this is the type being covered by ItemTemplate property of ListView.</typeparam>
        /// <typeparam name="TView">The type of the view.</typeparam>
        void RegisterView<TViewModel, TView>()
            where TView : View;

        /// <summary>
        /// Resolves a View by its model type.
        /// </summary>
        /// <remarks>
        /// This is used in ListViews where their ItemTemplate requires a View.
        /// </remarks>
        /// <returns>The view that corresponds to the specified view model.</returns>
        /// <param name="viewModel">View Model.</param>
        View ResolveView<TViewModel>(TViewModel viewModel);
    }
}

/*
 * Base content page that forwards page lifecycle events to a bound view model, shows alerts on its
 * behalf, and disposes a replaced view model when the binding context changes. ViewModel is the
 * BindingContext cast to BaseViewModel, so it is null for any other context and every call made
 * through it is then skipped.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using MivoTro.ViewModels;
using MivoTro.Interfaces;
using MivoTro.ViewFactory;
using Xamarin.Forms.PlatformConfiguration;
using MivoTro.Controls.ApolloStyle;

namespace MivoTro.Views
{
    public class BasePage : ContentPage, IAlertBoolPrompter, IViewModelOperationFailedListener, IDisposable
    {
        private object _currentViewModel;

        public BasePage()
        {
            // Keeps content inside the iOS safe area; the setting has no effect on other
            // platforms.
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<iOS>(), true);
            BackgroundColor = ApolloColors.PrimaryLightGray;
            AutomationId = "uxPage";
        }

        ~BasePage()
        {
            Dispose(false);
        }

        public virtual void Init()
        {
            
        }

        public async Task<bool> PromptAlert(string title, string message, string accept, string cancel)
        {
            return await DisplayAlert(title, message, accept, cancel);
        }

        public virtual async Task OnViewModelOperationFailed(string operationName, string operationMessage, params object[] operationArguments)
        {
           // A null or empty operation name falls back to the title "Fail".
           await DisplayAlert(String.IsNullOrEmpty(operationName) ? "Fail" : operationName, operationMessage, "OK");
        }

        public BaseViewModel ViewModel => BindingContext as BaseViewModel;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing) return;
            _currentViewModel = null;
        }

        protected override void OnAppearing()
        {
            // BeforeAppearing runs ahead of the base handler and Appearing after it.
            ViewModel?.BeforeAppearing();
            base.OnAppearing();

            ViewModel?.Appearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            ViewModel?.Disappearing();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            ViewModel?.SetActiveHandler(this);

            // _currentViewModel starts null, so the first context is stored with no dispose; a
            // later, different context disposes the previous one only if it implements
            // IAutoDisposeViewModel.
            if (_currentViewModel != BindingContext)
            {
                (_currentViewModel as IAutoDisposeViewModel)?.Dispose();
                _currentViewModel = BindingContext;
            }
        }
    }
}

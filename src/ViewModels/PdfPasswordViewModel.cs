/*
 * Lets the user set or remove a PDF password through ISettingService, and leaves the page after a
 * successful change. Both commands pass through one shared ReentrantPreventer and then run their
 * work inside GuardExceptionAsync. When the service returns true, a success notice is awaited and
 * the page is popped. When it returns false, the page stays open and no notice is shown.
 */
namespace MivoTro.ViewModels
{
    using System;
    using System.Threading.Tasks;
    using MivoTro.ViewFactory;
    using MivoTro.Interfaces;
    using Xamarin.Forms;
    using MivoTro.Exceptions;
    using MivoTro.ExtensionMethods;

    public class PdfPasswordViewModel : BaseViewModel, IViewModel
    {
        #region Fields

        /// <summary>
        /// Supplied once by the constructor and used by both commands.
        /// </summary>
        private ISettingService _settingService;

        private string _pdfPassword;

        #endregion Fields

        #region Properties

        public System.Windows.Input.ICommand ResetPasswordCommand { get; private set; }

        public System.Windows.Input.ICommand RemovePasswordCommand { get; private set; }

        public string PdfPassword
        {
            get { return this._pdfPassword; }
            set { this.SetProperty(ref this._pdfPassword, value, nameof(PdfPassword)); }
        }

        #endregion Properties

        #region Constructor

        public PdfPasswordViewModel(IConfigurationStore configurationStore, INavigationCoordinator navigationCoordinator, ISettingService settingService) : base(configurationStore, navigationCoordinator)
        {
            this._settingService = settingService;
            this.Title = "PDF Password";

            // Both command lambdas capture this single preventer instance, so reset and remove
            // share one guard and do not each have their own.
            var commandPreventer = new Core.ReentrantPreventer();

            this.ResetPasswordCommand = new Command(async () => await commandPreventer.GuardAsync(this.ResetPassword));
            this.RemovePasswordCommand = new Command(async () => await commandPreventer.GuardAsync(this.RemovePassword));
        }

        #endregion

        #region Commands

        private async Task ResetPassword()
        {
            await this.GuardExceptionAsync(async () =>
            {
                // A null or empty password is rejected by throwing before the service is called,
                // so the service never receives an empty value; the exception goes to the
                // surrounding GuardExceptionAsync.
                if (this.PdfPassword.IsNullOrEmpty()) throw new Exception("PDF password cannot be empty.");
                // Passes a default token, which can never be cancelled, and an empty string as the
                // second argument. The boolean result decides whether the success path runs.
                var result = await this._settingService.SetPdfPassword(default(System.Threading.CancellationToken), string.Empty, this.PdfPassword);
                if (result)
                {
                    // The notice is awaited before popping, so the message is shown while this
                    // page is still on the stack.
                    await this.NotifyOperationSucceeded("", "PDF password successfully changed.");
                    await NavigationCoordinator.PopAsync();
                }
            });
        }

        private async Task RemovePassword()
        {
            await this.GuardExceptionAsync(async () =>
            {
                // Removal takes no input, so unlike reset there is no validation before the
                // service call.
                var result = await this._settingService.RemovePdfPassword(default(System.Threading.CancellationToken), string.Empty);
                if (result)
                {
                    await this.NotifyOperationSucceeded("", "PDF password successfully removed.");
                    await NavigationCoordinator.PopAsync();
                }
            });
        }

        #endregion

        #region Interface implementations

        public string GetTitle()
        {
            return Title;
        }

        public void Init()
        {
        }

        public void NavigatedTo(object stateObject)
        {
        }

        public void NavigatingTo(object stateObject)
        {
        }

        #endregion
    }
}

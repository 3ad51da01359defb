/*
 * Mirrors the active session's server connection status into a view model that can be shown as a
 * toolbar indicator. At construction it subscribes to the active session's informant. It then
 * moves that subscription each time the session service reports a session change, so the indicator
 * follows whichever session is current.
 */
using MivoTro.EventArguments;
using MivoTro.Interfaces;
using MivoTro.ViewFactory;
using MivoTro.ViewModels;
using Xamarin.Forms;

namespace MivoTro.Services
{
    public class ServerConnectionStatusService : IServerConnectionStatusService
    {
        public ServerConnectionStatus Status => _viewModel.Status;

        /// <summary>
        /// A single view model backs both Status and every toolbar passed to ApplyIndicatorTo, so
        /// one update reaches them all.
        /// </summary>
        ServerConnectionStatusViewModel _viewModel = new ServerConnectionStatusViewModel();

        public ServerConnectionStatusService(ISessionService sessionService)
        {
            ISession activeSession = sessionService.ActiveSession;
            if (activeSession != null)
            {
                activeSession.ServerConnectionInformant.StatusChanged += ServerConnectionInformant_StatusChanged;
                // Copies the current status so the indicator is right before the first change
                // event arrives.
                _viewModel.Status = activeSession.ServerConnectionInformant.Status;
            }

            sessionService.SessionChanged += SessionService_SessionChanged;
        }

        public void ApplyIndicatorTo(IToolbarManager toolbarManager)
        {
            toolbarManager.AddItemOnRight(_viewModel);
        }

        private void SessionService_SessionChanged(object sender, SessionChangedEventArgs e)
        {
            if (e.PreviousSession != null)
            {
                e.PreviousSession.ServerConnectionInformant.StatusChanged -= ServerConnectionInformant_StatusChanged;
            }

            if (e.CurrentSession != null)
            {
                e.CurrentSession.ServerConnectionInformant.StatusChanged += ServerConnectionInformant_StatusChanged;
                _viewModel.Status = e.CurrentSession.ServerConnectionInformant.Status;
            }
            else
            {
                // With no session, the indicator shows Undefined.
                _viewModel.Status = ServerConnectionStatus.Undefined;
            }
        }

        private void ServerConnectionInformant_StatusChanged(object sender, ServerConnectionStatusChangedEventArgs e)
        {
            // The update is posted to the main thread, where bound UI must change. Status read
            // right after an event can therefore still return the old value.
            Device.BeginInvokeOnMainThread(() => 
                _viewModel.Status = e.Status);
        }
    }
}

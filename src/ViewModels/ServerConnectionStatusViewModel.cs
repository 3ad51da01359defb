/*
 * A bindable holder for a server connection status. It starts at Undefined and is updated through
 * the base SetProperty under the Status name.
 */
namespace MivoTro.ViewModels
{
    using MivoTro.Interfaces;

    public class ServerConnectionStatusViewModel : ViewModel
    {
        #region Fields

        private ServerConnectionStatus _status = ServerConnectionStatus.Undefined;

        #endregion

        #region Public Properties

        public ServerConnectionStatus Status
        {
            get
            {
                return _status;
            }

            set
            {
                this.SetProperty(ref _status, value, nameof(Status));
            }
        }

        #endregion
    }
}

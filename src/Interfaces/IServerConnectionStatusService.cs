/*
 * Exposes the server connection status and applies a status indicator to a given toolbar manager.
 */
using MivoTro.Enums;
using MivoTro.ViewFactory;

namespace MivoTro.Interfaces
{
    public interface IServerConnectionStatusService
    {
        ServerConnectionStatus Status { get; }

        void ApplyIndicatorTo(IToolbarManager toolbarManager);
    }
}

/*
 * Declares a server connection reporter: its current status, the last WebException, an async
 * version query, and events for offline, online, status change and connection exceptions. Only
 * Undefined, Offline and Online have explicit values; Processing follows Online, so it equals 2.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using MivoTro.EventArguments;

namespace MivoTro.Interfaces
{
    public interface IServerConnectionInformant
    {
        ServerConnectionStatus Status { get; }

        WebException LastConnectionException { get; }

        Task<Version> GetVersionAsync(CancellationToken cancellationToken);

        event EventHandler<ServerConnectionEventArgs> ServerOffline;

        event EventHandler<ServerConnectionEventArgs> ServerOnline;

        event EventHandler<ServerConnectionStatusChangedEventArgs> StatusChanged;

        event EventHandler<ServerConnectionExceptionThrownEventArgs> ConnectionExceptionThrown;     
    }

    public enum ServerConnectionStatus
    {
        Undefined = -1,
        Offline = 0,
        Online = 1,
        Processing
    }
}

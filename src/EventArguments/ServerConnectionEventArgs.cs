/*
 * Event data for server connection events: a base type carries the session involved, and two
 * derived types add either the new connection status or the exception raised while connecting.
 * Both derived constructors pass the session up to the base, so every variant exposes Session the
 * same way. Handlers can accept the base type to read the session from any of them.
 */
using System;
using MivoTro.Interfaces;

namespace MivoTro.EventArguments
{
    public class ServerConnectionEventArgs : EventArgs
    {
        public ISession Session { get; private set; }

        public ServerConnectionEventArgs(ISession session)
        {
            Session = session;
        }
    }

    public class ServerConnectionStatusChangedEventArgs : ServerConnectionEventArgs
    {
        public ServerConnectionStatus Status { get; private set; }

        public ServerConnectionStatusChangedEventArgs(ISession session, ServerConnectionStatus status)
            : base(session)
        {
            Status = status;
        }
    }

    public class ServerConnectionExceptionThrownEventArgs : ServerConnectionEventArgs
    {
        public Exception ConnectionException { get; private set; }

        public ServerConnectionExceptionThrownEventArgs(ISession session, Exception connectionException)
            : base(session)
        {
            ConnectionException = connectionException;
        }
    }
}

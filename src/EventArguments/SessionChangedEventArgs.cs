/*
 * Event data for a session switch, carrying both the session active before and the one active now,
 * each stored exactly as passed without checks.
 */
using System;
using MivoTro.Interfaces;

namespace MivoTro.EventArguments
{
    public class SessionChangedEventArgs : EventArgs
    {
        public ISession PreviousSession { get; private set; }

        public ISession CurrentSession { get; private set; }

        public SessionChangedEventArgs(ISession previousSession, ISession currentSession)
        {
            PreviousSession = previousSession;
            CurrentSession = currentSession;
        }
    }
}

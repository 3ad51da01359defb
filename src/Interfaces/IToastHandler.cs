/*
 * Handle to a shown toast: it reports whether it is active, can be dismissed and is disposable.
 */
using System;

namespace MivoTro.Interfaces
{
    public interface IToastHandler : IDisposable
    {
        bool IsActive { get; }

        void Dismiss ();
    }
}

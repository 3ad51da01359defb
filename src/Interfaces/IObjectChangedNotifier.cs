using System;
using MivoTro.EventArguments;

namespace MivoTro.Interfaces
{
    /// <summary>
    /// Characterized by raised event when an object is changed.
    /// </summary>
    public interface IObjectChangedNotifier<TObj>
    {
        /// <summary>
        /// Raised when an object is changed.
        /// </summary>
        event EventHandler<ObjectChangedEventArgs<TObj>> Changed;
    }
}

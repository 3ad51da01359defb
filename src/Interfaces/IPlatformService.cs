/*
 * Declares toast display in two forms: one returns a handle and takes an optional completion
 * callback, the other is awaitable.
 */
using System;
using System.Threading.Tasks;

namespace MivoTro.Interfaces
{
    public enum ImageFormat
    {
        Jpg,
        Png
    }

    public interface IPlatformService
    {
        IToastHandler ShowToast(string message, TimeSpan duration, Action<IToastHandler> onDone = null);

        Task ShowToastAsync(string message, TimeSpan duration);
    }
}

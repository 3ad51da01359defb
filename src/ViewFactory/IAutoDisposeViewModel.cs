using System;

namespace MivoTro.ViewFactory
{
    /// <summary>
    /// A view model that is disposed together with its page.
    /// </summary>
    public interface IAutoDisposeViewModel : IDisposable
    {
    }
}

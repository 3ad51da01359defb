using MivoTro.Models;

namespace MivoTro.Interfaces
{
    /// <summary>
    /// A model object with local persistence capability.
    /// </summary>
    public interface ILocalDocument : IDocument
    {
        /// <summary>
        /// Gets the unique identifier.
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Session identifier of the owner of this local document.
        /// </summary>
        string SessionId { get; }
    }
}

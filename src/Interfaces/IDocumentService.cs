/*
 * Stores documents locally and works on them by string id. Saving an IDocument yields an
 * ILocalDocument. The other methods each take a document id string to view, open, hash, verify,
 * load or delete a document.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace MivoTro.Interfaces
{
    /// <summary>
    /// Adds storage details to IDocument: an id, an owning session, an owner, a folder, a file name
    /// and a location.
    /// </summary>
    public interface ILocalDocument : IDocument
    {
        string Id { get; }

        /// <summary>
        /// Session identifier of the owner of this local document.
        /// </summary>
        string SessionId { get; }

        string Owner { get; }
        string Folder { get; }
        string FileName { get; }

        string Location { get; }
    }

    public interface IDocumentService
    {
        
        Task<bool> ViewDocument(string documentId);
        
        Stream OpenReadStream(string documentId);

        Task<string> ComputeHashAsync(CancellationToken cancellationToken, string documentId);

        /// <summary>
        /// sessionId is optional and defaults to null, while owner is required.
        /// </summary>
        Task<ILocalDocument> SaveAsync(
            CancellationToken cancellationToken,
            IDocument document,
            string owner, string sessionId = null);

        Task<ILocalDocument> VerifyContentAsync(
            CancellationToken cancellationToken, string documentId);

        /// <summary>
        /// Load is synchronous, unlike the asynchronous save and verify calls.
        /// </summary>
        ILocalDocument Load(string documentId);

        void DeleteDocument(string documentId);
    }
}

/*
 * A document has a name, an extension and a content type. Its content is reached only by opening a
 * read stream asynchronously with a cancellation token.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace MivoTro.Interfaces
{
    public interface IDocument
    {
        string Name { get; }

        string Extension { get; }

        string ContentType { get; }

        Task<Stream> OpenReadStreamAsync(CancellationToken cancellationToken);
    }
}

/*
 * An image that must be disposed. It reports its size, offers a resize that returns an IImage, and
 * converts to an IDocument in a chosen format.
 */
using System;
using System.Threading.Tasks;

namespace MivoTro.Interfaces
{
    public interface IImage : IDisposable
    {
        int Width { get; }

        int Height { get; }

        IImage Resize(int width, int height);

        Task<IDocument> CreateDocumentAsync(string imageName, ImageFormat imageFormat);
    }
}

/*
 * Loads an IDocument as an IImage, which is IDisposable.
 */
using System.Threading.Tasks;

namespace MivoTro.Interfaces
{
    public interface IImageService
    {
        Task<IImage> LoadImageAsync(IDocument imageDocument);
    }
}

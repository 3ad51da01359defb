using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MivoTro.Interfaces;
using SkiaSharp;

namespace MivoTro.Services
{
    /// <summary>
    /// Loads, resizes and saves images (JPG or PNG) with SkiaSharp.
    /// </summary>
    public class ImageService : IImageService
    {
        public async Task<IImage> LoadImageAsync(IDocument imageDocument)
        {
            using (var stream = await imageDocument.OpenReadStreamAsync(CancellationToken.None))
            {
                // Decode returns null rather than throwing for unreadable data, hence the check.
                var bitmap = SKBitmap.Decode(stream);
                if (bitmap == null)
                    throw new InvalidDataException($"{imageDocument.Name} is not an image.");
                return new Image(bitmap);
            }
        }

        private class Image : IImage
        {
            private readonly SKBitmap _bitmap;

            public Image(SKBitmap bitmap)
            {
                _bitmap = bitmap;
            }

            public int Width => _bitmap.Width;

            public int Height => _bitmap.Height;

            public IImage Resize(int width, int height)
            {
                // Both sides are set by the caller, so the aspect ratio is not kept. The new
                // bitmap belongs to the new Image and must be disposed with it.
                var resized = _bitmap.Resize(new SKImageInfo(width, height), new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear));
                return new Image(resized);
            }

            public Task<IDocument> CreateDocumentAsync(string imageName, ImageFormat imageFormat)
            {
                var jpg = imageFormat == ImageFormat.Jpg;
                // Quality 85 applies to JPEG only. PNG is lossless and ignores it.
                using (var image = SKImage.FromBitmap(_bitmap))
                using (var data = image.Encode(jpg ? SKEncodedImageFormat.Jpeg : SKEncodedImageFormat.Png, 85))
                {
                    // The bytes are copied out before the encoded data is disposed. The name's
                    // extension is replaced to match the format, e.g. "photo.png" saved as Jpg
                    // becomes "photo.jpg".
                    IDocument document = new ImageDocument(data.ToArray())
                    {
                        Name = Path.ChangeExtension(imageName, jpg ? ".jpg" : ".png")
                    };
                    return Task.FromResult(document);
                }
            }

            public void Dispose()
            {
                _bitmap.Dispose();
            }
        }

        private class ImageDocument : DocumentService.DocumentBase
        {
            private readonly byte[] _content;

            public ImageDocument(byte[] content)
            {
                _content = content;
            }

            public override Task<Stream> OpenReadStreamAsync(CancellationToken cancellationToken)
            {
                // Each open gets a new read-only stream over the same bytes, so the document can
                // be read more than once.
                return Task.FromResult<Stream>(new MemoryStream(_content, false));
            }
        }
    }
}

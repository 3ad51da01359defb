/*
 * Helpers that classify an IDocument by its content type and measure its size by opening a read
 * stream.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using MivoTro.Interfaces;

namespace MivoTro.ExtensionMethods
{
    public static class DocumentExtensions
    {
        /// <summary>
        /// Any type starting with image matches, e.g. image/png or IMAGE/JPEG.
        /// </summary>
        public static bool IsImageType(this IDocument document) =>
            document.ContentType.StartsWith("image", StringComparison.CurrentCultureIgnoreCase);

        public static bool IsPdfDocument(this IDocument document) =>
            document.ContentType.Equals("application/pdf", StringComparison.CurrentCultureIgnoreCase);

        public static async Task<long?> GetDocumentSize(this IDocument document, CancellationToken cancellationToken)
        {
            // Any failure while opening or measuring returns null instead of throwing, so callers
            // must read null as an unknown size.
            try
            {
                using var stream = await document.OpenReadStreamAsync(cancellationToken);
                return stream.Length;
            }
            catch
            {
                return null;
            }
        }
    }
}

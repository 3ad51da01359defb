using System.IO;
using System.Security.Cryptography;
using MivoTro.Interfaces;

namespace MivoTro.Services
{
    /// <summary>
    /// Documents kept as files in the data folder. Showing a document is left to the platform.
    /// </summary>
    public abstract class FileDocumentService : DocumentService
    {
        protected FileDocumentService(IDataStore dataStore) : base(dataStore)
        {
        }

        protected override string LocalFolder => Services.LocalFolder.Combine("Documents" + Path.DirectorySeparatorChar);

        public override Stream OpenReadStream(string documentId)
        {
            // The id is the file name, so ids must stay valid file names. The GUIDs from SaveAsync
            // are valid.
            return File.OpenRead(Path.Combine(LocalFolder, documentId));
        }

        protected override Stream OpenWriteStream(string documentId)
        {
            // File.Create overwrites any existing file with the same id.
            return File.Create(Path.Combine(LocalFolder, documentId));
        }

        protected override void DeleteLocal(string documentId)
        {
            var path = Path.Combine(LocalFolder, documentId);
            if (File.Exists(path))
                File.Delete(path);
        }

        protected override long GetLocalSize(string documentId)
        {
            var file = new FileInfo(Path.Combine(LocalFolder, documentId));
            // A missing file gives -1, which never equals a stored size, so verification fails for
            // it.
            return file.Exists ? file.Length : -1;
        }

        protected override byte[] ComputeHash(Stream contentStream)
        {
            // Hashes from the stream's current position to its end.
            using (var sha = SHA256.Create())
                return sha.ComputeHash(contentStream);
        }
    }
}

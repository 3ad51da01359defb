/*
 * Abstract bridge to platform services: thread sleep, subtype checks, folder paths, file access,
 * and opening a file by MIME type. A platform subclass must assign _instance; until then Instance
 * returns null.
 */
namespace MivoTro.Services
{
    public abstract class SystemCall
    {
        protected static SystemCall _instance;
        public static SystemCall Instance => _instance;

        /// <summary>
        /// Blocks the calling thread for the given number of milliseconds.
        /// </summary>
        public abstract void ThreadSleep(int millisecondsTimeout);

        public abstract bool TypeIsSubClassOf(System.Type thisType, System.Type isSubClassOfType);

        public abstract string GetPathToPersonalFolder();
        public abstract string GetPathToDownloadFolder();
        public abstract string GetPathToDocumentFolder();

        public abstract System.IO.Stream OpenFile(string filepath, FileMode mode, FileAccess access);
        public abstract void WriteAllBytes(string filepath, byte[] bytes);
        public abstract byte[] ReadAllBytes(string filepath);

        public abstract void OpenContent(string filepath, string contentMimeType);
    }
}

using System;
using System.IO;

namespace MivoTro.Services
{
    /// <summary>
    /// The app's data folder (databases, documents). The platform may point it elsewhere before start.
    /// </summary>
    public static class LocalFolder
    {
        public static string Path { get; set; } = System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MivoTro");

        /// <summary>Returns the path of a file or folder in the data folder, creating the folders above it.</summary>
        public static string Combine(string relativePath)
        {
            var fullPath = System.IO.Path.Combine(Path, relativePath);
            // Only the parent folders of the combined path are created, so a relativePath naming a
            // folder gets its parent created, not itself.
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(fullPath));
            return fullPath;
        }
    }
}

using System.IO;
using MivoTro.Interfaces;
using SQLite;

namespace MivoTro.Services
{
    /// <summary>
    /// The app's SQLite database, a file in the data folder.
    /// </summary>
    public class SqLite : ISqLite, IPreferenceDatabase
    {
        private readonly string _fileName;

        /// <summary>
        /// The file name is resolved inside LocalFolder each time a connection is opened.
        /// </summary>
        public SqLite() : this("MivoTro.db3")
        {
        }

        protected SqLite(string fileName)
        {
            _fileName = fileName;
        }

        /// <summary>
        /// Opens a new connection on every call; the caller owns it and must dispose it.
        /// </summary>
        public SQLiteConnection GetConnection()
        {
            return new SQLiteConnection(LocalFolder.Combine(_fileName));
        }

        /// <summary>
        /// Deletes only the file; the next GetConnection creates a new, empty database.
        /// </summary>
        public void ResetDatabase()
        {
            var path = LocalFolder.Combine(_fileName);
            if (File.Exists(path))
                File.Delete(path);
        }
    }

    /// <summary>
    /// The database of app-wide preferences, beside the app's database.
    /// </summary>
    public class PreferenceDatabase : SqLite
    {
        /// <summary>
        /// Uses a separate file, so ResetDatabase on the app database leaves preferences intact.
        /// </summary>
        public PreferenceDatabase() : base("Preferences.db3")
        {
        }
    }
}

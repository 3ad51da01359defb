using SQLite;

namespace MivoTro.Interfaces
{
    /// <summary>
    /// The platform's database of app-wide preferences.
    /// </summary>
    public interface IPreferenceDatabase
    {
        /// <summary>
        /// Returns a sqlite-net SQLiteConnection to the preference database.
        /// </summary>
        SQLiteConnection GetConnection();
    }
}

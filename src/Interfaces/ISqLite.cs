using SQLite;

namespace MivoTro.Interfaces
{
    /// <summary>
    /// Service SQLite creation.
    /// </summary>
    public interface ISqLite
    {
        /// <summary>
        /// Gets an instance of SQLiteConnection.
        /// </summary>
        /// <returns>The SQLite connection.</returns>
        SQLiteConnection GetConnection();

        /// <summary>
        /// Resets the old database to new.
        /// </summary>
        void ResetDatabase();
    }
}

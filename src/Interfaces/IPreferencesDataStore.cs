using MivoTro.Models;

namespace MivoTro.Interfaces
{
    /// <summary>
    /// Storage for a singleton instance of <see cref="Preferences"/>.
    /// </summary>
    public interface IPreferencesDataStore
    {
        void InitializeDatabase ();

        /// <summary>
        /// Takes no key, because the store holds a single Preferences instance.
        /// </summary>
        void SavePreferences(Preferences preferences);

        Preferences GetPreferences();
    }
}

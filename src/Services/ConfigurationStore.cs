/*
 * Holds preferences in memory, loading them lazily from DataStore and writing them back on
 * request; DataStore must be set before the first access.
 */
using MivoTro.Models;
using MivoTro.Interfaces;

namespace MivoTro.Services
{
	public class ConfigurationStore : IConfigurationStore
	{
		private Preferences _preferences;

		public IPreferencesDataStore DataStore { get; set; }

		public Preferences Preferences
		{
			get
			{
				if (_preferences == null)
				{
					RetrieveStore();
				}
				return _preferences;
			}
		}

		public void PersistStore()
		{
			DataStore.SavePreferences(Preferences);
		}

		public void RetrieveStore()
		{
			// A null result from the store is replaced by fresh defaults.
			_preferences = DataStore.GetPreferences() ?? new Preferences();
		}

		public string ActiveSessionId
		{
			get { return Preferences.SessionId; }
			set { Preferences.SessionId = value; }
		}
	}
}

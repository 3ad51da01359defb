/*
 * Stores the app's preferences in a SQLite database obtained from IPreferenceDatabase, keeping one
 * open connection for the store's lifetime.
 */
using MivoTro.ExtensionMethods;
using MivoTro.Interfaces;
using MivoTro.Models;

namespace MivoTro.Services
{
	public class PreferenceDataStore : IPreferencesDataStore
	{
		private readonly IPreferenceDatabase _preferenceDatabase;
		private SQLite.SQLiteConnection _connection;

		public PreferenceDataStore(IPreferenceDatabase preferenceDatabase)
		{
			_preferenceDatabase = preferenceDatabase;
			InitializeDatabase();
		}

		/// <summary>
		/// Can be called again to reconnect: any existing connection is closed and disposed first.
		/// A new connection is then taken and the Preferences table is created on it.
		/// </summary>
		public void InitializeDatabase()
		{
			if(_connection.IsNotNull())
			{
				_connection.Close();
				_connection.Dispose();
				_connection = null;
			}
			_connection = _preferenceDatabase.GetConnection();
			CreateTables();
		}

		private void CreateTables()
		{
			_connection.CreateTable<Preferences>();
		}

		public void SavePreferences(Preferences preferences)
		{
			try
			{
				_connection.BeginTransaction();
				// InsertOrReplace overwrites the row that has the same primary key. If it fails,
				// the transaction is rolled back and the exception is not rethrown, so the caller
				// is not told of the failure.
				_connection.InsertOrReplace(preferences);
				_connection.Commit();
			}
			catch(System.Exception)
			{
				_connection.Rollback();
			}
		}

		public Preferences GetPreferences()
		{
			// Returns the first stored row, or null if nothing has been saved yet.
			return _connection.Table<Preferences>().FirstOrDefault();
		}
	}
}

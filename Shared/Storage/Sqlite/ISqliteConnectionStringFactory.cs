namespace Shared.Storage.Sqlite
{
	public interface ISqliteConnectionStringFactory
	{
		/// <summary>
		/// A connection string for the database file, opened with the password when one is given.
		/// </summary>
		string Create(string databasePath, string password);
	}
}

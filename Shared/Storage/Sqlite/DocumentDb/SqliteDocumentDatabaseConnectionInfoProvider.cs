using System.IO;

namespace Shared.Storage.Sqlite.DocumentDb
{
	/// <summary>
	/// Locates the core database of a database directory.
	/// </summary>
	public class SqliteDocumentDatabaseConnectionInfoProvider
	{
		public const string DatabaseFileName = "ManicTimeCore.db";

		public string GetDatabasePath(string databaseDirectory) => Path.Combine(databaseDirectory, DatabaseFileName);
	}
}

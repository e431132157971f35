using System.IO;

namespace Shared.Storage.Sqlite.Reporting.ActivityReport
{
	/// <summary>
	/// Locates the reports database of a database directory.
	/// </summary>
	public class SqliteActivityReportDatabaseProvider
	{
		public const string DatabaseFileName = "ManicTimeReports.db";

		public string GetDatabasePath(string databaseDirectory) => Path.Combine(databaseDirectory, DatabaseFileName);
	}
}

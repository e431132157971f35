using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Shared.Storage.DatabaseBackup;

namespace Shared.Storage.Sqlite.DatabaseBackup
{
	/// <summary>
	/// Uses SQLite's online backup, so a database that another connection writes to is copied
	/// consistently. The destination is opened with the password before the pages are copied, so
	/// the copy is encrypted like the source.
	/// </summary>
	public class SqliteDatabaseBackupService : IDatabaseBackupService
	{
		private readonly ISqliteConnectionStringFactory _connectionStringFactory;

		public SqliteDatabaseBackupService(ISqliteConnectionStringFactory connectionStringFactory)
		{
			_connectionStringFactory = connectionStringFactory;
		}

		public Task BackupAsync(string sourcePath, string destinationPath, string password, CancellationToken cancellationToken)
		{
			return Task.Run(() =>
			{
				var sourceConnectionString = new SqliteConnectionStringBuilder(_connectionStringFactory.Create(sourcePath, password))
				{
					Mode = SqliteOpenMode.ReadOnly
				}.ToString();
				using (var source = new SqliteConnection(sourceConnectionString))
				using (var destination = new SqliteConnection(_connectionStringFactory.Create(destinationPath, password)))
				{
					source.Open();
					destination.Open();
					source.BackupDatabase(destination);
				}
			}, cancellationToken);
		}
	}
}

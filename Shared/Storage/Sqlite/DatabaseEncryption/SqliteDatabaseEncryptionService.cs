/*
 * Changes the password of the core and reports SQLite databases in a directory. Each file is
 * opened with the old password, checked by a read, and rekeyed to the new one. The file paths come
 * from the two database providers, and the connection string from the factory.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Shared.Storage.DatabaseEncryption;
using Shared.Storage.Sqlite.DocumentDb;
using Shared.Storage.Sqlite.Reporting.ActivityReport;

namespace Shared.Storage.Sqlite.DatabaseEncryption
{
	public class SqliteDatabaseEncryptionService : IDatabaseEncryptionService
	{
		private readonly ISqliteConnectionStringFactory _connectionStringFactory;
		private readonly SqliteDocumentDatabaseConnectionInfoProvider _documentDatabaseConnectionInfoProvider;
		private readonly SqliteActivityReportDatabaseProvider _activityReportDatabaseProvider;

		public SqliteDatabaseEncryptionService(
			ISqliteConnectionStringFactory connectionStringFactory,
			SqliteDocumentDatabaseConnectionInfoProvider documentDatabaseConnectionInfoProvider,
			SqliteActivityReportDatabaseProvider activityReportDatabaseProvider)
		{
			_connectionStringFactory = connectionStringFactory;
			_documentDatabaseConnectionInfoProvider = documentDatabaseConnectionInfoProvider;
			_activityReportDatabaseProvider = activityReportDatabaseProvider;
		}

		public async Task EncryptAsync(string databaseDirectory, string newPassword, string oldPassword, bool coreDatabaseExists, bool reportsDatabaseExists, CancellationToken cancellationToken)
		{
			// The two files are rekeyed one after another with the same passwords. If the core
			// rekey throws, the reports database is not attempted and keeps the old password.
			if (coreDatabaseExists)
			{
				await RekeyAsync(_documentDatabaseConnectionInfoProvider.GetDatabasePath(databaseDirectory), newPassword, oldPassword, cancellationToken).ConfigureAwait(false);
			}

			if (reportsDatabaseExists)
			{
				await RekeyAsync(_activityReportDatabaseProvider.GetDatabasePath(databaseDirectory), newPassword, oldPassword, cancellationToken).ConfigureAwait(false);
			}
		}

		private async Task RekeyAsync(string databasePath, string newPassword, string oldPassword, CancellationToken cancellationToken)
		{
			// The using blocks dispose the command and connection even when a step throws.
			using (var connection = new SqliteConnection(_connectionStringFactory.Create(databasePath, oldPassword)))
			{
				await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

				using (var command = connection.CreateCommand())
				{
					// The key is only checked when a page is read, so a wrong old password fails here.
					command.CommandText = "SELECT count(*) FROM sqlite_master;";
					await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);

					// PRAGMA takes no parameters: SQLite quotes the new key itself. An empty key
					// removes the encryption; a plain database takes its first key the same way.
					command.CommandText = "SELECT quote($newPassword);";
					command.Parameters.AddWithValue("$newPassword", newPassword ?? string.Empty);
					var quotedNewPassword = (string)await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);

					command.Parameters.Clear();
					// The new key takes effect for the whole file when this statement runs.
					command.CommandText = "PRAGMA rekey = " + quotedNewPassword + ";";
					await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
				}
			}
		}
	}
}

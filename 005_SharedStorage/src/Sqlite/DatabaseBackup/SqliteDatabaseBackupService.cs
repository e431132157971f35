using Shared.Storage.DatabaseBackup;

namespace Shared.Storage.Sqlite.DatabaseBackup
{
	// PLACEHOLDER (issue 3)
	public class SqliteDatabaseBackupService : IDatabaseBackupService
	{
	}
}

using System.Threading;
using System.Threading.Tasks;

namespace Shared.Storage.DatabaseBackup
{
	public interface IDatabaseBackupService
	{
		/// <summary>
		/// Copies the database at sourcePath, which may be in use, to a new file at destinationPath;
		/// the copy is protected by the same password as the source (none when it is null).
		/// </summary>
		Task BackupAsync(string sourcePath, string destinationPath, string password, CancellationToken cancellationToken);
	}
}

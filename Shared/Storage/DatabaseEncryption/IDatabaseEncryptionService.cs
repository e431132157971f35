using System.Threading;
using System.Threading.Tasks;

namespace Shared.Storage.DatabaseEncryption
{
	public interface IDatabaseEncryptionService
	{
		/// <summary>
		/// Re-keys the databases of the directory that exist from the old password to the new one; a
		/// null new password removes the password.
		/// </summary>
		Task EncryptAsync(string databaseDirectory, string newPassword, string oldPassword, bool coreDatabaseExists, bool reportsDatabaseExists, CancellationToken cancellationToken);
	}
}

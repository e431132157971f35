using System.Threading;
using System.Threading.Tasks;

namespace Shared.Storage.DatabaseEncryption
{
	// PLACEHOLDER (issue 5)
	public interface IDatabaseEncryptionService
	{
		Task EncryptAsync(string newPassword, string oldPassword, bool coreDatabaseExists, bool reportsDatabaseExists, CancellationToken cancellationToken);
	}
}

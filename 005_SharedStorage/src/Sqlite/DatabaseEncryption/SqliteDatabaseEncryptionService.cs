using System;
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.DatabaseEncryption;

namespace Shared.Storage.Sqlite.DatabaseEncryption
{
	// PLACEHOLDER (issue 5)
	public class SqliteDatabaseEncryptionService : IDatabaseEncryptionService
	{
		public Task EncryptAsync(string newPassword, string oldPassword, bool coreDatabaseExists, bool reportsDatabaseExists, CancellationToken cancellationToken) => throw new NotImplementedException();
	}
}

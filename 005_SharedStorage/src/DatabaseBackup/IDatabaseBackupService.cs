using System.Threading;
using System.Threading.Tasks;

namespace Shared.Storage.DatabaseBackup
{
	// PLACEHOLDER (issue 3)
	public interface IDatabaseBackupService
	{
	}
}

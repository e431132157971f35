/*
 * Contract for loading, saving and deleting one owner's settings, keyed by owner id, with every
 * call cancellable.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Shared.Storage.Users
{
	public interface IUserSettingsDatabase
	{
        Task<UserSettings> GetAsync(int ownerId, CancellationToken cancellationToken);

        Task<UserSettings> SaveAsync(UserSettings userSettings, CancellationToken cancellationToken);

        Task<int> DeleteAsync(int ownerId, CancellationToken cancellationToken);
	}
}

/*
 * Stores each owner's UserSettings as a single document whose id is the owner id. The constructor
 * registers that mapping once. The methods then query or delete by that id, and SaveAsync creates
 * or updates depending on whether a timestamp is present.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.DocumentDb;

namespace Shared.Storage.Users
{
	public class UserSettingsDatabase : IUserSettingsDatabase
	{
		private readonly DocumentDatabase _documentDatabase;

        public UserSettingsDatabase(DocumentDatabase documentDatabase)
		{
			_documentDatabase = documentDatabase;

			// Timestamp is not serialized but travels as document metadata; the
			// SetUpdateDocumentMetadata callback copies the stored id and timestamp back onto the
			// object.
			_documentDatabase.Configure<UserSettings>(DocumentConfiguration.Create<UserSettings>()
				.SetDocumentType("UserSettings")
				.SetId(t => t.OwnerId, false)
				.DisableSequence()
				.SetComputedOwner(t => t.OwnerId.ToString())
				.SetComputedTimestamp(t => t.Timestamp?.Format(), t => RandomSequence.Parse(t).Next().Format())
				.DoNotSerialize(t => t.Timestamp)
				.SetUpdateDocumentMetadata((t, dm) =>
				{
					t.OwnerId = int.Parse(dm.Id);
					t.Timestamp = RandomSequence.Parse(dm.Timestamp);
					return t;
				}));
		}

		public async Task<UserSettings> GetAsync(int ownerId, CancellationToken cancellationToken)
		{
			// SingleOrDefault yields null when no document has this owner id.
			return (await _documentDatabase.GetAsync<UserSettings>(DocumentQuery.All.WithIds(ownerId.ToString()),
				cancellationToken).ConfigureAwait(false)).SingleOrDefault();
		}

        public async Task<UserSettings> SaveAsync(UserSettings userSettings, CancellationToken cancellationToken)
		{
            // Settings without a timestamp are created; settings that carry one are updated.
            if (userSettings.Timestamp == null)
            {
                return await _documentDatabase.CreateAsync(userSettings, cancellationToken).ConfigureAwait(false);
            }
            return await _documentDatabase.UpdateAsync(userSettings, cancellationToken).ConfigureAwait(false);
		}

        public Task<int> DeleteAsync(int ownerId, CancellationToken cancellationToken)
		{
			return _documentDatabase.DeleteAsync<UserSettings>(DocumentQuery.All.WithIds(ownerId.ToString()),
				cancellationToken);
		}
	}
}

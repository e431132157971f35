/*
 * Writes migrated data into a target store, always inside a transaction the caller supplies and
 * never commits here. Change logs and environment and view-timeline documents go through a
 * SQL-backed document database. Content rows, change-set rows and named sequence values go through
 * direct table writes or SQL statements. Because all methods share the caller's transaction, the
 * caller decides whether these writes persist together. Change rows carry content ids that the
 * caller also writes as content rows.
 */
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.Databases.Sql.Timelines.Dto;
using Shared.Storage.DocumentDb;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Core
{
    public class TargetCoreDatabase
    {
        private readonly SqlDocumentDatabase _documentDb;
        private readonly ISqlTimelineDatabaseProvider _sqlTimelineDb;

        public async Task<SqlChangeLog> GetChangeLogAsync(IDatabaseTransaction transaction, string changeLogKey, CancellationToken cancellationToken)
        {
            using (var scope = Log.StartAutoScope())
            {
                var changeLogDto = await _documentDb.GetAsync<ChangeLogDto>(
                    transaction, DocumentQuery.All.WithKeys(changeLogKey), cancellationToken).ConfigureAwait(false);

                // Returns null when no document has the key, and throws if more than one document
                // matches.
                return changeLogDto.SingleOrDefault();
            }
        }

        public async Task<SqlChangeLog> UpdateChangeLogAsync(IDatabaseTransaction transaction, SqlChangeLog changeLog, CancellationToken cancellationToken)
        {
            using (var scope = Log.StartAutoScope())
            {
                return await _documentDb.UpdateAsync<ChangeLogDto>(transaction, changeLog, cancellationToken).ConfigureAwait(false);
            }
        }

        public Task CreateEnvironmentDocumentAsync(IDatabaseTransaction transaction, string environmentId, CancellationToken cancellationToken)
        {
            using (var scope = Log.StartAutoScope())
            {
                var environment = new Environment();
                environment.Id = environmentId;
                // Because the method is not async, the log scope ends as soon as the create task
                // is returned, which can be before the write finishes.
                return _documentDb.CreateAsync(transaction, environment, cancellationToken);
            }
        }

        public Task<ViewTimeline> CreateViewTimelineAsync(IDatabaseTransaction transaction, Source.SourceTimeline sourceTimeline,
            string timelineKey, MigrationInfo migrationInfo, CancellationToken cancellationToken)
        {
            // If the source timeline cannot supply migration ids, nothing is written, no log scope
            // is opened, and callers receive a completed task whose result is null.
            if(!sourceTimeline.TryGetMigrationIds(timelineKey, migrationInfo, out var id, out var startDate, out var pluginId, out var properties))
                return Task.FromResult<ViewTimeline>(null);

            using (var scope = Log.StartAutoScope())
            {
                var viewTimeline = new ViewTimeline();
                viewTimeline.InstanceId = sourceTimeline.InstanceId;
                viewTimeline.Key = id;
                viewTimeline.PluginId = pluginId;
                viewTimeline.DeviceId = sourceTimeline.DeviceName;
                // Empty and null environment keys are both stored as null, so the stored value
                // means "no environment" either way.
                viewTimeline.EnvironmentId = string.IsNullOrEmpty(sourceTimeline.EnvironmentKey) ? null : sourceTimeline.EnvironmentKey;
                viewTimeline.StartDate = startDate;
                viewTimeline.MergedLocalTimeOfDayOffsetTicks = sourceTimeline.OffsetToApply;
                viewTimeline.Name = sourceTimeline.Name;
                viewTimeline.LastModified = sourceTimeline.LastModified;
                viewTimeline.Properties = properties;
                return _documentDb.CreateAsync(transaction, viewTimeline, cancellationToken);
            }
        }

        public Task CreateContentRowAsync(IDatabaseTransaction transaction, string changeLogKey, int contentId, byte[] content, CancellationToken cancellationToken)
        {
            using (var scope = Log.StartAutoScope())
            {
                // Each change log key selects its own content table, so the same contentId can
                // appear in the tables of different change logs.
                var table = _sqlTimelineDb.GetContentTable(changeLogKey);
                return transaction.AddOrReplaceRowsAsync(table, new DbRow(contentId, content), cancellationToken);
            }
        }

        public Task CreateChangeRowAsync(IDatabaseTransaction transaction, string changeLogkey, int lastSequence, int contentId, CancellationToken cancellationToken)
        {
            using (var scope = Log.StartAutoScope())
            {
                // Only the table name is interpolated, because a query parameter cannot name a
                // table. Both values are sent as parameters.
                var query = $"INSERT INTO {_sqlTimelineDb.GetChangeSetTableName(changeLogkey)} (Sequence, ContentId) VALUES (@lastSequence, @contentId)";
                return transaction.ExecuteQueryAsync(query, new[] {
                    DbQueryParameter.Create("lastSequence", lastSequence),
                    DbQueryParameter.Create("contentId", contentId) }, cancellationToken);
            }
        }

        public async Task SetSequenceAsync(IDatabaseTransaction transaction, string name, int value, CancellationToken cancellationToken)
        {
            const string increaseQuery = "UPDATE SequenceValue SET Value = @value WHERE Name = @name";
            // This is an upsert done in two steps. If the update affects no rows, the name is new
            // and gets inserted. For example, the first call for a name with 5 updates nothing and
            // inserts (name, 5). A later call with 9 changes that row to 9.
            if (await transaction.ExecuteQueryAsync(increaseQuery,  new[] { DbQueryParameter.Create("name", name), DbQueryParameter.Create("value", value) }, cancellationToken).ConfigureAwait(false) == 0)
            {
                const string insertQuery = "INSERT INTO SequenceValue (Name, Value) VALUES (@name, @value)";
                await transaction.ExecuteQueryAsync(insertQuery, new[] { DbQueryParameter.Create("name", name), DbQueryParameter.Create("value", value) }, cancellationToken).ConfigureAwait(false);
            }
        }
    }

}

/*
 * Helpers nested in MigrationStartupService for moving timeline changes during a migration.
 * ChangeSelectors maps source folders, activities, groups and timelines to integer ids or status
 * codes, and turns change arrays into keyed, serialized batches. MigrationInput carries one
 * migration's timeline, owning service, transaction and cancellation token. MigrationContext
 * collects changes in a queue and entity keys for non-activity changes. CopyChangesAsync then
 * hands the queue to WriteChangesAsync and reports the running byte total through a callback, so
 * changes must be enqueued before that call to be included.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared.StartupServices;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.Serialization.Dtos;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;
using Shared.Storage.Timelines.ChangeLogs.Schema;

internal partial class MigrationStartupService : IStartupService
{
    internal sealed partial class ChangeSelectors
    {
        internal int GetFolderId(SourceFolder folder)
        {
            return ActivityLookup.GetId(folder);
        }

        internal Pair<int, Change[]> MakeKeyedChanges(Change[] changes, int index)
        {
            return ChangeBatchFactory.Create(index, changes);
        }

        /// <summary>
        /// The batch's changes are read twice: once to be stored as they are and once to be turned
        /// into ChangeDto objects and serialized. The stored array and the serialized bytes
        /// therefore describe the same changes.
        /// </summary>
        internal Triple<int, Change[], byte[]> SerializeChanges(Pair<int, Change[]> batch)
        {
            return ChangeBatchWriter.Create(
                ChangeBatchKeys.GetKey(batch),
                ChangeEnumerator.GetChanges(batch),
                ChangeDtoSerializer.Serialize(
                    ChangeEnumerator.GetChanges(batch)
                        .Select<Change, ChangeDto>(ChangeDto.CreateFrom)
                        .ToArray()));
        }

        internal int ReadChanges(Triple<int, Change[], byte[]> batch)
        {
            return ChangeBatchDeserializer.Read(batch);
        }

        internal bool IsActivityChange(Change change)
        {
            return change.TargetType() == EntityTypes.Activity;
        }

        /// <summary>
        /// The presence test uses GroupKeyFactory's key for the activity, the same key
        /// GetActivityIdValue reads.
        /// </summary>
        internal bool HasActivityId(SourceActivity activity)
        {
            int? groupKey = GroupKeyFactory.Get(activity);
            return groupKey.HasValue;
        }

        /// <summary>
        /// This reads Value without a check, so on an activity for which HasActivityId is false it
        /// throws InvalidOperationException. Test first.
        /// </summary>
        internal int GetActivityIdValue(SourceActivity activity)
        {
            int? groupKey = GroupKeyFactory.Get(activity);
            return groupKey.Value;
        }

        internal bool HasActivityGroupId(SourceActivity activity)
        {
            int? activityKey = ActivityKeyFactory.Get(activity);
            return activityKey.HasValue;
        }

        /// <summary>
        /// Like GetActivityIdValue, this throws when HasActivityGroupId would return false.
        /// </summary>
        internal int GetActivityGroupIdValue(SourceActivity activity)
        {
            int? activityKey = ActivityKeyFactory.Get(activity);
            return activityKey.Value;
        }

        internal IEnumerable<int> GetGroupIds(SourceGroupList groupList)
        {
            return IndexArrayReader.GetIds(groupList);
        }

        internal bool HasGroupId(SourceGroup group)
        {
            int? groupId = GroupIdProvider.Get(group);
            return groupId.HasValue;
        }

        /// <summary>
        /// This throws when HasGroupId would return false.
        /// </summary>
        internal int GetGroupId(SourceGroup group)
        {
            int? groupId = GroupIdProvider.Get(group);
            return groupId.Value;
        }

        /// <summary>
        /// A timeline whose name equals the resource string gets status 0. Any other gets the value
        /// StateCodec decodes from 4.
        /// </summary>
        internal int GetTimelineStatus(SourceTimeline timeline)
        {
            if (TimelineNameProvider.Get(timeline) == StringResources.Get(15215))
            {
                return 0;
            }

            return StateCodec.Decode(4);
        }

        /// <summary>
        /// This follows the same rule as GetTimelineStatus, but compares the timeline's application
        /// against the name of the Application change-log schema.
        /// </summary>
        internal int GetApplicationStatus(SourceTimeline timeline)
        {
            if (TimelineAppProvider.Get(timeline) ==
                SchemaNameReader.Get(SchemaTypeReader.Get(ChangeLogSchemas.Application)))
            {
                return 0;
            }

            return StateCodec.Decode(4);
        }
    }

    internal sealed class MigrationInput
    {
        public Timeline Timeline;
        public MigrationStartupService Startup;
        public IDatabaseTransaction Transaction;
        public CancellationToken CancelToken;
    }

    internal sealed class MigrationContext
    {
        public ConcurrentQueue<Change> PendingChanges;
        public List<EntityKeyItem> EntityKeys;
        /// <summary>
        /// This value is passed into each WriteChangesAsync call and replaced by the first item of
        /// its result, so it carries progress from one copy to the next.
        /// </summary>
        public int ProcessedCount;
        public SqlChangeLog SqlChangeLog;
        /// <summary>
        /// This adds up the second item of each write result across calls. It is widened to long
        /// when handed to ProgressCallback.
        /// </summary>
        public int TotalBytes;
        public Action<long> ProgressCallback;
        public MigrationInput Context;
        public Func<Task> Continuation;

        /// <summary>
        /// Activity changes are queued but get no entity key. Every other change adds one key built
        /// against this timeline's key.
        /// </summary>
        internal void EnqueueChange(Change change)
        {
            PendingChanges.Enqueue(change);

            if (change.TargetType() != EntityTypes.Activity)
            {
                EntityKeys.Add(change.CreateEntityKey(TimelineKeyProvider.Get(Context.Timeline)));
            }
        }

        /// <summary>
        /// Because of ConfigureAwait(false), the code after the await, including ProgressCallback,
        /// may run on a thread-pool thread rather than the caller's context. The scope opened here
        /// is disposed only after progress has been reported.
        /// </summary>
        internal async Task CopyChangesAsync()
        {
            using (DisposableFactory.Create(StringResources.Get(14392), null))
            {
                var result = await Context.Startup.WriteChangesAsync(
                    Context.Transaction,
                    Context.Transaction == null ? null : Context.Transaction,
                    PendingChanges,
                    ProcessedCount,
                    ChangeLogValueReader.Read(SqlChangeLog),
                    ChangeLogSchemaValueConverter.Convert(ChangeLogSchemaReader.Read(SqlChangeLog)),
                    false,
                    Context.CancelToken).ConfigureAwait(false);

                ProcessedCount = result.Item1;
                TotalBytes = TotalBytes + result.Item2;
                ProgressCallback(TotalBytes);
            }
        }
    }
}

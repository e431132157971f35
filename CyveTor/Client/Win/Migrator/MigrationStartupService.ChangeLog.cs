/*
 * Migrates one source timeline's change history into the target database's change log, inside a
 * transaction the caller supplies. Changes are built in three phases: group changes, then timeline
 * changes, then activity changes read in batches. Each change goes through a MigrationContext
 * handler that collects pending changes and entity keys. The first, last and maximum sequence
 * values carry from one phase to the next so later phases continue where earlier ones stopped.
 * Saving overlaps with building, because one background save runs while the next batch is created
 * and a final save flushes the rest before the log's range is written back.
 */
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.StartupServices;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using Shared.Storage;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Indexes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

internal partial class MigrationStartupService : IStartupService
{
    /// <summary>
    /// Returns null when sourceId is zero. Otherwise returns the change log as last saved, together
    /// with every entity key item the handler collected. sourceId and totalCount only size the
    /// progress step.
    /// </summary>
    private async Task<Tuple<ChangeLog, EntityKey.EntityKeyItem[]>> MigrateChangeLogAndEntityKeyIndex(Timeline timeline, IDatabaseTransaction transaction, CancellationToken cancellationToken, int sourceId, int totalCount, SourceTimeline sourceTimeline, Dictionary<int, int> activityMap)
    {
        var input = new MigrationInput();
        input.Owner = this;
        input.Timeline = timeline;
        input.Transaction = transaction;
        input.CancellationToken = cancellationToken;

        using (DisposableFactory.Create(StringResources.Get(14379), null))
        {
            var context = new MigrationContext();
            context.Input = input;
            Log.Info(StringResources.Get(14356), timeline.Schema.Type.Name);

            // This return comes after the log call but before any progress step, database read or
            // change is created.
            if (sourceId == 0)
            {
                return null;
            }

            // The step's weight is a decoded constant scaled by sourceId over totalCount.
            context.Progress = this.progressReport.CreateStep(sourceId, StateCodec.DecodeWide(3) * sourceId / totalCount);

            SqlChangeLog changeLog = await this.targetCoreDatabase.GetChangeLogAsync(transaction, timeline.TimelineKey, cancellationToken).ConfigureAwait(false);

            // These maps are shared by all three Create calls, so ids and names recorded in one
            // phase are visible to the later ones.
            var changeLogMap = new Dictionary<int, int>();
            var parentMap = new Dictionary<int, int>();
            var indexMap = new Dictionary<int, int>();
            var nameMap = new Dictionary<int, string>();
            // keyMap matches keys regardless of case, while stringKeyMap uses the default
            // case-sensitive comparer.
            var keyMap = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            var stringKeyMap = new Dictionary<string, int>();
            context.PendingChanges = new List<Change>();
            context.EntityKeys = new List<EntityKey.EntityKeyItem>();
            context.SavedCount = 0;
            context.ChangeLog = changeLog;
            context.ChangeCount = 0;
            // The same delegate is used in every phase, so all changes collect in one context.
            Action<Change> changeHandler = new Action<Change>(context.HandleChange);

            Change[] groupChanges = this.CreateGroupChanges(sourceTimeline.Key, timeline.Schema, changeLogMap, parentMap, nameMap, keyMap, cancellationToken);
            Change firstGroupChange = groupChanges.FirstOrDefault();
            RandomSequence firstSequence = firstGroupChange == null ? null : firstGroupChange.Key;
            Change lastGroupChange = groupChanges.LastOrDefault();
            RandomSequence lastSequence = lastGroupChange == null ? null : lastGroupChange.Key;
            // This falls back to 0 when there are no group changes.
            int maxSequence = groupChanges.Any()
                ? groupChanges.Max(new Func<Change, int>(ChangeSelectors.Instance.ChangeKey))
                : 0;
            EnumerableHelper.Each(groupChanges, changeHandler);

            // lastSequence and maxSequence from the group phase are passed in so the timeline
            // changes continue that sequence.
            Change[] timelineChanges = this.CreateTimelineChanges(sourceTimeline.Key, sourceTimeline.Id, changeLogMap, lastSequence, maxSequence, cancellationToken);
            if (firstSequence == null)
            {
                Change firstTimelineChange = timelineChanges.FirstOrDefault();
                firstSequence = firstTimelineChange == null ? null : firstTimelineChange.Key;
            }
            Change lastTimelineChange = timelineChanges.LastOrDefault();
            // If the timeline phase is empty, the group phase's last sequence is kept.
            lastSequence = (lastTimelineChange == null ? null : lastTimelineChange.Key) ?? lastSequence;
            maxSequence = timelineChanges.Any()
                ? timelineChanges.Max(new Func<Change, int>(ChangeSelectors.Instance.ChangeOrderKey2))
                : maxSequence;
            EnumerableHelper.Each(timelineChanges, changeHandler);

            // This scope covers the wait for each batch. It is disposed when a batch arrives and
            // reopened after that batch's save starts, and the finally block closes whichever one
            // is still open.
            IDisposable batchScope = DisposableFactory.Create(StringResources.Get(14347), null);
            Task saveTask = null;
            try
            {
                foreach (SourceActivity[] activities in EnumerableHelper.Batch(this.sourceDatabaseReader.GetActivities(sourceTimeline.Id, cancellationToken), StateCodec.Decode(17)))
                {
                    batchScope.Dispose();
                    batchScope = null;

                    using (DisposableFactory.Create(StringResources.Get(14461), null))
                    {
                        Change[] activityChanges = this.CreateActivityChanges(sourceTimeline.Key, timeline.Schema, activities, changeLogMap, parentMap, indexMap, nameMap, keyMap, stringKeyMap, activityMap, lastSequence, maxSequence, cancellationToken);
                        // The first sequence is taken from a batch only when neither earlier phase
                        // produced a change.
                        firstSequence = firstSequence ?? activityChanges.First().Key;
                        // Each batch overwrites the last and maximum values, so after the loop
                        // they come from the final batch.
                        lastSequence = activityChanges.Last().Key;
                        maxSequence = activityChanges.Max(new Func<Change, int>(ChangeSelectors.Instance.ChangeIndex));
                        EnumerableHelper.Each(activityChanges, changeHandler);
                    }

                    using (DisposableFactory.Create(StringResources.Get(14447), null))
                    {
                        // Waiting for the previous save before starting another keeps at most one
                        // background save running against the context.
                        if (saveTask != null)
                        {
                            await saveTask.ConfigureAwait(false);
                        }
                    }

                    // If the token is cancelled before the task starts, the task ends cancelled
                    // and the later await throws.
                    saveTask = Task.Run(new Func<Task>(context.SaveChangesAsync), cancellationToken);
                    batchScope = DisposableFactory.Create(StringResources.Get(14347), null);
                }
            }
            finally
            {
                if (batchScope != null)
                {
                    batchScope.Dispose();
                }
            }

            // This waits for the save started by the last batch before the final flush.
            using (DisposableFactory.Create(StringResources.Get(14447), null))
            {
                if (saveTask != null)
                {
                    await saveTask.ConfigureAwait(false);
                }
            }

            using (DisposableFactory.Create(StringResources.Get(14392), null))
            {
                // The final save passes true and the running saved count, and the returned Item1
                // becomes the new total.
                Tuple<int, int> saveResult = await this.SaveChangesAsync(transaction, context.PendingChanges, context.SavedCount, context.ChangeLog.Id, context.ChangeLog.ChangeLog.TimelineKey, true, cancellationToken).ConfigureAwait(false);
                context.SavedCount = saveResult.Item1;
            }

            context.Progress.Complete(sourceId);

            // The range and max index are updated only when at least one change supplied a
            // sequence. Otherwise the stored log is left unchanged.
            if (firstSequence != null)
            {
                SqlChangeLog updatedChangeLog = new SqlChangeLog(
                    context.ChangeLog.ChangeLog.WithRange(firstSequence, lastSequence, null).WithMaxIndex(maxSequence),
                    context.ChangeLog.Id);
                context.ChangeLog = await this.targetCoreDatabase.SaveChangeLogAsync(transaction, updatedChangeLog, cancellationToken).ConfigureAwait(false);
            }

            if (context.SavedCount > 0)
            {
                // This statement is built around the timeline key with the saved count as its
                // argument, and it runs only when something was saved.
                await this.targetCoreDatabase.ExecuteAsync(
                    transaction,
                    StringResources.Get(14430) + context.ChangeLog.ChangeLog.TimelineKey + StringResources.Get(14412),
                    context.SavedCount,
                    cancellationToken).ConfigureAwait(false);
            }

            // context.ChangeLog is the re-saved log when a range was written, otherwise the one
            // loaded at the start.
            return Tuple.Create(context.ChangeLog.ChangeLog, context.EntityKeys.ToArray());
        }
    }
}

/*
 * Queued changes are packed into chunks, encoded, and written to the target database inside a
 * caller-supplied transaction. Each chunk gets an increasing offset, and the key of its last
 * change is stored with it. The nested classes are small holders that each pair a field or
 * dictionaries with one comparison or lookup.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.StartupServices;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Infrastructure;
using Shared.Storage.Databases;
using Shared.Storage.Timelines.ChangeLogs;

internal partial class MigrationStartupService : IStartupService
{
    /// <summary>
    /// Returns the last offset used and how many stored changes pass ChangeFilter. If nothing is
    /// dequeued, it returns (startOffset, 0).
    /// </summary>
    private async Task<Tuple<int, int>> StoreChangeBatches(
        int startOffset,
        ConcurrentQueue<Change> queue,
        int chunkSize,
        bool flushAll,
        IDatabaseTransaction transaction,
        string location,
        CancellationToken cancellationToken)
    {
        var offset = startOffset;
        var total = 0;
        var batches = new List<Change[]>();

        // Without flushAll, only full chunks leave the queue and any remainder waits for a later
        // call. With flushAll, the remainder leaves one change at a time. Example: with chunkSize
        // 100 and 250 queued, this makes two batches and keeps 50, or with flushAll it makes two
        // batches plus 50 single-change batches.
        while (queue.Count >= (flushAll ? 1 : chunkSize))
            batches.Add(queue.DequeueRange(queue.Count >= chunkSize ? chunkSize : 1).ToArray());

        // Encoding runs in parallel but keeps the queue order, and ToArray finishes all of it
        // before any write starts, so the awaited stores below run one at a time in change order.
        var chunks = batches
            .Select(ChangeSelectors.ChangeChunkSelector)
            .AsParallel()
            .AsOrdered()
            .Select(ChangeSelectors.ChunkEncoder)
            .ToArray();

        foreach (var chunk in chunks)
        {
            // The offset is incremented before storing, so the first chunk is written at
            // startOffset + 1.
            offset++;

            await targetCoreDatabase
                .StoreChunk(transaction, location, offset, chunk.Item3, cancellationToken)
                .ConfigureAwait(false);

            // The key of the batch's final change is stored after its chunk under the same offset.
            await targetCoreDatabase
                .StoreLastKey(transaction, location, KeyBuilder.Build(KeyReader.Read(chunk.Item2.Last())), offset, cancellationToken)
                .ConfigureAwait(false);

            // The total counts only the changes accepted by ChangeFilter, not every change in the
            // chunk.
            total += chunk.Item2.Count(ChangeSelectors.ChangeFilter);
        }

        return Tuple.Create(offset, total);
    }

    /// <summary>
    /// The name comparison is ordinal and ignores case.
    /// </summary>
    internal sealed class GroupNameFilter
    {
        public string GroupName;

        internal bool MatchesName(SourceGroup group)
        {
            return string.Equals(group.Name, GroupName, StringComparison.OrdinalIgnoreCase);
        }
    }

    internal sealed class GroupPathFilter
    {
        public string GroupPath;

        internal bool MatchesPath(SourceGroup group)
        {
            return group.Name == GroupPath;
        }
    }

    internal sealed class GroupIdFilter
    {
        public Dictionary<int, int> IdMap;

        internal bool ContainsId(int id)
        {
            return !IdMap.ContainsKey(id);
        }
    }

    internal sealed class FolderIdFilter
    {
        public int[] FolderIds;
        public Func<SourceFolder, bool> FolderFilter;

        /// <summary>
        /// Only the FolderIds array is checked here; FolderFilter is not consulted.
        /// </summary>
        internal bool Matches(SourceFolder folder)
        {
            return FolderIds.Contains(folder.Id);
        }
    }

    /// <summary>
    /// Each id map sits next to a by-id dictionary of the loaded source objects.
    /// </summary>
    internal sealed class ActivityContext
    {
        public Dictionary<int, int> GroupListIds;
        public Dictionary<int, SourceGroupList> GroupListsById;
        public Dictionary<int, int> GroupIds;
        public Dictionary<int, SourceGroup> GroupsById;
        public Dictionary<int, int> FolderIds;
        public Dictionary<int, SourceFolder> FoldersById;

        internal bool HasGroupListId(int id)
        {
            return !GroupListIds.ContainsKey(id);
        }

        /// <summary>
        /// Dictionary.Add throws if an object with the same Id is already present.
        /// </summary>
        internal void AddGroupList(SourceGroupList groupList)
        {
            GroupListsById.Add(groupList.Id, groupList);
        }

        internal bool HasGroupList(int id)
        {
            return !GroupListsById.ContainsKey(id);
        }

        internal bool HasGroupId(int id)
        {
            return !GroupIds.ContainsKey(id);
        }

        internal void AddGroup(SourceGroup group)
        {
            GroupsById.Add(group.Id, group);
        }

        internal bool HasGroup(int id)
        {
            return !GroupsById.ContainsKey(id);
        }

        internal bool HasFolderId(int id)
        {
            return !FolderIds.ContainsKey(id);
        }

        internal void AddFolder(SourceFolder folder)
        {
            FoldersById.Add(folder.Id, folder);
        }

        internal bool HasFolder(int id)
        {
            return !FoldersById.ContainsKey(id);
        }
    }

    /// <summary>
    /// Matches a pair only on its value; the key is ignored.
    /// </summary>
    internal sealed class ValueFilter
    {
        public int ExpectedValue;

        internal bool MatchesValue(KeyValuePair<int, int> pair)
        {
            return pair.Value == ExpectedValue;
        }
    }
}

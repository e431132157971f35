/*
 * Turns a batch of source activities into storage change-log entries, emitting folder, group and
 * group-list changes ahead of the activity that needs them. BuildChanges loads, through
 * sourceDatabaseReader, the group lists, groups and folders the activities reference, in that
 * order because each level's ids come from the level before. It then walks the activities in
 * order. Pending source entities sit in dictionaries and are removed once migrated, while the id
 * maps record source id to new entity id, so a later reference reuses that mapping instead of
 * emitting a second change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Finkit.ManicTime.Shared.Helpers;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using Newtonsoft.Json.Linq;
using Shared.Storage;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;
using Shared.Storage.Timelines.ChangeLogs.Schema;

internal partial class MigrationStartupService : Finkit.ManicTime.Shared.StartupServices.IStartupService
{
    /// <summary>
    /// random and index are value parameters, so their advances stay local to this call.
    /// activityIds is updated in place for the caller.
    /// </summary>
    private Change[] BuildChanges(string sourceDeviceId, ChangeLogSchema schema, SourceActivity[] sourceActivities, Dictionary<int, int> folderIds, Dictionary<int, int> groupIds, Dictionary<int, int> groupListIds, Dictionary<int, string> fileSnapshotIds, Dictionary<string, int> groupPathIds, Dictionary<string, int> groupListPathIds, Dictionary<int, int> activityIds, RandomSequence random, int index, CancellationToken ct)
    {
        var context = new ActivityContext();
        context.GroupListIds = groupListIds;
        context.GroupIds = groupIds;
        context.FolderIds = folderIds;
        ct.ThrowIfCancellationRequested();

        // Only group-list ids that pass context.HasGroupListId are fetched. The others are not
        // loaded, and TryMigrateGroup later falls back to the groupListIds map for them.
        var groupListIdsToLoad = sourceActivities
            .Where(a => a.GroupListId.HasValue)
            .Select(a => a.GroupListId.Value)
            .Distinct()
            .Where(context.HasGroupListId)
            .ToArray();
        context.GroupListsById = new Dictionary<int, SourceGroupList>();
        if (groupListIdsToLoad.Any())
        {
            EnumerableHelper.Each(sourceDatabaseReader.GetGroupLists(groupListIdsToLoad, ct), context.AddGroupList);
            // Requested ids that satisfy context.HasGroupList after loading are reported in one
            // logged exception, joined by a resource separator, and the migration carries on.
            var missingGroupListIds = groupListIdsToLoad.Where(context.HasGroupList).ToArray();
            if (missingGroupListIds.Any())
                Logger.Error(new Exception(string.Concat(StringResources.Get(15051), string.Join(StringResources.Get(14978), missingGroupListIds), StringResources.Get(15103))));
        }
        ct.ThrowIfCancellationRequested();

        // Groups come from direct activity references and from the members of the group lists just
        // loaded, so group lists must be loaded first.
        var groupIdsToLoad = sourceActivities
            .Where(a => a.GroupId.HasValue)
            .Select(a => a.GroupId.Value)
            .Concat(context.GroupListsById.Values.SelectMany(gl => gl.GroupIds))
            .Distinct()
            .Where(context.HasGroupId)
            .ToArray();
        context.GroupsById = new Dictionary<int, SourceGroup>();
        if (groupIdsToLoad.Any())
        {
            EnumerableHelper.Each(sourceDatabaseReader.GetGroups(groupIdsToLoad, ct), context.AddGroup);
            var missingGroupIds = groupIdsToLoad.Where(context.HasGroup).ToArray();
            if (missingGroupIds.Any())
                Logger.Error(new Exception(string.Concat(StringResources.Get(15091), string.Join(StringResources.Get(14978), missingGroupIds), StringResources.Get(15103))));
        }
        ct.ThrowIfCancellationRequested();

        // Folders are taken only from the FolderId of loaded groups, so this step needs GroupsById
        // filled first.
        var folderIdsToLoad = context.GroupsById.Values
            .Where(g => g.FolderId.HasValue)
            .Select(g => g.FolderId.Value)
            .Distinct()
            .Where(context.HasFolderId)
            .ToArray();
        context.FoldersById = new Dictionary<int, SourceFolder>();
        if (folderIdsToLoad.Any())
        {
            EnumerableHelper.Each(sourceDatabaseReader.GetFolders(folderIdsToLoad, ct), context.AddFolder);
            var missingFolderIds = folderIdsToLoad.Where(context.HasFolder).ToArray();
            if (missingFolderIds.Any())
                Logger.Error(new Exception(string.Concat(StringResources.Get(14987), string.Join(StringResources.Get(14978), missingFolderIds), StringResources.Get(15103))));
        }

        var changes = new List<Change>();

        for (var i = 0; i < sourceActivities.Length; i++)
        {
            var sourceActivity = sourceActivities[i];

            var groupId = sourceActivity.GroupId;
            // A failed group or group-list migration skips the whole activity, but changes already
            // appended for its dependencies stay in the list.
            if (groupId.HasValue && !TryMigrateSourceGroup(sourceDeviceId, schema, groupId.Value, context.FolderIds, context.GroupIds, fileSnapshotIds, context.GroupsById, context.FoldersById, changes, groupPathIds, ref random, ref index))
                continue;

            var groupListId = sourceActivity.GroupListId;
            if (groupListId.HasValue && !TryMigrateGroup(sourceDeviceId, schema, groupListId.Value, context.FolderIds, context.GroupIds, context.GroupListIds, fileSnapshotIds, context.GroupListsById, context.GroupsById, context.FoldersById, changes, groupPathIds, groupListPathIds, ref random, ref index))
                continue;

            // TranslateActivity runs after the dependencies have been migrated, so the id maps can
            // resolve new group and group-list ids. A null result drops the activity without using
            // a random step or an index.
            var newEntityValues = EntityFromSourceTranslators.TranslateActivity(sourceDeviceId, sourceActivity, fileSnapshotIds, context.GroupIds, context.GroupListIds, activityIds);

            if (newEntityValues == null)
                continue;

            random = random.Next();

            // Pre-increment: with index 10 on entry, the first change gets 11 and the next gets
            // 12.
            var change = new Change(random, EntityTypes.Activity, ++index, newEntityValues);
            changes.Add(change);

            // The activity id mapping is stored only when the schema's runtime type name equals
            // that of ChangeLogSchemas.Application. Other schemas leave activityIds untouched.
            if (schema.GetType().Name == ChangeLogSchemas.Application.GetType().Name)
                activityIds[sourceActivity.ActivityId] = change.EntityId;
        }

        return changes.ToArray();
    }

    private bool TryMigrateGroup(string sourceDeviceId, ChangeLogSchema changeLogSchema, int groupListId, Dictionary<int, int> folderIds, Dictionary<int, int> groupIds, Dictionary<int, int> groupListIds, Dictionary<int, string> fileSnapshotIds, Dictionary<int, SourceGroupList> groupLists, Dictionary<int, SourceGroup> groups, Dictionary<int, SourceFolder> folders, List<Change> changes, Dictionary<string, int> groupPathIds, Dictionary<string, int> groupListPathIds, ref RandomSequence random, ref int index)
    {
        // A group list missing from the pending dictionary returns true if it is already mapped in
        // groupListIds and false otherwise.
        if (!groupLists.TryGetValue(groupListId, out var sourceGroupList))
        {
            return groupListIds.ContainsKey(groupListId);
        }

        var sourceGroupIds = sourceGroupList.GroupIds;
        var a = 0;
        // Member groups are migrated first so that ToStorageDataEntities can map them through
        // groupIds. One failure returns false and keeps the earlier groups' changes.
        while (a < sourceGroupIds.Length)
        {
            if (!TryMigrateSourceGroup(sourceDeviceId, changeLogSchema, sourceGroupIds[a], folderIds, groupIds, fileSnapshotIds, groups, folders, changes, groupPathIds, ref random, ref index))
            {
                return false;
            }

            a = a + 1;
        }

        var entityValues = sourceGroupList.ToStorageDataEntities(groupIds);
        // The path joins the key attribute's int array with a resource separator and deduplicates
        // lists. For example, two source lists whose groups map to new ids 4 and 7 give the same
        // path, so the second reuses the first's entity id and emits no change.
        var path = string.Join<int>(StringResources.Get(15166), entityValues.GetValue<int[]>(changeLogSchema.KeyAttributes[EntityTypes.GroupList].Name));
        if (!groupListPathIds.ContainsKey(path))
        {
            random = random.Next();
            var change = new Change(random, EntityTypes.GroupList, ++index, entityValues);
            changes.Add(change);
            groupListPathIds[path] = change.EntityId;
            // Removing the list from the pending dictionary sends later calls for it through the
            // early return, where they succeed via groupListIds.
            groupLists.Remove(sourceGroupList.Id);
            groupListIds[sourceGroupList.Id] = change.EntityId;
        }
        else
        {
            var existingId = groupListPathIds[path];
            groupLists.Remove(sourceGroupList.Id);
            groupListIds[sourceGroupList.Id] = existingId;
        }

        return true;
    }

    private static bool TryMigrateFolder(string sourceDeviceId, int folderId, Dictionary<int, int> folderIds, Dictionary<int, SourceFolder> folders, List<Change> changes, ref RandomSequence random, ref int index)
    {
        // Same contract as TryMigrateGroup: a folder that was not loaded succeeds only if it is
        // already mapped in folderIds.
        if (!folders.TryGetValue(folderId, out var sourceFolder))
        {
            return folderIds.ContainsKey(folderId);
        }

        random = random.Next();
        var storageDataEntities = EntityFromSourceTranslators.TranslateFolder(sourceDeviceId, sourceFolder);
        var change = new Change(random, EntityTypes.Folder, ++index, storageDataEntities);
        changes.Add(change);
        folders.Remove(sourceFolder.Id);
        folderIds[sourceFolder.Id] = change.EntityId;

        return true;
    }

    public static EntityKeyItem BuildEntityKey(Change change, ChangeLogSchema schema)
    {
        // Returns null when the entity type's key attribute has no name. Otherwise the change is
        // keyed by its JSON-formatted key value, its device and its entity id.
        var entityKey = schema.KeyAttributes[change.Entity].Name;
        if (entityKey != null)
            return new EntityKeyItem(change.Entity, FormatValue(change.EntityValues[entityKey]), change.Device, change.EntityId);
        return null;
    }

    private static string FormatValue(object value)
    {
        // Going through JToken gives a textual form for any value type. For arrays, Newtonsoft's
        // default ToString() writes indented, multi-line JSON.
        return JToken.FromObject(value).ToString();
    }
}

/*
 * Copies settings and change-log entries from a source database into target settings and change
 * lists during migration. The two setting helpers read values through sourceDatabaseReader and
 * replace or add entries on a DynamicSettings passed by ref, leaving it as it was when the source
 * has nothing to give. ReadDocumentAndComputerUsageChanges picks a branch by the userdata path and
 * requires every fixed root key to exist in the source. It then hands each root to
 * TryMigrateFolder or TryMigrateGroup, which append to one shared change list and carry a random
 * sequence and seed by ref. ReadFolderChanges does the same for the folders under one root key.
 */
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.StartupServices;
using CyveTor.Client.Win.Migrator.Commands.Migrate;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Server;
using Shared.Storage;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Schema;
using Shared.Tracing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

partial class MigrationStartupService : IStartupService
{
    /// <summary>
    /// Stores the source's last active tag value under LastActiveTagDatabase; null and zero both
    /// count as absent, so the target keeps whatever setting it had.
    /// </summary>
    void ApplyDatabaseVersionSetting(ref DynamicSettings targetSettings, CancellationToken cancellationToken)
    {
        // The span is disposed when the method leaves scope, including the early return.
        using var _ = Extensions.GetMethodSpan();
        var lastActiveTagDatabaseID = sourceDatabaseReader.GetSingle<int?>(SourceTableNames.LastActiveTag, cancellationToken);
        if (lastActiveTagDatabaseID == null || lastActiveTagDatabaseID == 0)
        {
            return;
        }

        // ReplaceOrAddSetting returns the settings to use, so the result is written back through
        // the ref parameter for the caller to see.
        targetSettings = targetSettings.ReplaceOrAddSetting(LocalSettingKeys.LastActiveTagDatabase, lastActiveTagDatabaseID.Value);
    }

    void ApplyServerSettings(MigrationInfo migrationInfo, ref DynamicSettings targetSettings, CancellationToken cancellationToken)
    {
        using var _ = Extensions.GetMethodSpan();
        (var lastActiveTagUsedID, var servers) = sourceDatabaseReader.GetServers(migrationContext, migrationInfo, cancellationToken);

        // With no servers, neither migrationInfo nor the settings are changed.
        if (servers.Any() == false)
        {
            return;
        }

        migrationInfo.LastActiveTagUsedID = lastActiveTagUsedID;

        // First throws InvalidOperationException when the list is not empty but holds no localhost
        // server.
        var serverSetting = servers.First(server => server.IsLocalhost);
        targetSettings = targetSettings.ReplaceOrAddSetting(LocalSettingKeys.SettingsServer, serverSetting);
        // Except yields distinct elements, so duplicates of other servers collapse; for example A
        // (localhost), B, B, C gives SettingsServer A and a list of B and C.
        var otherServers = servers.Except([serverSetting]).ToArray();
        targetSettings = targetSettings.ReplaceOrAddSetting(LocalSettingKeys.SettingsServerList, otherServers);
    }

    /// <summary>
    /// Returns the changes for the document or computer-usage schema path, or an empty array for
    /// any other path.
    /// </summary>
    private Change[] ReadDocumentAndComputerUsageChanges(
        string userdataFolderPath,
        ChangeLogSchema changeLogSchema,
        Dictionary<int, int> idMap,
        Dictionary<int, int> folderIdMap,
        Dictionary<int, string> stringMap,
        Dictionary<string, int> rootFolderMap,
        CancellationToken cancellationToken)
    {
        using var _ = Extensions.GetMethodSpan();
        if (userdataFolderPath.Equals(ChangeLogSchemas.Document.GetCompositeUserdataPath()))
        {
            var keys = new[]
            {
                DocumentFolderKeys.GetKeyHash(DocumentFolderKeys.WebSites),
                DocumentFolderKeys.GetKeyHash(DocumentFolderKeys.Files),
            };
            var sourceFolders = sourceDatabaseReader.GetDocumentFolder(keys, cancellationToken);
            var sourceFolderMap = sourceFolders.ToDictionary(folder => folder.Id);
            // Keeps the key hashes for which no source folder carries the matching display key;
            // any such key aborts the migration.
            var sourceRootFolderMap = keys.Where(key => sourceFolderMap.Values.All(s => s.Key != DocumentFolderKeys.GetDisplayKeyFromKeyHash(key)));
            var folderKeys = sourceRootFolderMap.Select(DocumentFolderKeys.GetDisplayKeyFromKeyHash).ToArray();
            if (folderKeys.Any())
            {
                throw new InvalidOperationException($"Keys {string.Join(",", folderKeys)} not found in source");
            }

            var changes = new List<Change>();
            // Starting at null and zero, both are passed by ref, so each root continues from the
            // state the previous root left.
            RandomSequence? randomSequence = null;
            var seed = 0;
            // Roots are visited in key order, WebSites then Files; First cannot fail here because
            // the check above found every key, and with two folders sharing a key the first one
            // wins.
            foreach (var rootFolder in keys.Select(key => sourceFolderMap.Values.First(s => s.Key == DocumentFolderKeys.GetDisplayKeyFromKeyHash(key))))
            {
                TryMigrateFolder(userdataFolderPath, rootFolder.Id, idMap, sourceFolderMap, changes, ref randomSequence, ref seed);
            }

            return changes.ToArray();
        }

        if (userdataFolderPath.Equals(ChangeLogSchemas.ComputerUsage.GetCompositeUserdataPath()))
        {
            var keys = new[]
            {
                ComputerUsageKeys.GetKeyHash(ComputerUsageKeys.Active),
                ComputerUsageKeys.GetKeyHash(ComputerUsageKeys.Away),
                ComputerUsageKeys.GetKeyHash(ComputerUsageKeys.SessionLocked),
                ComputerUsageKeys.GetKeyHash(ComputerUsageKeys.PowerOff),
            };
            var sourceGroups = sourceDatabaseReader.GetGroups(keys, cancellationToken);
            var sourceGroupMap = sourceGroups.ToDictionary(group => group.ID);

            var sourceRootFolderMap = keys.Where(key => sourceGroupMap.Values.All(s => s.Key != ComputerUsageKeys.GetDisplayKeyFromKeyHash(key)));
            var groupKeys = sourceRootFolderMap.Select(ComputerUsageKeys.GetDisplayKeyFromKeyHash).ToArray();
            if (groupKeys.Any())
            {
                throw new InvalidOperationException($"Keys {string.Join(",", groupKeys)} not found in source");
            }

            var changes = new List<Change>();
            RandomSequence? randomSequence = null;
            var seed = 0;
            // Only distinct source folder ids of groups that are not already in idMap are fetched;
            // when none remain, folderMap stays empty.
            var sourceFolderIds = sourceGroupMap.Values.Where(group => group.SourceFolderID.HasValue).Select(group => group.SourceFolderID.Value).Distinct().Where(id => !idMap.ContainsKey(id)).ToArray();
            var folderMap = new Dictionary<int, SourceFolder>();
            if (sourceFolderIds.Any())
            {
                folderMap.AddRange(sourceDatabaseReader.GetFolders(sourceFolderIds, cancellationToken).ToDictionary(folder => folder.Id));
            }

            // Groups are visited in key order: Active, Away, SessionLocked, PowerOff.
            foreach (var sourceGroup in keys.Select(key => sourceGroupMap.Values.First(s => s.Key == ComputerUsageKeys.GetDisplayKeyFromKeyHash(key))))
            {
                TryMigrateGroup(userdataFolderPath, changeLogSchema, sourceGroup.ID, idMap, folderIdMap, stringMap, sourceGroupMap, folderMap, changes, rootFolderMap, ref randomSequence, ref seed);
            }

            return changes.ToArray();
        }

        return new Change[0];
    }

    /// <summary>
    /// randomSequence and seed are plain parameters here, so their updates persist across loop
    /// iterations but never reach the caller.
    /// </summary>
    private Change[] ReadFolderChanges(
        string userdataFolderPath,
        int rootFolderKey,
        Dictionary<int, int> folderIdMap,
        RandomSequence? randomSequence,
        int seed,
        CancellationToken cancellationToken)
    {
        using var _ = Extensions.GetMethodSpan();
        var sourceFolders = sourceDatabaseReader.GetFolders(rootFolderKey, cancellationToken).ToArray();
        // Only folders without a mapped id take part; mapped ones are reused, and with none
        // left nothing is produced.
        var folderIds = sourceFolders.Select(folder => folder.Id).Distinct().Where(id => !folderIdMap.ContainsKey(id)).ToArray();
        if (folderIds.Any() == false)
        {
            return new Change[0];
        }

        var changes = new List<Change>();
        foreach (var sourceFolder in sourceFolders)
        {
            // Every folder is passed, but the map holds only unmapped ones and is rebuilt on each
            // pass; for folders 1, 2 and 3 with 2 mapped, three calls each get a map of 1 and 3.
            TryMigrateFolder(userdataFolderPath, sourceFolder.Id, folderIdMap, sourceFolders.Where(folder => folderIds.Contains(folder.Id)).ToDictionary(folder => folder.Id), changes, ref randomSequence, ref seed);
        }

        return changes.ToArray();
    }
}

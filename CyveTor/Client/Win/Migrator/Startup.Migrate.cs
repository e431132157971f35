/*
 * Copies migration data from a source database reader into target stores: recent searches, export
 * settings, one combined settings object, and tag source instances with their tag combination
 * paths. Each step runs inside a Timings scope and prints its progress to the console. Tag mapping
 * copies source instances first and records their new ids, and the combination read then uses
 * those ids. Small static helpers test id maps and look up folders and groups by path or name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.StartupServices;
using CyveTor.Client.Win.Migrator.Commands.Migrate;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Extensions;

internal partial class MigrationStartupService : IStartupService
{
    private async Task CopyRecentSearchSettingsAsync(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        using (Timings.Start("Migrating recent searches..."))
        {
            Console.WriteLine("Migrating recent searches...");

            var sourceEntries = sourceDatabaseReader.ReadRecentSearches(migrationInfo, cancellationToken);
            // When the reader returns null, the step ends without writing anything.
            if (sourceEntries == null)
                return;

            await recentSearchesDatabase.WriteRecentSearchesAsync(sourceEntries, cancellationToken).ConfigureAwait(false);
        }
    }

    private async Task MigrateExportSettingsAsync(CancellationToken cancellationToken)
    {
        using (Timings.Start("Migrating export settings..."))
        {
            Console.WriteLine("Migrating export settings...");

            var sourceSettings = sourceDatabaseReader.GetQuickBooksSettings(cancellationToken);
            // A null result skips the write, as with recent searches.
            if (sourceSettings == null)
                return;

            await quickBooksSettingsDatabase.WriteAllSettingsAsync(sourceSettings, cancellationToken).ConfigureAwait(false);
        }
    }

    private async Task MigrateDynamicSettingsAsync(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        using (Timings.Start("Migrating settings..."))
        {
            Console.WriteLine("Migrating settings...");

            // The four Apply calls share this one instance by ref, so each may change or replace
            // it before the single write.
            var targetSettings = new DynamicSettings();
            ApplySourceSettings(migrationInfo, ref targetSettings, cancellationToken);
            ApplyExportSettings(ref targetSettings, cancellationToken);
            ApplyActiveTagSettings(ref targetSettings, cancellationToken);
            ApplyRecentSearchSettings(ref targetSettings, cancellationToken);

            await settingsDatabase.WriteSettingsAsync(targetSettings, cancellationToken).ConfigureAwait(false);
        }
    }

    private async Task MigrateTagMappingsAsync(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        using (Timings.Start("Migrating export tagArchivePath mappings..."))
        {
            Console.WriteLine("Migrating export tagArchivePath mappings...");

            var tagSourceInstances = sourceDatabaseReader.GetTagSourceInstances(migrationInfo, cancellationToken);
            // Maps each source id (Item1) to the id of its new copy; for example, source 5 copied
            // as 12 gives {5: 12}. Add throws on a repeated source id.
            var tagSourceInstanceMap = new Dictionary<int, int>();
            foreach (var tuple in tagSourceInstances)
            {
                var instance = await tagSourceInstanceDatabase.CopyTagSourceInstanceMetadataAsync(tuple.Item2, cancellationToken).ConfigureAwait(false);
                tagSourceInstanceMap.Add(tuple.Item1, instance.Id);
            }

            // The map goes into this read, so the loop above must finish first.
            var combinations = sourceDatabaseReader.GetAllTagCombinationPaths(tagSourceInstanceMap, cancellationToken);
            foreach (var combinationDto in combinations)
                await tagCombinationListDatabase.CopyTagCombinationMetadataAsync(combinationDto, cancellationToken).ConfigureAwait(false);
        }
    }

    private static bool IsNotMapped(Dictionary<int, int> idMap, int id) => !idMap.ContainsKey(id);

    /// <summary>
    /// Uses exact string equality, unlike the case-insensitive helpers, and First throws when no
    /// folder matches.
    /// </summary>
    private static SourceFolder FindFolder(Dictionary<int, SourceFolder> folders, string path) => folders.Values.First(f => f.RelativePath == path);

    /// <summary>
    /// All returns true for an empty dictionary.
    /// </summary>
    private static bool AllFoldersMatch(Dictionary<int, SourceFolder> folders, string name) => folders.Values.All(f => f.RelativePath.EqualsIgnoreCaseTyped(name));

    /// <summary>
    /// First throws when no group name matches.
    /// </summary>
    private static SourceGroup FindGroup(Dictionary<int, SourceGroup> groups, string name) => groups.Values.First(f => f.GroupName.EqualsIgnoreCaseTyped(name));

    private static bool AllGroupsMatch(Dictionary<int, SourceGroup> groups, string name) => groups.Values.All(f => f.GroupName.EqualsIgnoreCaseTyped(name));
}

/*
 * Runs a one-time data migration at startup: loads the saved migration info, runs each migration
 * step in a fixed order, then marks the migration as completed. Each step is awaited before the
 * next starts, so later steps see the effects of earlier ones. The first step reads the source
 * settings, may copy a migration folder into global settings, and clears the target core database
 * in a transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.StartupServices;
using CyveTor.Client.Win.Migrator.Commands.Migrate;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Logging;

internal partial class MigrationStartupService: IStartupService
{
	public Task StopAsync(CancellationToken cancellationToken)
	{
		return Task.FromResult(true);
	}

	public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
	{
        var info = MigrationInfo.Load();

        // If any step throws, the later steps and SetCompleted are skipped.
        await MigrateDbStatistics(cancellationToken).ConfigureAwait(false);
        await MigrateSettingsIncludingTagsToClient(info, cancellationToken).ConfigureAwait(false);
        await MigrateActivitiesToClient(info, cancellationToken).ConfigureAwait(false);

        await MigrateTimelinePropertiesToClient(info, cancellationToken).ConfigureAwait(false);

        await MigrateRecentSearchesToClient(info, cancellationToken).ConfigureAwait(false);

        // Reached only after every step above finished without an exception.
        MigrationInfo.SetCompleted(true);

        return StartupServiceStartResult.Executed;
    }

    private async Task MigrateDbStatistics(CancellationToken cancellationToken)
    {
        using (ManicTimeMigratorLogger.Measure("Migrate database statistics", null))
        {
            var settings = sourceDatabaseReader.ReadSettings(cancellationToken);
            // With no source settings, the folder copy and the database clear are both skipped.
            if (settings == null)
            {
                ManicTimeMigratorLogger.Log("Source database settings not found");
                return;
            }

            // The folder is copied only when it is non-empty and either UseMigrationFolder is
            // false, or it is null and the folder equals the current client migration folder; true
            // never copies.
            if (!string.IsNullOrEmpty(settings.MigrationFolder)
                && (settings.UseMigrationFolder == false
                    || settings.UseMigrationFolder == null && string.Equals(settings.MigrationFolder, ClientAppFolders.GetCurrent().MigrationFolder)))
            {
                using (var globalSettingsUpdater = await globalAppSettings.WaitCreateUpdater(cancellationToken).ConfigureAwait(false))
                {
                    globalSettingsUpdater.SetValue("MigrationFolder", settings.MigrationFolder);
                    await globalSettingsUpdater.Write(cancellationToken).ConfigureAwait(false);
                }
            }

            using (var transaction = await sqlDatabase.BeginTransactionAsync(cancellationToken).ConfigureAwait(false))
            {
                // If ClearAsync throws, Commit is never called.
                await targetCoreDatabase.ClearAsync(transaction, settings.ClientAppFolderPath, cancellationToken).ConfigureAwait(false);
                transaction.Commit();
            }
        }
    }

    private static IEnumerable<SourceTimeline> OrderTimelines(IEnumerable<SourceTimeline> timelines)
    {
        // Ascending: lowest HotScore first, ties broken by smaller ActivityCount; e.g.
        // (5,1),(2,9),(2,3) become (2,3),(2,9),(5,1).
        return timelines.OrderBy(x => x.HotScore).ThenBy(x => x.ActivityCount);
    }
}

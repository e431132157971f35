/*
 * Prepares data migration from a source database into target-side databases and settings. The
 * constructor stores the target databases and services it is handed and builds two dependencies of
 * its own from the migrate configuration: a SQL database over the SQLite provider, and a reader
 * over the source database. The two Apply methods read tag shortcuts and pinned tags through that
 * source reader and fold them into a DynamicSettings value passed by reference. Each Apply step
 * runs inside a scope object that is disposed when the step ends.
 */
using System.Linq;
using System.Threading;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.DeviceInformation;
using Oblatix.ManicTime.Shared.StartupServices;
using CyveTor.Client.Win.Migrator.Commands.Migrate;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Core;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.PinnedTags;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Statistics;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagShortcuts;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource;
using Shared.Storage.AppSettings;
using Shared.Storage.Databases.Sql;
using Shared.Storage.QuickBooksSettings;
using Shared.Storage.Sqlite;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;
using Shared.Storage.Timesheets;

partial class MigrationStartupService : IStartupService
{
    private readonly TargetCoreDatabase targetCoreDatabase;
    private readonly IDeviceInfoReader deviceInfoReader;
    private readonly ISqlDatabase sqlDatabase;
    private readonly ITimelineService timelineService;
    private readonly IChangeLogEntityKeyIndexDatabase changeLogEntityKeyIndexDatabase;
    private readonly GlobalAppSettings globalAppSettings;
    private readonly ProgressReport progressReport;
    private readonly StatisticsDatabase statisticsDatabase;
    private readonly TimesheetDatabase timesheetDatabase;
    private readonly LastActiveTagDatabase lastActiveTagDatabase;
    private readonly RecentSearchesDatabase recentSearchesDatabase;
    private readonly QuickBooksSettingsDatabase quickBooksSettingsDatabase;
    private readonly SettingsDatabase settingsDatabase;
    private readonly TagSourceInstanceDatabase tagSourceInstanceDatabase;
    private readonly TagCombinationListDatabase tagCombinationListDatabase;
    private readonly global::MigrationContext migrationContext;
    private readonly SourceDatabaseReader sourceDatabaseReader;
    private const double ProgressCap = 95;

    public MigrationStartupService(
        MigrateConfiguration conf,
        SqliteSqlDatabaseProvider sqlDatabaseProvider,
        TargetCoreDatabase targetCoreDatabase,
        IDeviceInfoReader deviceInfoReader,
        ITimelineService timelineService,
        IChangeLogEntityKeyIndexDatabase entityKeyIndexDatabase,
        GlobalAppSettings globalAppSettings,
        ProgressReport progressReport,
        StatisticsDatabase statisticsDatabase,
        TimesheetDatabase timesheetDatabase,
        LastActiveTagDatabase lastActiveTagDatabase,
        RecentSearchesDatabase recentSearchesDatabase,
        QuickBooksSettingsDatabase quickBooksSettingsDatabase,
        SettingsDatabase settingsDatabase,
        TagSourceInstanceDatabase sourceInstanceDatabase,
        TagCombinationListDatabase tagCombinationListDatabase,
        global::MigrationContext migrationContext)
    {
        this.targetCoreDatabase = targetCoreDatabase;
        this.globalAppSettings = globalAppSettings;
        this.progressReport = progressReport;
        // The SQL database has three inputs: a string setting taken from a snapshot of the global
        // app settings under a resource-string key, the migration settings read from conf, and
        // null as the last factory argument; the result is wrapped with the SQLite provider.
        sqlDatabase = SqlDatabaseWrapper.CreateDatabase(
            sqlDatabaseProvider,
            SqlDatabaseFactory.Create(
                SettingsSnapshotProvider.GetSnapshot(globalAppSettings).Get<string>(StringResources.Get(15853)),
                MigrationSettingsReader.Read(conf),
                null
            )
        );
        this.statisticsDatabase = statisticsDatabase;
        this.timesheetDatabase = timesheetDatabase;
        this.lastActiveTagDatabase = lastActiveTagDatabase;
        this.recentSearchesDatabase = recentSearchesDatabase;
        this.quickBooksSettingsDatabase = quickBooksSettingsDatabase;
        this.settingsDatabase = settingsDatabase;
        tagSourceInstanceDatabase = sourceInstanceDatabase;
        this.tagCombinationListDatabase = tagCombinationListDatabase;
        this.deviceInfoReader = deviceInfoReader;
        this.timelineService = timelineService;
        changeLogEntityKeyIndexDatabase = entityKeyIndexDatabase;
        this.migrationContext = migrationContext;
        // Source and migration settings are both read from the same conf, so this reader and the
        // SQL database above share one migration configuration. Both Apply methods rely on this
        // reader having been set here.
        sourceDatabaseReader = SourceReaderFactory.Create(
            SourceSettingsReader.Read(conf),
            MigrationSettingsReader.Read(conf)
        );
    }

    /// <summary>
    /// The settings are taken by ref so that the new value returned by DynamicSettingsUpdater.Set
    /// replaces the caller's own variable. When the source yields no shortcuts, the caller's
    /// settings stay exactly as they were passed in.
    /// </summary>
    private void ApplyTagShortcuts(ref DynamicSettings dynamicSettings, CancellationToken cancellationToken)
    {
        // The scope object lives for the whole read-and-set step and is disposed when the step
        // ends, including when reading throws.
        using (DisposableFactory.Create(StringResources.Get(15827), null))
        {
            TagShortcut[] tagShortcuts = TagShortcutReader.Read(sourceDatabaseReader, cancellationToken);
            // An empty array is skipped, so any value the settings already hold under this key is
            // left untouched.
            if (tagShortcuts.Any())
                dynamicSettings = DynamicSettingsUpdater.Set(dynamicSettings, StringResources.Get(15810), tagShortcuts);
        }
    }

    private void ApplyPinnedTags(ref DynamicSettings dynamicSettings, CancellationToken cancellationToken)
    {
        using (DisposableFactory.Create(StringResources.Get(14893), null))
        {
            PinnedTag[] pinnedTags = PinnedTagReader.Read(sourceDatabaseReader, cancellationToken);
            // Unlike the shortcuts, only null is skipped here. An empty pinned-tag array is still
            // written, replacing whatever the settings held under this key.
            if (pinnedTags != null)
                dynamicSettings = DynamicSettingsUpdater.Set(dynamicSettings, StringResources.Get(14878), pinnedTags);
        }
    }
}

/*
 * Shared fixtures for the tests. CapturedOutput joins the static Output sink list for its lifetime
 * and records each formatted line. TestDataDirectory makes a unique temporary data directory with
 * settings initialized over it. MtcContainer builds the container that commands resolve from.
 * Tests create a data directory first, build the container from it, and wrap the command runs they
 * check in a CapturedOutput.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Finkit.ManicTime.Shared.AppSettings;
using Mtc;
using Mtc.Outputs;
using Xunit;

// Output is one static list of sinks, so tests that read it must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Collects what the commands write through Output while it is alive.
    /// </summary>
    public sealed class CapturedOutput : IOutput, IDisposable
    {
        public List<string> Lines { get; } = new List<string>();

        /// <summary>
        /// Joining in the constructor and leaving in Dispose ties capture to a using block.
        /// </summary>
        public CapturedOutput() => Output.Outs.Add(this);

        public string Text => string.Join("\n", Lines);

        /// <summary>
        /// With no arguments the text is kept as it is, so braces in a plain message aren't parsed
        /// as format items.
        /// </summary>
        public void WriteLine(string format, params object[] args) =>
            Lines.Add(args == null || args.Length == 0 ? format : string.Format(format, args));

        /// <summary>
        /// Buffering and console mode do nothing here; each line is recorded as soon as it is
        /// written.
        /// </summary>
        public void StartBuffer() { }
        public void FlushBuffer() { }
        public void SetConsoleMode(bool consoleMode) { }

        public void Dispose() => Output.Outs.Remove(this);
    }

    /// <summary>
    /// A fresh data directory, and settings initialized over it as Program's start does.
    /// </summary>
    public sealed class TestDataDirectory : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps the directories of different tests apart.
        /// </summary>
        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "mtc-tests-" + Guid.NewGuid().ToString("N"));

        public GlobalAppSettings Settings { get; } = new GlobalAppSettings();

        public TestDataDirectory()
        {
            Directory.CreateDirectory(Path);
            // Settings are initialized once, from a snapshot whose data directory is Path.
            Settings.Initialize(new GlobalAppSettingsSnapshot(Path));
        }

        public string File(string name) => System.IO.Path.Combine(Path, name);

        public void Dispose()
        {
            // An IOException during deletion is ignored, so a leftover file doesn't fail the test.
            try { Directory.Delete(Path, true); } catch (IOException) { }
        }
    }
}

namespace Tests
{
    using System.Threading;
    using Autofac;
    using Finkit.ManicTime.Common;
    using Finkit.ManicTime.Common.Messaging;
    using Finkit.ManicTime.Common.Servers;
    using Finkit.ManicTime.Shared.Screenshots.Storage;
    using Finkit.ManicTime.Shared.Screenshots.Storage.Store;
    using Finkit.ManicTime.Tracker.Backup;
    using Mtc.Commands;
    using Shared.ScreenshotStorage.LocalDisk;
    using Shared.Storage.DatabaseBackup;
    using Shared.Storage.DatabaseEncryption;
    using Shared.Storage.Sqlite;
    using Shared.Storage.Sqlite.DatabaseBackup;
    using Shared.Storage.Sqlite.DatabaseEncryption;
    using Shared.Storage.Sqlite.DocumentDb;
    using Shared.Storage.Sqlite.Reporting.ActivityReport;

    /// <summary>
    /// The container that Program and MtcModule build, with the command types listed here: MtcModule
    /// finds them through the assembly's exported types, which include WPF windows that don't load
    /// here.
    /// </summary>
    public static class MtcContainer
    {
        /// <summary>
        /// CommandFactory is given this list to look up names in; help lists all of them except
        /// itself.
        /// </summary>
        public static readonly Type[] CommandTypes =
        {
            typeof(Mtc.Commands.Backup.BackupCommand), typeof(Mtc.Commands.Export.ExportCommand),
            typeof(Mtc.Commands.Help.HelpCommand), typeof(Mtc.Commands.Restore.RestoreCommand),
            typeof(Mtc.Commands.SetPassword.SetPasswordCommand), typeof(Mtc.Commands.Wait.WaitCommand),
        };

        public static IContainer Build(TestDataDirectory data, CancellationToken cancellationToken = default)
        {
            var builder = new ContainerBuilder();
            // Services share the data directory's settings instance, the same one the tests read
            // back.
            builder.RegisterInstance(data.Settings);
            builder.RegisterInstance(new SynchronizationContext());
            builder.RegisterInstance(new CommandExecutionContext(cancellationToken));
            builder.RegisterModule<CommonModule>();
            builder.RegisterModule<CyveTor.Client.ManicTimeClientModule>();

            foreach (var commandType in CommandTypes) builder.RegisterType(commandType);
            // The factory resolves each command type through the container, so every Create gets
            // an instance with its dependencies.
            builder.Register(c => new CommandFactory(CommandTypes, c.Resolve<IComponentContext>().Resolve)).SingleInstance();
            builder.RegisterType<SqliteDocumentDatabaseConnectionInfoProvider>().SingleInstance();
            builder.RegisterType<SqliteActivityReportDatabaseProvider>().SingleInstance();
            builder.RegisterType<SqliteDatabaseBackupService>().As<IDatabaseBackupService>().SingleInstance();
            builder.RegisterType<SqliteDatabaseEncryptionService>().As<IDatabaseEncryptionService>().SingleInstance();
            builder.RegisterType<SqliteConnectionStringFactory>().As<ISqliteConnectionStringFactory>().SingleInstance();
            builder.RegisterType<ScreenshotStore>().SingleInstance();
            builder.RegisterType<ScreenshotStoragePathResolver>().SingleInstance();
            builder.RegisterType<ScreenshotDirectoryBuilder>().SingleInstance();
            builder.RegisterType<LocalDiskScreenshotStorageProvider>().As<IScreenshotStorageProvider>().SingleInstance();
            builder.RegisterType<LocalDiskScreenshotStoragePathResolver>().As<IScreenshotStoragePathResolver>().SingleInstance();
            builder.RegisterType<BackupService>().SingleInstance();
            builder.RegisterModule<MessagingModule>();
            // Settings updates go to the tracker settings file inside the test's data directory.
            builder.Register(c => new SettingsFileUpdater(data.File(GlobalAppSettings.TrackerSettingsFileName))).SingleInstance();
            builder.RegisterModule<ServersModule>();
            return builder.Build();
        }

        /// <summary>
        /// Gives null for an unknown name, as CommandFactory.Create does.
        /// </summary>
        public static ICommand Command(this IContainer container, string name) => container.Resolve<CommandFactory>().Create(name);
    }
}

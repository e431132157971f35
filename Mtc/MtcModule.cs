/*
 * Registers with Autofac every command class found in this assembly, plus the singleton services
 * the commands rely on: SQLite storage, backup and encryption, local-disk screenshot storage,
 * messaging, server modules and a settings file updater. The command types are found by reflection
 * once per Load. The same array feeds both the per-type registrations and the CommandFactory, so
 * the factory only receives types the container can build. The settings updater is created on
 * first resolve from the data directory in GlobalAppSettings, so those settings must already be
 * initialized by then.
 */
using System;
using System.Linq;
using System.Reflection;
using Autofac;
using JetBrains.Annotations;
using Finkit.ManicTime.Common.Messaging;
using Finkit.ManicTime.Common.Servers;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Helpers;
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
using System.IO;

namespace Mtc
{
   [UsedImplicitly]
   public class MtcModule : Autofac.Module
   {
      protected override void Load(ContainerBuilder builder)
      {
         // This one array is captured by the factory lambda below, keeping the factory's list and
         // the registered types identical.
         Type[] commandTypes = FindCommandTypes(Assembly.GetExecutingAssembly());

         // Each command is registered as its own concrete type with Autofac's default lifetime,
         // giving a new instance per resolve.
         commandTypes.Each(t => builder.RegisterType(t));

         builder.Register(c =>
            {
               // IComponentContext is resolved again here because the context passed to a
               // registration lambda is only valid during that resolve; the resolved one can be
               // kept in the singleton factory.
               return new CommandFactory(commandTypes, c.Resolve<IComponentContext>().Resolve);
            })
            .SingleInstance();

         builder.RegisterType<SqliteDocumentDatabaseConnectionInfoProvider>().SingleInstance();
         builder.RegisterType<SqliteActivityReportDatabaseProvider>().SingleInstance();

         builder.RegisterType<SqliteDatabaseBackupService>()
            .As<IDatabaseBackupService>()
            .SingleInstance();

         builder.RegisterType<SqliteDatabaseEncryptionService>()
            .As<IDatabaseEncryptionService>()
            .SingleInstance();

         builder.RegisterType<SqliteConnectionStringFactory>()
            .As<ISqliteConnectionStringFactory>()
            .SingleInstance();

         builder.RegisterType<ScreenshotStore>().SingleInstance();
         builder.RegisterType<ScreenshotStoragePathResolver>().SingleInstance();
         builder.RegisterType<ScreenshotDirectoryBuilder>().SingleInstance();
         builder.RegisterType<LocalDiskScreenshotStorageProvider>()
             .As<IScreenshotStorageProvider>()
             .SingleInstance();

         builder.RegisterType<LocalDiskScreenshotStoragePathResolver>()
             .As<IScreenshotStoragePathResolver>()
             .SingleInstance();

         builder.RegisterType<BackupService>().SingleInstance();

         builder.RegisterModule<MessagingModule>();


         builder.Register(c => CreateSettingsFileUpdater(c))
            .SingleInstance();

         builder.RegisterModule<ServersModule>();
      }

      private Type[] FindCommandTypes(Assembly assembly)
      {
         // GetExportedTypes returns only public types, so a command class must be public, concrete
         // and implement ICommand to be found.
         return assembly.GetExportedTypes()
              .Where(t => t.IsClass && !t.IsAbstract && t.ImplementsInterface<ICommand>())
            .ToArray();
      }


      private SettingsFileUpdater CreateSettingsFileUpdater(IComponentContext componentContext)
      {
         // For example, a data directory of C:\Data gives C:\Data\ManicTimeTrackerSettings.json.
         return new SettingsFileUpdater(
            Path.Combine(componentContext
               .Resolve<GlobalAppSettings>()
               .GetSnapshot()
               .DataDir(), "ManicTimeTrackerSettings.json")
         );
      }

   }
}

/*
 * Runs one database backup from the "backup" command line. Execute parses the arguments with
 * BackupCommandArguments and, if there is a parse error, prints it and returns. Otherwise it
 * resolves directory variables in the backup path, chooses a name and a timestamp, and blocks on
 * BackupService.BackupAsync, passing the database password from a settings snapshot. Progress
 * responses are discarded, and text messages from the service are written to Output. A failure is
 * logged and printed along with the logs directory.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Backup.Messaging;
using Finkit.ManicTime.Common.UserSettings;
using Finkit.ManicTime.Tracker.Backup;

namespace Mtc.Commands.Backup {
    /// <summary>
    /// Runs the backup in-process through BackupService and cannot be cancelled, so it passes
    /// CancellationToken.None.
    /// </summary>
    public class BackupCommand : ICommand {
        private readonly BackupService _backupService;
        private readonly GlobalAppSettings _globalAppSettings;

        public BackupCommand(BackupService backupService, GlobalAppSettings globalAppSettings) {
            _backupService = backupService;
            _globalAppSettings = globalAppSettings;
        }

        public string Info {
            get { return "Creates ManicTime database backup"; }
        }

        public bool CanCancel {
            get { return false; }
        }

        public void Help() {
            Output.WriteLine(Info);
            Output.WriteLine();
            Output.WriteLine("Usage: mtc backup <backup directory> [/d:<db directory>]");
            Output.WriteLine("                                     [/f:<file name> | /n:<name>]");
            Output.WriteLine("                                     [/o | /k:<keep backup count>]");
            Output.WriteLine();
            Output.WriteLine("  <backup directory>      Backup directory");
            Output.WriteLine("  /d:<db directory>       Database directory");
            Output.WriteLine("                          If not set, default database directory will be used");
            Output.WriteLine("  /f:<name>               Backup file name");
            Output.WriteLine("  /n:<name>               Backup name");
            Output.WriteLine("                          File name will be generated using current date");
            Output.WriteLine("  /l:<feature list>       Comma-separated list of backup features");
            Output.WriteLine("                          Available features:");
            Output.WriteLine("                          CoreDatabase (default option)");
            Output.WriteLine("                          ReportsDatabase");
            Output.WriteLine("  /o                      Overwrite existing backup");
            Output.WriteLine("  /k:<keep count>         Number of backups to keep - older backups will be deleted");
            Output.WriteLine("");
            Output.WriteLine(@"Example:  mtc backup c:\backup");
        }

        public CommandResult Execute(string[] args) {
            // The snapshot is taken before parsing, so the password and the logs directory shown
            // on failure come from the same settings state.
            var globalAppSettingsSnapshot = _globalAppSettings.GetSnapshot();
            var arguments = new BackupCommandArguments(args);

            if (!string.IsNullOrEmpty(arguments.Error)) {
                Output.WriteLine(arguments.Error);
                // A parse error returns the same result as a finished backup, and no help text is
                // printed after the message.
                return new CommandResult(null, waitForCloseButton: true);
            }

            try {
                // Without /l, a one-element array holding the enum's default value is passed; the
                // help lists CoreDatabase as the default feature.
                var backupFeatures = arguments.BackupFeatures ?? new BackupFeature[1];

                // Naming works like this: with /f:daily the name "daily" is used and the timestamp
                // is null. With /n:weekly the name is "weekly" and the current time is passed.
                // With neither, "ManicTimeBackup" and the current time are used. Wait blocks until
                // the backup ends, and a failure in the task reaches the catch below as an
                // AggregateException.
                _backupService.BackupAsync(
                    DirectoryVariablesResolver.ResolveDirectoryVariables(arguments.BackupDirectory),
                    arguments.DatabaseDirectory,
                    arguments.BackupFileName ?? arguments.BackupName  ?? "ManicTimeBackup",
                    backupFeatures,
                    arguments.BackupFileName == null ? Clock.DateTimeNow() : (DateTime?) null,
                    arguments.OverwriteOld, 
                    arguments.NoOfBackupsToKeep,
                    globalAppSettingsSnapshot.GetDatabasePassword(),
                    (BackupProgressResponse _, CancellationToken __) => Task.CompletedTask,
                    format => Output.WriteLine(format),
                    CancellationToken.None)
                .Wait();
            } catch (Exception exception) {
                // The full exception goes to the application log, while the console shows only its
                // message.
                ApplicationLog.WriteError(exception);
                Output.WriteLine("Error backing up database: {0}", exception.Message);
                Output.WriteLine("See log for more details: {0}", globalAppSettingsSnapshot.LogsDir());
            }

            return new CommandResult(null, waitForCloseButton: true);
        }
    }
}

/*
 * Sets, changes or removes the database password. Execute parses the switches and resolves the
 * database and temporary directories. If process IDs were given, it polls until those processes
 * are gone, then copies both database files to temporary backups. Next it asks the encryption
 * service to re-encrypt and writes the new password into the settings file. If that step fails,
 * the backups are copied back over the originals, and the finally block deletes the backups on
 * every path.
 */
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Common.UserSettings;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Logging;
using Shared.Storage.DatabaseEncryption;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Finkit.ManicTime.Shared;
using Mtc;

namespace Mtc.Commands.SetPassword
{
    public class SetPasswordCommand : ICommand
    {
        private readonly IDatabaseEncryptionService _databaseEncryptionService;
        private readonly GlobalAppSettings _globalAppSettings;
        private readonly SettingsFileUpdater _settingsFileUpdater;
        private readonly IPasswordEncryption _passwordEncryption;
        /// <summary>
        /// Execute passes CancellationToken.None to every call, so this command cannot be
        /// cancelled.
        /// </summary>
        public bool CanCancel => false;

        public SetPasswordCommand(IDatabaseEncryptionService databaseEncryptionService, GlobalAppSettings globalAppSettings, SettingsFileUpdater settingsFileUpdater, IPasswordEncryption passwordEncryption)
        {
            _databaseEncryptionService = databaseEncryptionService;
            _globalAppSettings = globalAppSettings;
            _settingsFileUpdater = settingsFileUpdater;
            _passwordEncryption = passwordEncryption;
        }

        public string Info => "Creates or removes password for ManicTime database";

        public void Help()
        {
            Output.WriteLine(Info);
            Output.WriteLine();
            Output.WriteLine("Usage: mtc setpassword [/d:<db directory>]");
            Output.WriteLine("                       [/o:<old password>]");
            Output.WriteLine("                       [/p:<new password>]");
            Output.WriteLine();
            Output.WriteLine("  /d:<db directory>        Database directory");
            Output.WriteLine("                           If not set, default database directory will be used");
            Output.WriteLine("  /t:<temp directory>      Directory for temporary files");
            Output.WriteLine("                           If not set, database directory will be used");
            Output.WriteLine("  /o:<old password>        Old database password");
            Output.WriteLine("                           Required if database is already password protected");
            Output.WriteLine("  /p:<new password>        New database password");
            Output.WriteLine("                           If not set, database password will be removed ");
            // wait command args
            Output.WriteLine("  /w:<process id list>     Comma-separated id list of processes to wait");
            // shell command arguments
            Output.WriteLine("  /c:<shell command>       Shell command to execute after restore");
            Output.WriteLine("  /ca:<shell command args> Shell command arguments");
            Output.WriteLine("");
            Output.WriteLine("Example: mtc setpassword /p:password");
        }

        public CommandResult Execute(string[] args)
        {
            // A single snapshot supplies both the default data directory and the logs directory
            // shown in error messages.
            var appSettings = _globalAppSettings.GetSnapshot();
            var arguments = new SetPasswordCommandArguments(args);

            // Argument errors are printed and return with no process to start.
            if (!string.IsNullOrEmpty(arguments.Error))
            {
                Output.WriteLine(arguments.Error);
                return new CommandResult(null, true);
            }

            string databaseDirectory = arguments.DatabaseDirectory ?? appSettings.DataDir();
            // Without /t, the backup copies are written next to the original database files.
            string temporaryDirectory = arguments.TemporaryDirectory ?? databaseDirectory;

            var coreFile = Path.Combine(databaseDirectory, "ManicTimeCore.db");
            // The existence flags are captured before any work starts and passed to the encryption
            // service, so a database file that is missing is neither backed up nor encrypted.
            var coreFileExists = File.Exists(coreFile);

            var reportsFile = Path.Combine(databaseDirectory, "ManicTimeReports.db");
            var reportsFileExists = File.Exists(reportsFile);

            // The backup paths use the same file names under the temporary directory, made
            // distinct by PathGenerator with an ".Encrypt" marker.
            var tempCoreFile = PathGenerator.GetNextFreeFilePath(Path.Combine(temporaryDirectory, "ManicTimeCore.db"), ".Encrypt");
            var tempReportsFile = PathGenerator.GetNextFreeFilePath(Path.Combine(temporaryDirectory, "ManicTimeReports.db"), ".Encrypt");

            // This check sits outside the try, so the exception goes to the caller without being
            // logged or printed here.
            if (!Directory.Exists(databaseDirectory))
            {
                throw new DirectoryNotFoundException("Database directory does not exist");
            }

            // The loop polls once a second until no running process has a listed ID; it has no
            // timeout and no cancellation.
            if (arguments.ProcessIds != null)
            {
                Output.WriteLine("Waiting for ManicTime to stop...");

                while (Process.GetProcesses().Select(p => p.Id).Any(id => arguments.ProcessIds.Contains(id))) Thread.Sleep(1000);
            }

            Output.WriteLine("Setting password for database...");

            try
            {
                if (coreFileExists)
                {
                    // The backups are taken before the passwords are decrypted, so a decryption
                    // failure still passes through the finally block that removes them.
                    File.Copy(coreFile, tempCoreFile, true);
                }

                if (reportsFileExists)
                {
                    File.Copy(reportsFile, tempReportsFile, true);
                }

                // A plain /p: or /o: value takes precedence over its encrypted /pe: or /oe: form.
                // If both are absent, null is passed, which the help text describes as removing
                // the password; an encrypted form that can't be decrypted is an error.
                string newPassword = arguments.NewPassword ?? DecryptParameter(arguments.NewPasswordEncrypted);
                string oldPassword = arguments.OldPassword ?? DecryptParameter(arguments.OldPasswordEncrypted);

                try
                {
                    // The call blocks through Wait(), so a failure arrives wrapped in an
                    // AggregateException, and its Message is what gets printed below.
                    _databaseEncryptionService.EncryptAsync(databaseDirectory, newPassword, oldPassword, coreFileExists, reportsFileExists, CancellationToken.None).Wait();

                    // The settings are written only after encryption succeeds. If the commit
                    // fails, the inner catch restores the backups, which reverts the databases as
                    // well.
                    using (var updater = _settingsFileUpdater.GetUpdaterAsync(CancellationToken.None).Result)
                    {
                        updater.SetDatabasePassword(newPassword);
                        updater.CommitAsync(CancellationToken.None).Wait();
                    }

                    // On success, the optional /c command is returned for launch, with arguments
                    // that may be null.
                    return new CommandResult(arguments.ShellCommand != null ?
                        new ProcessStartInfo(arguments.ShellCommand, arguments.ShellCommandArguments) :
                        null, false);
                }
                catch (Exception ex)
                {
                    // The original files are restored from the backups, overwriting whatever the
                    // failed encryption left behind.
                    ApplicationLog.WriteError(ex);

                    if (File.Exists(tempCoreFile))
                    {
                        File.Copy(tempCoreFile, coreFile, true);
                    }

                    if (File.Exists(tempReportsFile))
                    {
                        File.Copy(tempReportsFile, reportsFile, true);
                    }

                    Output.WriteLine("Error setting password for database: " + ex.Message
                        + "\nSee log for more details:\n" + appSettings.LogsDir());
                }
            }
            catch (Exception ex)
            {
                // Errors that land here come from taking the backups, from decrypting a password,
                // or from a failed restore in the inner catch; no restore is attempted.
                ApplicationLog.WriteError(ex);

                Output.WriteLine("Error occurred: " + ex.Message
                    + "\nSee log for more details:\n" + appSettings.LogsDir());
            }
            finally
            {
                // The finally block runs on the success return too, so backups never remain after
                // Execute.
                if (File.Exists(tempCoreFile))
                {
                    File.Delete(tempCoreFile);
                }

                if (File.Exists(tempReportsFile))
                {
                    File.Delete(tempReportsFile);
                }
            }

            // This return is reached only after one of the catch blocks has handled an error.
            return new CommandResult(null, true);
        }

        /// <summary>
        /// A null input stays null, which means no password. A value that cannot be decrypted
        /// throws ArgumentException, and the outer catch in Execute reports it.
        /// </summary>
        private string DecryptParameter(string password) => password == null ? null : _passwordEncryption.DecryptOrNull(password) ?? throw new ArgumentException("Unable to decrypt password parameter.");
    }
}

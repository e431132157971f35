/*
 * Restores ManicTime data from a backup file. Execute validates the parsed arguments, waits for
 * the listed processes, and moves the current core and reports databases aside into the temporary
 * directory. It then fills the data directory from the backup: an .sdf file goes through the
 * external migrator, a .zip is extracted entry by entry (screenshots included), and any other file
 * is copied as the core database. If that step throws, the set-aside databases are moved back over
 * whatever was written. The error is then logged and printed. On success the result carries the
 * optional shell command built from /c and /ca.
 */
using Finkit.ManicTime.Common.UserSettings;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.Screenshots.Storage;
using Finkit.ManicTime.Tracker.Migration;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;

namespace Mtc.Commands.Restore
{
	public partial class RestoreCommand : ICommand
	{
		/// <summary>
		/// Top-level folder in a zip backup whose entries are treated as screenshots; it is also
		/// stripped from their paths before extraction.
		/// </summary>
		private const string _screenshotRoot = "Screenshots";
		/// <summary>
		/// Number of move attempts per database file in MoveDatabaseFile, with a 5-second pause
		/// between failed attempts.
		/// </summary>
		private const int RETRY_COUNT = 3;
		/// <summary>
		/// Used to show the password dialog through Send, which blocks the restore until the dialog
		/// delegate has finished on that context.
		/// </summary>
		private readonly SynchronizationContext _currentSynchronizationContext;
		private readonly IScreenshotStorageProvider _screenshotStorageProvider;
		private readonly ScreenshotDirectoryBuilder _screenshotDirectoryBuilder;
		private readonly GlobalAppSettings _globalAppSettings;
		private readonly SettingsFileUpdater _settingsFileUpdater;
		private readonly Finkit.ManicTime.Common.IPw _ipw;

		public string Info => "Restores ManicTime database from backup";

		public bool CanCancel
		{
			get { return false; }
		}

		public RestoreCommand
		(
			SynchronizationContext currentSynchronizationContext,
			IScreenshotStorageProvider screenshotStorageProvider,
			ScreenshotDirectoryBuilder screenshotDirectoryBuilder,
			GlobalAppSettings globalAppSettings,
			SettingsFileUpdater settingsFileUpdater,
			Finkit.ManicTime.Common.IPw ipw
		)
		{
			_currentSynchronizationContext = currentSynchronizationContext;
			_screenshotStorageProvider = screenshotStorageProvider;
			_screenshotDirectoryBuilder = screenshotDirectoryBuilder;
			_globalAppSettings = globalAppSettings;
			_settingsFileUpdater = settingsFileUpdater;
			_ipw = ipw;
		}

		public void Help()
		{
			Output.WriteLine(Info);
			Output.WriteLine("Warning: ManicTime must not be running during restore");
			Output.WriteLine();
			Output.WriteLine("Usage: mtc restore <backup file path> [/d:<db directory>] [/t:<temp directory>] [/c:<shell command>]");
			Output.WriteLine("                                      [/ca:<shell command args>] [/w:<process id list>]");
			Output.WriteLine();
			Output.WriteLine("  <backup file path>       Backup file path");
			Output.WriteLine("  /d:<db directory>        Data directory");
			Output.WriteLine("                           If not set, default data directory will be used");
			Output.WriteLine("  /t:<temp directory>      Directory for temporary files");
			Output.WriteLine("                           If not set, data directory will be used");
			Output.WriteLine("  /w:<process id list>     Comma-separated id list of processes to wait");
			Output.WriteLine("  /c:<shell command>       Shell command to execute after restore");
			Output.WriteLine("  /ca:<shell command args> Shell command arguments");
			Output.WriteLine("");
			Output.WriteLine("Example:  mtc restore c:\\backup\\ManicTime.zip");
		}

		public CommandResult Execute(string[] args)
		{
			var arguments = new RestoreCommandArguments(args);
			if (!string.IsNullOrEmpty(arguments.Error))
			{
				Output.WriteLine(arguments.Error);
				return new CommandResult(null, waitForCloseButton: true);
			}

			var globalAppSettingsSnapshot = _globalAppSettings.GetSnapshot();

			// The data directory falls back to the settings' DataDir, and the temporary directory
			// falls back to the data directory, so by default the set-aside copies sit beside the
			// live files.
			string databaseDirectory = arguments.DatabaseDirectory ?? globalAppSettingsSnapshot.DataDir();
			string temporaryDirectory = arguments.TemporaryDirectory ?? databaseDirectory;
			try
			{
				if (!File.Exists(arguments.BackupFilePath))
				{
					throw new FileNotFoundException("Backup file does not exist");
				}

				if (!Directory.Exists(databaseDirectory))
				{
					throw new DirectoryNotFoundException("Database directory does not exist");
				}

				string databasePath = Path.Combine(databaseDirectory, "ManicTimeCore.db");
				string reportsDatabasePath = Path.Combine(databaseDirectory, "ManicTimeReports.db");
				string temporaryDatabasePath = Path.Combine(temporaryDirectory, "ManicTimeCore.db").GetNextFreeFilePath(".Restore");
				string temporaryReportsDatabasePath = Path.Combine(temporaryDirectory, "ManicTimeReports.db").GetNextFreeFilePath(".Restore");

				Output.WriteLine("Waiting for ManicTime to stop...");
				WaitForProcessShutdown(arguments.ProcessIds);

				// A false return (core database file absent, or the reports move reporting false)
				// ends the command without restoring. A move that still fails after its retries
				// throws into the outer catch instead.
				if (!MoveDatabaseFiles(ref databasePath, ref temporaryDatabasePath, ref reportsDatabasePath, ref temporaryReportsDatabasePath))
				{
					return new CommandResult(null, waitForCloseButton: true);
				}

				try
				{
					Output.WriteLine("Restoring data from '" + arguments.BackupFilePath + "' to '" + databasePath + "'");
					if (!File.Exists(arguments.BackupFilePath))
					{
						throw new ArgumentException("Backup file not found.");
					}

					// The switch compares extensions case-sensitively, so only lowercase ".sdf"
					// and ".zip" select the special paths.
					switch (Path.GetExtension(arguments.BackupFilePath))
					{
						case ".sdf":
							RestoreFromSdf(ref arguments, ref databaseDirectory, ref temporaryDirectory);
							break;
						case ".zip":
							RestoreFromZip(ref arguments, ref databasePath, ref reportsDatabasePath);
							break;
						default:
							// File.Copy does not overwrite; it works because the core database was
							// moved aside before this point.
							File.Copy(arguments.BackupFilePath, databasePath);
							break;
					}
					Output.WriteLine("Data restored successfully!");
				}
				catch (Exception)
				{
					// Overwrites whatever the failed restore had already written in their place.
					File.Move(temporaryDatabasePath, databasePath, overwrite: true);
					// reports database may not exist if the backup was older and not yet migrated using newer version
					if (File.Exists(temporaryReportsDatabasePath))
					{
						File.Move(temporaryReportsDatabasePath, reportsDatabasePath, overwrite: true);
					}
					Output.WriteLine("Current databases moved back to original location.");
					throw;
				}

				// A ProcessStartInfo is created only when /c was given; /ca supplies its
				// arguments, which may be null.
				return new CommandResult(processStartInfo: arguments.ShellCommand != null ? new ProcessStartInfo(arguments.ShellCommand, arguments.ShellCommandArguments) : null, true);
			}
			catch (Exception ex)
			{
				// Every failure, including one rethrown after the rollback, ends here. It is
				// logged and printed with the logs location, and the method then returns a normal
				// result instead of throwing.
				ApplicationLog.WriteError(ex);
				Output.WriteLine("Error restoring data: " + ex.Message + "\nSee log for more details:\n" + _globalAppSettings.GetSnapshot().LogsDir());
			}

			return new CommandResult(null, waitForCloseButton: true);
		}

		/// <summary>
		/// Builds the migrator's argument list and runs ManicTimeClientMigrator.exe from the
		/// application's Migrator folder, blocking on .Result. Each output line goes to the info
		/// log, and the integer the runner yields is returned for RestoreFromSdf to interpret.
		/// </summary>
		private static int Migrate(string databaseDirectory, string temporaryDirectory, RestoreCommandArguments arguments, string? password, string logsDir)
		{
			var migratorArgs = new List<string>
			{
				"migrate",
				"-d", databaseDirectory,
				"-l", Path.GetDirectoryName(logsDir) ?? string.Empty,
				"-t", temporaryDirectory,
				"-s", arguments.BackupFilePath
			};
			// -pwd is added only for a non-empty password, so the first migrator run goes without
			// one.
			if (!string.IsNullOrEmpty(password))
			{
				migratorArgs.Add("-pwd");
				migratorArgs.Add(password);
			}

			return ConsoleAppRunner.RunAsync(
				(startInfo) =>
				{
					string migratorExeDir = Path.Combine(Paths.ApplicationDir, "Migrator");
					startInfo.FileName = Path.Combine(migratorExeDir, "ManicTimeClientMigrator.exe");
					foreach (var migratorArg in migratorArgs)
					{
						// ArgumentList passes each item as a separate argument, so paths or a
						// password containing spaces need no manual quoting.
						startInfo.ArgumentList.Add(migratorArg);
					}
					startInfo.WorkingDirectory = migratorExeDir;
				},
				(line) => ApplicationLog.WriteInfo(line ?? "Unknown."),
				CancellationToken.None
			)
			.Result;
		}

		/// <summary>
		/// Returns false without trying when the source file does not exist. Otherwise it returns
		/// true on the first successful move. Only IOException is retried, after logging it and
		/// sleeping 5 seconds; any other exception propagates at once.
		/// </summary>
		private static bool MoveDatabaseFile(string databasePath, string temporaryDatabasePath, string databaseType)
		{
			if (File.Exists(databasePath))
			{
				for (int attempt = 0; attempt < RETRY_COUNT; attempt++)
				{
					Output.WriteLine("Moving current " + databaseType + " database to temporary location.");
					try
					{
						File.Move(databasePath, temporaryDatabasePath);
						return true;
					}
					catch (IOException e)
					{
						// With RETRY_COUNT 3: attempt 0 leaves 2, attempt 1 leaves 1, and attempt
						// 2 leaves 0, so that failure is rethrown instead of retried.
						int retriesLeft = RETRY_COUNT - attempt - 1;
						if (retriesLeft == 0)
						{
							throw;
						}

						ApplicationLog.WriteError(e);
						Output.WriteLine($"Unable to move {databaseType} database. Please make sure ManicTime is not running.\nRetrying in 5 seconds. {retriesLeft} {(retriesLeft == 1 ? "attempt" : "attempts")} left.");
						Thread.Sleep(5000);
					}
				}
			}

			return false;
		}
		/// <summary>
		/// Scans the entries once. The core and reports databases are picked by exact root-level
		/// name, and entries under the Screenshots folder are collected by a case-insensitive
		/// prefix. A missing core entry throws before anything is written, and so does a failure to
		/// set up screenshot storage, so the caller's rollback restores the moved databases.
		/// </summary>
		private void RestoreFromZip(ref RestoreCommandArguments arguments, ref string databasePath, ref string reportsDatabasePath)
		{
			using (var archiveFstream = File.OpenRead(arguments.BackupFilePath))
			{
				using (var archive = new ZipArchive(archiveFstream, ZipArchiveMode.Read))
				{
					ZipArchiveEntry? databaseEntry = null;
					ZipArchiveEntry? reportsDatabaseEntry = null;
					var screenshotsDirectoryEntries = new List<ZipArchiveEntry>();
					foreach (var entry in archive.Entries)
					{
						switch (entry.FullName)
						{
							case "ManicTimeCore.db":
								databaseEntry = entry;
								break;

							case "ManicTimeReports.db":
								reportsDatabaseEntry = entry;
								break;

							default:
								{
									// The prefix uses the platform's DirectorySeparatorChar, so
									// only entry names that use that separator after the folder
									// name are collected.
									if (entry.FullName.StartsWith($@"{_screenshotRoot}{Path.DirectorySeparatorChar}", StringComparison.OrdinalIgnoreCase))
									{
										screenshotsDirectoryEntries.Add(entry);
									}
									break;
								}
						}
					}

					if (databaseEntry == null)
					{
						throw new ArgumentException("Invalid Backup data, core database not found.");
					}

					bool screenshotsDirectoryEntriesAvailable = screenshotsDirectoryEntries.Any();
					if (screenshotsDirectoryEntriesAvailable)
					{
						try
						{
							_screenshotStorageProvider.EstablishStorageEnvironmentAsync(null, CancellationToken.None).Wait();
						}
						catch (Exception ex)
						{
							throw new InvalidOperationException("Unable to establish screenshots directory.", ex);
						}
					}

					Output.WriteLine("Restoring core database...");
					// ExtractToFile without overwrite relies on the core file having been moved
					// aside first; the reports database is extracted only when the archive
					// contains it.
					databaseEntry.ExtractToFile(databasePath);

					if(reportsDatabaseEntry != null)
					{
						Output.WriteLine("Restoring reports database...");
						reportsDatabaseEntry.ExtractToFile(reportsDatabasePath);
					}

					if (screenshotsDirectoryEntriesAvailable)
					{
						RestoreScreenshots(ref arguments, ref screenshotsDirectoryEntries);
					}
				}
			}
		}

		/// <summary>
		/// Deletes the existing device-level screenshot directory, then extracts each collected
		/// entry beneath the rebuilt target directory, using the entry's path relative to the
		/// Screenshots root. A failing entry is logged and skipped. A failure in the deletion or
		/// directory setup is logged and ends the method. Screenshot problems never propagate to
		/// Execute, so they never trigger the database rollback.
		/// </summary>
		private void RestoreScreenshots(ref RestoreCommandArguments arguments, ref List<ZipArchiveEntry> screenshotsDirectoryEntries)
		{
			try
			{
				Output.WriteLine("Restoring screenshots...");
				_screenshotStorageProvider.DeleteDeviceLevelDirectoryAsync(null, null, CancellationToken.None).Wait();

				var targetDirectory = _screenshotDirectoryBuilder.BuildDeviceLevelDirectory(null, null);
				var entriesCount = screenshotsDirectoryEntries.Count;
				// The progress counter starts at 0, so the last entry prints count-1 of count.
				foreach (var (screenshotEntry, i) in screenshotsDirectoryEntries.Select((x, i) => (x, i)))
				{
					Output.WriteLine($"Restoring screenshots ({i}/{entriesCount})");
					try
					{
						var filePath = GetFilePath(_screenshotRoot, screenshotEntry.FullName);
						var newPath = Path.Combine(targetDirectory.Directory, filePath);
						// An entry whose combined path resolves outside the target directory, for
						// example one containing ".." segments, is rejected and only logged.
						if (!IsInsideDirectory(targetDirectory.Directory, newPath))
						{
							throw new InvalidOperationException("Screenshot entry '" + screenshotEntry.FullName + "' points outside the screenshots directory.");
						}
						IOHelper.PerformIOActionWithRetry(() =>
						{
							var fi = new FileInfo(newPath);
							var dir = fi.Directory;
							if (dir == null)
							{
								// FileInfo.Directory is null only for a root path; such an entry
								// is skipped without extracting.
								return;
							}

							if (!dir.Exists)
							{
								dir.Create();
							}

							// overwrite: true replaces any file already at the target path.
							screenshotEntry.ExtractToFile(newPath, overwrite: true);
						});
					}
					catch (Exception ex)
					{
						ApplicationLog.WriteError(ex);
					}
				}
			}
			catch (Exception ex)
			{
				ApplicationLog.WriteError(ex);
			}
		}

		/// <summary>
		/// Resolves both paths with GetFullPath and makes sure the base ends in a separator. This
		/// way "C:\Shots" does not accept "C:\Shots2\a.png", while "C:\Shots\a.png" passes. The
		/// comparison ignores case, and an empty base means the current directory.
		/// </summary>
		private static bool IsInsideDirectory(string baseDirectory, string path)
		{
			var fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
			if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()) && !fullBase.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
			{
				fullBase += Path.DirectorySeparatorChar;
			}
			return Path.GetFullPath(path).StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
		}

		internal static string GetFilePath(string rootDir, string path)
		{
			// Leading separators are trimmed so that Path.Combine treats the result as relative; a
			// rooted second argument would make Combine discard the target directory.
			return Paths.GetRelativePath(rootDir, path).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
		}

		/// <summary>
		/// Runs the migrator in a loop while it returns 86. The first such result retries with the
		/// password stored in settings, if there is one. Later ones show the password dialog and
		/// retry with the entered text. Any final non-zero result throws. After success, the
		/// settings file is updated with the password actually used.
		/// </summary>
		private void RestoreFromSdf(ref RestoreCommandArguments arguments, ref string databaseDirectory, ref string temporaryDirectory)
		{
			var settings = _globalAppSettings.GetSnapshot();
			Output.WriteLine("Migrating...");
			string? password = null;
			int migrationResult;
			do
			{
				migrationResult = Migrate(databaseDirectory, temporaryDirectory, arguments, password, settings.LogsDir());

				if (migrationResult == 86)
				{
					// password is null only until something has been supplied, so the stored
					// password is tried at most once before the dialog takes over.
					if (password == null && !string.IsNullOrEmpty(settings.GetDatabasePassword()))
					{
						password = settings.GetDatabasePassword();
					}
					else
					{
						bool? passwordDialogResult = null;
						_currentSynchronizationContext.Send((o) =>
						{
							var passwordWindow = new Mtc.Password.PasswordView();
							passwordDialogResult = passwordWindow.ShowDialog();
							if (passwordDialogResult == true)
							{
								password = passwordWindow.txtPassword.Password;
							}
						},
						null);
						
						// Cancelling the dialog leaves migrationResult at 86, so the check below
						// throws "Migrator error. [86]".
						if (passwordDialogResult != true)
						{
							break;
						}
					}
				}
			} while (migrationResult == 86);

			if (migrationResult != 0)
			{
				throw new InvalidOperationException($"Migrator error. [{migrationResult}]");
			}

			var updatedSettings = _globalAppSettings.GetSnapshot(); // snapshot needs to be reloaded after migration because migrator has saved the settings with new password
			// If the migrator never asked for a password, password is still null, so a differing
			// stored value is replaced with null.
			if (updatedSettings.GetDatabasePassword() != password)
			{
				using (var settingsUpdater = _settingsFileUpdater.GetUpdaterAsync(CancellationToken.None).Result)
				{
					settingsUpdater.SetDatabasePassword(password);
					settingsUpdater.CommitAsync(CancellationToken.None).Wait();
				}
			}
			Output.WriteLine("Migration successful.");
		}

		/// <summary>
		/// Moves the core database and then the optional reports database aside. If the second move
		/// reports false or throws, the finally block moves back whatever was already moved.
		/// </summary>
		private static bool MoveDatabaseFiles(ref string databasePath, ref string temporaryDatabasePath, ref string reportsDatabasePath, ref string temporaryReportsDatabasePath)
		{
			// These record only files actually moved, so the finally block moves back nothing that
			// was not moved.
			string? movedDatabase = null;
			string? movedReportsDatabase = null;

			bool moveBack = false;

			try
			{
				// A false here means the core file did not exist; nothing has been moved yet.
				if (!MoveDatabaseFile(databasePath, temporaryDatabasePath, "core"))
				{
					Output.WriteLine("Error restoring core database.");
					moveBack = true;
					return false;
				}

				movedDatabase = temporaryDatabasePath;

				// reports db is optional, so it doesn't have to be present
				if (File.Exists(reportsDatabasePath))
				{
					if (!MoveDatabaseFile(reportsDatabasePath, temporaryReportsDatabasePath, "reports"))
					{
						Output.WriteLine("Error restoring reports database.");
						moveBack = true;
						return false;
					}

					movedReportsDatabase = temporaryReportsDatabasePath;
				}

				return true;
			}
			catch
			{
				moveBack = true;
				throw;
			}
			finally
			{
				if (moveBack)
				{
					if(movedDatabase != null)
					{
						// The moved core database is put back when the later reports move fails.
						File.Move(temporaryDatabasePath, databasePath);
					}
					if(movedReportsDatabase != null)
					{
						File.Move(movedReportsDatabase, reportsDatabasePath);
					}
				}
			}
		}
	}
}

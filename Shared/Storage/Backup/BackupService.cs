using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Backup.Messaging;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Shared.Storage.DatabaseBackup;
using Shared.Storage.Sqlite.DocumentDb;
using Shared.Storage.Sqlite.Reporting.ActivityReport;

namespace Finkit.ManicTime.Tracker.Backup
{
	/// <summary>
	/// Writes one zip archive that holds a copy of each requested database at the top level, under
	/// the database's own file name.
	/// </summary>
	public class BackupService
	{
		private const string DateFormat = "yyyy-MM-dd";

		private readonly IDatabaseBackupService _databaseBackupService;
		private readonly SqliteDocumentDatabaseConnectionInfoProvider _coreDatabaseProvider;
		private readonly SqliteActivityReportDatabaseProvider _reportsDatabaseProvider;
		private readonly GlobalAppSettings _globalAppSettings;

		public BackupService(
			IDatabaseBackupService databaseBackupService,
			SqliteDocumentDatabaseConnectionInfoProvider coreDatabaseProvider,
			SqliteActivityReportDatabaseProvider reportsDatabaseProvider,
			GlobalAppSettings globalAppSettings)
		{
			_databaseBackupService = databaseBackupService;
			_coreDatabaseProvider = coreDatabaseProvider;
			_reportsDatabaseProvider = reportsDatabaseProvider;
			_globalAppSettings = globalAppSettings;
		}

		/// <summary>
		/// With a backupDate the archive is named "backupName yyyy-MM-dd.zip", else backupName as
		/// given. A null databaseDirectory means the data directory. The archive is written beside
		/// its final name and put in place only when complete, so an existing archive is replaced
		/// (with overwriteOld) only by a good one.
		/// </summary>
		public async Task BackupAsync(string backupDirectory, string databaseDirectory, string backupName, BackupFeature[] backupFeatures, DateTime? backupDate, bool overwriteOld, int? noOfBackupsToKeep, string password, Func<BackupProgressResponse, CancellationToken, Task> onProgress, Action<string> log, CancellationToken cancellationToken)
		{
			var settings = _globalAppSettings.GetSnapshot();
			databaseDirectory = databaseDirectory ?? settings.DataDir();

			var coreDatabasePath = _coreDatabaseProvider.GetDatabasePath(databaseDirectory);
			if (!File.Exists(coreDatabasePath))
			{
				throw new FileNotFoundException("Core database not found in '" + databaseDirectory + "'.", coreDatabasePath);
			}

			var archiveName = backupDate.HasValue
				? backupName + " " + backupDate.Value.ToString(DateFormat, CultureInfo.InvariantCulture) + ".zip"
				: backupName;
			var archivePath = Path.Combine(backupDirectory, archiveName);
			if (File.Exists(archivePath) && !overwriteOld)
			{
				throw new IOException("Backup '" + archivePath + "' already exists. Use /o to overwrite it.");
			}

			Directory.CreateDirectory(backupDirectory);
			Directory.CreateDirectory(settings.TempDir());

			var features = backupFeatures.Distinct().ToArray();
			var temporaryArchivePath = archivePath.GetNextFreeFilePath(".tmp");
			var copyPaths = new List<string>();
			try
			{
				using (var archive = ZipFile.Open(temporaryArchivePath, ZipArchiveMode.Create))
				{
					for (var i = 0; i < features.Length; i++)
					{
						string databaseName, databasePath, entryName;
						if (features[i] == BackupFeature.ReportsDatabase)
						{
							databaseName = "reports";
							databasePath = _reportsDatabaseProvider.GetDatabasePath(databaseDirectory);
							entryName = SqliteActivityReportDatabaseProvider.DatabaseFileName;
						}
						else
						{
							databaseName = "core";
							databasePath = coreDatabasePath;
							entryName = SqliteDocumentDatabaseConnectionInfoProvider.DatabaseFileName;
						}

						// The reports database is made later than the core one; an older database
						// directory may not have it yet.
						if (!File.Exists(databasePath))
						{
							log("Skipping " + databaseName + " database, '" + databasePath + "' does not exist.");
							continue;
						}

						log("Backing up " + databaseName + " database '" + databasePath + "'...");
						await onProgress(new BackupProgressResponse("Backing up " + databaseName + " database", i * 100 / features.Length), cancellationToken).ConfigureAwait(false);

						var copyPath = Path.Combine(settings.TempDir(), entryName).GetNextFreeFilePath(".Backup");
						copyPaths.Add(copyPath);
						await _databaseBackupService.BackupAsync(databasePath, copyPath, password, cancellationToken).ConfigureAwait(false);
						archive.CreateEntryFromFile(copyPath, entryName);
					}
				}

				File.Move(temporaryArchivePath, archivePath, overwriteOld);
			}
			finally
			{
				foreach (var copyPath in copyPaths.Where(File.Exists))
				{
					File.Delete(copyPath);
				}

				if (File.Exists(temporaryArchivePath))
				{
					File.Delete(temporaryArchivePath);
				}
			}

			log("Backup saved to '" + archivePath + "'.");
			await onProgress(new BackupProgressResponse("Backup saved", 100), cancellationToken).ConfigureAwait(false);

			if (noOfBackupsToKeep.HasValue && backupDate.HasValue)
			{
				DeleteOldBackups(backupDirectory, backupName, noOfBackupsToKeep.Value, log);
			}
		}

		/// <summary>
		/// Only archives named "backupName yyyy-MM-dd.zip" count as backups of that name; the
		/// date in the name orders them.
		/// </summary>
		private static void DeleteOldBackups(string backupDirectory, string backupName, int noOfBackupsToKeep, Action<string> log)
		{
			var prefix = backupName + " ";
			var oldBackups = Directory.GetFiles(backupDirectory, prefix + "*.zip")
				.Select(path => new
				{
					Path = path,
					DateText = Path.GetFileNameWithoutExtension(path).Substring(prefix.Length)
				})
				.Where(b => DateTime.TryParseExact(b.DateText, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
				.OrderByDescending(b => b.DateText, StringComparer.Ordinal)
				.Skip(noOfBackupsToKeep);

			foreach (var oldBackup in oldBackups)
			{
				log("Deleting old backup '" + oldBackup.Path + "'.");
				File.Delete(oldBackup.Path);
			}
		}
	}
}

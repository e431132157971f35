using System;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Backup.Messaging;

namespace Finkit.ManicTime.Tracker.Backup
{
	// PLACEHOLDER (issue 3)
	public class BackupService
	{
		public Task BackupAsync(string backupDirectory, string backupName, BackupFeature[] backupFeatures, DateTime? backupDate, bool overwriteOld, int? noOfBackupsToKeep, string password, Func<BackupProgressResponse, CancellationToken, Task> onProgress, Action<string> log, CancellationToken cancellationToken) => throw new NotImplementedException();
	}
}

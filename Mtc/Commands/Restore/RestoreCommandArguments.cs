/*
 * Parses the restore arguments. The first item is the backup file path, and the rest are /d:, /t:,
 * /c:, /ca: and /w: switches whose values follow the first colon and are trimmed. Problems are
 * reported through Error rather than exceptions, and most of them stop parsing at once.
 */
using System;
using System.Linq;

namespace Mtc.Commands.Restore
{
	public class RestoreCommandArguments
	{
		public string? Error
		{
			get; private set;
		}

		public string BackupFilePath
		{
			get; private set;
		} = null!;

		public string? DatabaseDirectory
		{
			get; private set;
		}

		public string? TemporaryDirectory
		{
			get; private set;
		}

		public string? ShellCommand
		{
			get; private set;
		}

		public string? ShellCommandArguments
		{
			get; private set;
		}

		public int[]? ProcessIds
		{
			get; private set;
		}

		public RestoreCommandArguments(string[] args)
		{
			// With an empty array BackupFilePath stays null despite its null! initializer, which
			// the check at the end reports.
			if (args.Length > 0)
			{
				BackupFilePath = args[0];
			}

			foreach (string arg in args.Skip(1))
			{
				// The prefixes are case-sensitive, so "/D:" counts as an invalid argument. "/ca:"
				// never matches "/c:", because its third character is 'a'.
				if (arg.StartsWith("/d:"))
				{
					DatabaseDirectory = GetArgumentValue(arg);
					if (string.IsNullOrEmpty(DatabaseDirectory))
					{
						Error = "Invalid database directory";
						return;
					}
				}
				else if (arg.StartsWith("/t:"))
				{
					TemporaryDirectory = GetArgumentValue(arg);
					if (string.IsNullOrEmpty(TemporaryDirectory))
					{
						Error = "Invalid temporary directory";
						return;
					}
				}
				else if (arg.StartsWith("/c:"))
				{
					ShellCommand = GetArgumentValue(arg);
					if (string.IsNullOrEmpty(ShellCommand))
					{
						Error = "Invalid shell command";
						return;
					}
				}
				else if (arg.StartsWith("/ca:"))
				{
					ShellCommandArguments = GetArgumentValue(arg);
				}
				else if (arg.StartsWith("/w:"))
				{
					try
					{
						string? processIdList = GetArgumentValue(arg);
						if (string.IsNullOrEmpty(processIdList)) throw new ArgumentException();
						// "12,34" gives [12, 34], while "12,x" fails conversion and sets Error;
						// parsing then continues with the next argument.
						ProcessIds = processIdList.Split(',').Select(x => Convert.ToInt32(x)).ToArray();
					}
					catch (Exception)
					{
						Error = "Invalid process ID list";
					}
				}
				else
				{
					Error = "Invalid command argument: " + arg;
					return;
				}
			}

			if (BackupFilePath == null)
			{
				Error = "Backup file path not set";
			}
		}

		private static string? GetArgumentValue(string arg)
		{
			int index = arg.IndexOf(':');
			if (index != -1)
			{
				// Only the first colon splits, so "/d: C:\Data " yields "C:\Data". A
				// whitespace-only value returns null.
				var value = arg[(index + 1) ..];
				if (value.Trim() != "")
				{
					return value.Trim();
				}
			}
			return null;
		}
	}
}

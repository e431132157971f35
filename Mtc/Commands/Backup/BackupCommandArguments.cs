/*
 * Turns the "backup" command arguments into properties, setting Error to a message when the input
 * is rejected. The first argument is always taken as the backup directory. Each later argument
 * must be one of /d:, /f:, /n:, /l:, /o or /k:, otherwise parsing stops. After the loop,
 * cross-argument rules require a directory, forbid using /n and /f together, and forbid combining
 * /o with /k. Callers must check Error first, because the other properties may be partly filled
 * when it is set.
 */
using System;
using System.Linq;

namespace Mtc.Commands.Backup {
    /// <summary>
    /// Parses "backup" arguments. Every error except a bad feature list stops parsing immediately.
    /// </summary>
    public class BackupCommandArguments {
        public string Error { get; private set; }
        public string BackupDirectory { get; private set; }
        public string DatabaseDirectory { get; private set; }
        public string BackupFileName { get; private set; }
        public string BackupName { get; private set; }
        public Finkit.ManicTime.Common.BackupFeature[] BackupFeatures { get; private set; }
        public bool OverwriteOld { get; private set; }
        public int? NoOfBackupsToKeep { get; private set; }

        public BackupCommandArguments(string[] args) {
            // The backup directory is the only positional argument.
            if (args.Length >= 1) {
                // Even a switch in this position is taken as the directory: "mtc backup /o" sets
                // BackupDirectory to "/o". With no arguments it stays null and is reported after
                // the loop.
                BackupDirectory = args[0];
            }

            // A repeated switch overwrites its earlier value, so "/k:3 /k:5" keeps 5.
            foreach (var arg in args.Skip(1)) {
                // Matching is case-sensitive, so "/D:x" falls through to the invalid-argument
                // branch.
                if (arg.StartsWith("/d:")) {
                    DatabaseDirectory = GetArgumentValue(arg);
                    if (string.IsNullOrEmpty(DatabaseDirectory)) {
                        Error = "Invalid database directory";
                        return;
                    }
                } else if (arg.StartsWith("/f:")) {
                    BackupFileName = GetArgumentValue(arg);
                    if (string.IsNullOrEmpty(BackupFileName)) {
                        Error = "Invalid backup file name";
                        return;
                    }
                } else if (arg.StartsWith("/n:")) {
                    BackupName = GetArgumentValue(arg);
                    if (string.IsNullOrEmpty(BackupName)) {
                        Error = "Invalid backup name";
                        return;
                    }
                } else if (arg.StartsWith("/l:")) {
                    try {
                        // A missing value makes GetArgumentValue return null and Split throw,
                        // which is caught here like an unknown feature name. Parsing continues, so
                        // a later error can replace this one.
                        BackupFeatures = GetArgumentValue(arg).Split(',')
                            .Select(a => a.Trim(' '))
                            .Select(f => (Finkit.ManicTime.Common.BackupFeature)Enum.Parse(typeof(Finkit.ManicTime.Common.BackupFeature), f))
                            .ToArray();
                    } catch (Exception) {
                        Error = "Invalid features list";
                    }
                } else if (arg == "/o") {
                    OverwriteOld = true;
                } else if (arg.StartsWith("/k:")) {
                    var noOfBackupsToKeep = 0;
                    // A keep count must be a positive integer; zero or negative is rejected.
                    if (!int.TryParse(GetArgumentValue(arg), out noOfBackupsToKeep) || noOfBackupsToKeep <= 0) {
                        Error = "Invalid number of backups";
                        return;
                    }
                    NoOfBackupsToKeep = noOfBackupsToKeep;
                } else {
                    Error = "Invalid command argument: " + arg;
                    return;
                }
            }

            // The directory check comes first, so a missing directory is reported even when /n and
            // /f are both set.
            if (BackupDirectory == null) {
                Error = "Backup directory not set";
                return;
            } else if (BackupName != null && BackupFileName != null) {
                Error = "Backup name and file name cannot be both set";
                return;
            }

            if (OverwriteOld) {
                // Overwriting and keeping a number of backups conflict, so both cannot be set.
                if (NoOfBackupsToKeep > 0) {
                    Error = "Overwrite old and number of backups to keep cannot be both set";
                    return;
                }
            }
        }

        /// <summary>
        /// Splits at the first colon only, so "/d:C:\db" yields "C:\db". A value that is empty or
        /// whitespace-only yields null, which the callers above treat as invalid.
        /// </summary>
        private static string GetArgumentValue(string arg) {
            var separatorIndex = arg.IndexOf(':');
            if (separatorIndex != -1) {
                var val = arg.Substring(separatorIndex + 1);
                if (val.Trim() != "") {
                    return val.Trim();
                }
            }
            return null;
        }
    }
}

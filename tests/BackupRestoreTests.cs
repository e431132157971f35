/*
 * Runs the backup and restore commands end to end against a temporary data directory, with console
 * output captured. The helpers create small SQLite databases, optionally password-protected, that
 * hold one table of text rows, and read those rows back from live files or files extracted from
 * backup archives. The tests cover archive names and contents, overwriting and pruning, waiting
 * for a running process, and rolling back after a failed restore. One test covers the runner that
 * streams a child process's output. Several steps start sleep and sh, so these tests need a
 * Unix-like system.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Tracker.Migration;
using Microsoft.Data.Sqlite;
using Shared.Storage.Sqlite;
using Xunit;

namespace Tests
{
    public class BackupRestoreTests
    {
        /// <summary>
        /// Every helper builds its connection strings with this one factory. A database written
        /// with a password therefore needs the same password to be read.
        /// </summary>
        private static readonly SqliteConnectionStringFactory ConnectionStrings = new SqliteConnectionStringFactory();
        /// <summary>
        /// Local date in the form backup archive names use. A run that crosses midnight between
        /// backup and assertion would look for the wrong name.
        /// </summary>
        private static string Today => DateTime.Now.ToString("yyyy-MM-dd");

        /// <summary>
        /// The caller owns and disposes the opened connection.
        /// </summary>
        private static SqliteConnection Open(string path, string password)
        {
            var connection = new SqliteConnection(ConnectionStrings.Create(path, password));
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Creates the table on first use, so each call appends one row to a new or existing file
        /// under the given password.
        /// </summary>
        private static void Insert(string path, string password, string value)
        {
            using (var connection = Open(path, password))
            {
                var command = connection.CreateCommand();
                command.CommandText = "CREATE TABLE IF NOT EXISTS T (V TEXT); INSERT INTO T VALUES ($v)";
                command.Parameters.AddWithValue("$v", value);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Rows come back in insertion order. A wrong password fails when the SELECT reads the
        /// file, which the Throws assertion relies on.
        /// </summary>
        private static List<string> Read(string path, string password)
        {
            using (var connection = Open(path, password))
            {
                var command = connection.CreateCommand();
                command.CommandText = "SELECT V FROM T ORDER BY rowid";
                using (var reader = command.ExecuteReader())
                {
                    var values = new List<string>();
                    while (reader.Read()) values.Add(reader.GetString(0));
                    return values;
                }
            }
        }

        /// <summary>
        /// Each call builds a new container, so no command state carries over between runs.
        /// </summary>
        private static Mtc.Commands.ICommand Backup(TestDataDirectory data) => MtcContainer.Build(data).Command("backup");

        private static Mtc.Commands.ICommand Restore(TestDataDirectory data) => MtcContainer.Build(data).Command("restore");

        private static string ExtractEntry(string archivePath, string entryName, string directory)
        {
            // The unique name lets several extractions share one folder, since ExtractToFile
            // refuses to overwrite an existing file.
            var path = Path.Combine(directory, "extracted-" + Guid.NewGuid().ToString("N"));
            using (var archive = ZipFile.OpenRead(archivePath))
            {
                archive.GetEntry(entryName).ExtractToFile(path);
            }
            return path;
        }

        [Fact]
        public void Backup_of_the_d_directory_keeps_the_password_and_copies_only_committed_data()
        {
            using (var data = new TestDataDirectory())
            using (var output = new CapturedOutput())
            {
                // The backup is expected to take the password "secret" from these settings.
                data.Settings.Initialize(new GlobalAppSettingsSnapshot(data.Path, default, "secret"));
                var databaseDirectory = Directory.CreateDirectory(data.File("db")).FullName;
                var corePath = Path.Combine(databaseDirectory, "ManicTimeCore.db");
                Insert(corePath, "secret", "committed");
                Insert(Path.Combine(databaseDirectory, "ManicTimeReports.db"), "secret", "report");
                // The output path is given as %MTC_TEST_BACKUP%\out. The archive turning up under
                // the data directory shows that the command expands environment variables.
                Environment.SetEnvironmentVariable("MTC_TEST_BACKUP", data.Path);

                // A write that the tracker has not committed yet stays out of the copy.
                using (var writer = Open(corePath, "secret"))
                using (var transaction = writer.BeginTransaction())
                {
                    var command = writer.CreateCommand();
                    command.CommandText = "INSERT INTO T VALUES ('uncommitted')";
                    command.ExecuteNonQuery();
                    // The backup runs while the transaction is still open, and disposing the
                    // transaction afterwards rolls the row back.
                    Backup(data).Execute(new[] { Path.Combine("%MTC_TEST_BACKUP%", "out"), "/d:" + databaseDirectory, "/n:Nightly", "/l:CoreDatabase,ReportsDatabase" });
                }

                // With /n the archive is named "<name> <today>.zip" in the output folder.
                var archivePath = data.File(Path.Combine("out", "Nightly " + Today + ".zip"));
                Assert.True(File.Exists(archivePath), output.Text);
                using (var archive = ZipFile.OpenRead(archivePath))
                {
                    // /l lists both databases, so the archive holds exactly those two files at its
                    // root.
                    Assert.Equal(new[] { "ManicTimeCore.db", "ManicTimeReports.db" }, archive.Entries.Select(e => e.FullName).OrderBy(n => n));
                }
                Assert.Contains(output.Lines, l => l.Contains(archivePath));

                var copy = ExtractEntry(archivePath, "ManicTimeCore.db", data.Path);
                Assert.Equal(new[] { "committed" }, Read(copy, "secret"));
                // The copied database is still protected: opening it without a password fails.
                Assert.Throws<SqliteException>(() => Read(copy, null));
                Assert.Equal(new[] { "report" }, Read(ExtractEntry(archivePath, "ManicTimeReports.db", data.Path), "secret"));
            }
        }

        [Fact]
        public void Backup_replaces_only_with_o_and_keeps_the_newest_k()
        {
            using (var data = new TestDataDirectory())
            using (var output = new CapturedOutput())
            {
                var corePath = data.File("ManicTimeCore.db");
                Insert(corePath, null, "first");
                var backupDirectory = data.File("out");
                var fixedPath = Path.Combine(backupDirectory, "fixed.zip");

                // /f sets a fixed archive name instead of a dated one.
                Backup(data).Execute(new[] { backupDirectory, "/f:fixed.zip" });
                Insert(corePath, null, "second");
                // Without /o, the second run reports that the file already exists and keeps the
                // copy that holds only "first".
                Backup(data).Execute(new[] { backupDirectory, "/f:fixed.zip" });
                Assert.Contains("already exists", output.Text);
                Assert.Equal(new[] { "first" }, Read(ExtractEntry(fixedPath, "ManicTimeCore.db", data.Path), null));

                // /o overwrites, so the archive now holds both rows.
                Backup(data).Execute(new[] { backupDirectory, "/f:fixed.zip", "/o" });
                Assert.Equal(new[] { "first", "second" }, Read(ExtractEntry(fixedPath, "ManicTimeCore.db", data.Path), null));

                var others = new[] { "Nightly 2020-01-01.zip", "Nightly 2020-01-03.zip", "Nightly 2020-01-02.zip", "Nightly notes.zip", "Other 2020-01-01.zip" };
                // Empty files are enough, because pruning looks only at file names.
                foreach (var name in others) File.WriteAllText(Path.Combine(backupDirectory, name), "");
                // Worked case for /k:2: today's archive and those of the first, second and third
                // day all match "Nightly <date>". Only today's and the third day's are kept.
                // "Nightly notes.zip", the "Other" archive and fixed.zip don't match and stay.
                Backup(data).Execute(new[] { backupDirectory, "/n:Nightly", "/k:2" });

                // Both sides are sorted ordinally, so the comparison doesn't depend on culture
                // rules.
                Assert.Equal(new[] { "Nightly " + Today + ".zip", "Nightly 2020-01-03.zip", "Nightly notes.zip", "Other 2020-01-01.zip", "fixed.zip" }.OrderBy(n => n, StringComparer.Ordinal),
                    Directory.GetFiles(backupDirectory).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            }
        }

        [Fact]
        public void Backup_without_a_core_database_prints_the_error()
        {
            using (var data = new TestDataDirectory())
            using (var output = new CapturedOutput())
            {
                // With no core database, the command prints both error lines and never creates the
                // output folder.
                Backup(data).Execute(new[] { data.File("out") });

                Assert.Contains("Error backing up database", output.Text);
                Assert.Contains("Core database not found", output.Text);
                Assert.False(Directory.Exists(data.File("out")));
            }
        }

        [Fact]
        public void Restore_puts_a_backup_with_screenshots_back_over_changed_databases()
        {
            using (var data = new TestDataDirectory())
            using (var output = new CapturedOutput())
            {
                var corePath = data.File("ManicTimeCore.db");
                var reportsPath = data.File("ManicTimeReports.db");
                Insert(corePath, null, "backed up");
                Insert(reportsPath, null, "report");
                // Without /n the archive name starts with "ManicTimeBackup".
                Backup(data).Execute(new[] { data.File("out"), "/l:CoreDatabase,ReportsDatabase" });
                var archivePath = data.File(Path.Combine("out", "ManicTimeBackup " + Today + ".zip"));
                // A screenshot entry is added under Screenshots inside the archive, using the
                // platform separator.
                using (var archive = ZipFile.Open(archivePath, ZipArchiveMode.Update))
                using (var writer = new StreamWriter(archive.CreateEntry("Screenshots" + Path.DirectorySeparatorChar + "2026" + Path.DirectorySeparatorChar + "shot.jpg").Open()))
                {
                    writer.Write("picture");
                }

                // After the backup, the core database gains a row, the reports file is replaced,
                // and a stray screenshot appears. The restore must undo all three.
                Insert(corePath, null, "changed");
                File.Delete(reportsPath);
                Insert(reportsPath, null, "changed report");
                Directory.CreateDirectory(data.File("Screenshots"));
                File.WriteAllText(data.File(Path.Combine("Screenshots", "old.jpg")), "old");

                // The restore waits for a process that is still running, as for the tracker.
                using (var tracker = Process.Start("sleep", "2"))
                {
                    // /w gives the process to wait for, and /c and /ca give the command and
                    // arguments that the returned start info carries.
                    var result = Restore(data).Execute(new[] { archivePath, "/w:" + tracker.Id, "/c:tracker", "/ca:/start" });

                    // HasExited shows the restore waited for the two-second process before
                    // returning.
                    Assert.True(tracker.HasExited, output.Text);
                    Assert.Equal("tracker", result.ProcessStartInfo?.FileName);
                    Assert.Equal("/start", result.ProcessStartInfo.Arguments);
                }

                Assert.Contains("Data restored successfully!", output.Lines);
                Assert.Equal(new[] { "backed up" }, Read(corePath, null));
                Assert.Equal(new[] { "report" }, Read(reportsPath, null));
                Assert.Equal("picture", File.ReadAllText(data.File(Path.Combine("Screenshots", "2026", "shot.jpg"))));
                // The old screenshot folder is replaced as a whole, not merged.
                Assert.False(File.Exists(data.File(Path.Combine("Screenshots", "old.jpg"))));
                // The database replaced by the restore is kept beside it with a .Restore suffix,
                // still holding both rows.
                Assert.Equal(new[] { "backed up", "changed" }, Read(data.File("ManicTimeCore.db.Restore"), null));
            }
        }

        [Fact]
        public async System.Threading.Tasks.Task Restore_errors_leave_the_databases_in_place()
        {
            using (var data = new TestDataDirectory())
            using (var output = new CapturedOutput())
            {
                var corePath = data.File("ManicTimeCore.db");
                Insert(corePath, null, "current");

                // A missing backup file prints the error and returns no start info, even though no
                // /c is given.
                var result = Restore(data).Execute(new[] { data.File("missing.zip") });
                Assert.Contains("Error restoring data: Backup file does not exist", output.Text);
                Assert.Null(result.ProcessStartInfo);

                var emptyDirectory = Directory.CreateDirectory(data.File("empty")).FullName;
                // Restoring the plain core database file into an empty folder fails and leaves
                // that folder empty.
                Restore(data).Execute(new[] { corePath, "/d:" + emptyDirectory, "/c:tracker" });
                Assert.Contains("Error restoring core database.", output.Lines);
                Assert.Empty(Directory.GetFiles(emptyDirectory));

                // The migrator is not there: the moved-aside databases go back and the error shows.
                var sdfPath = data.File("old.sdf");
                // A .sdf file sends the restore through the migrator step.
                File.WriteAllText(sdfPath, "sdf");
                result = Restore(data).Execute(new[] { sdfPath, "/c:tracker" });
                Assert.Contains("Current databases moved back to original location.", output.Lines);
                Assert.Contains(output.Lines, l => l.StartsWith("Error restoring data: "));
                Assert.Null(result.ProcessStartInfo);
                Assert.Equal(new[] { "current" }, Read(corePath, null));
                // After rolling back, no .Restore copy is left behind.
                Assert.False(File.Exists(corePath + ".Restore"));

                // A migrator that writes the core database and then fails: the current one still
                // comes back, and the migrator's error shows.
                var migratorDirectory = Path.Combine(AppContext.BaseDirectory, "Migrator");
                try
                {
                    var migrator = Path.Combine(Directory.CreateDirectory(migratorDirectory).FullName, "ManicTimeClientMigrator.exe");
                    // The shell script writes into the folder passed as its third argument and
                    // exits with 2. The restore shows that code in brackets in its error.
                    File.WriteAllText(migrator, "#!/bin/sh\nprintf partial > \"$3/ManicTimeCore.db\"\nexit 2\n");
                    // The execute bit lets the file run as a program. This API is supported only
                    // on Unix-like systems.
                    File.SetUnixFileMode(migrator, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
                    Restore(data).Execute(new[] { sdfPath });
                }
                finally
                {
                    // The migrator is removed even if the restore throws, so other tests don't
                    // pick it up.
                    Directory.Delete(migratorDirectory, true);
                }
                Assert.Contains("Error restoring data: Migrator error. [2]", output.Text);
                Assert.Equal(new[] { "current" }, Read(corePath, null));
                Assert.False(File.Exists(corePath + ".Restore"));

                // The reports database can't be moved aside, as when the tracker holds it: its
                // temporary name is taken while the restore waits. The core database goes back.
                Insert(data.File("ManicTimeReports.db"), null, "report");
                // Clearing the lines makes the wait loop below react only to this run's message.
                output.Lines.Clear();
                using (var tracker = Process.Start("sleep", "30"))
                {
                    // Runs on another task because the restore blocks while it waits for the
                    // process.
                    var restore = System.Threading.Tasks.Task.Run(() => Restore(data).Execute(new[] { sdfPath, "/w:" + tracker.Id }));
                    while (!output.Lines.Contains("Waiting for ManicTime to stop...")) Thread.Sleep(50);
                    // Taking the reports database's temporary name while the restore waits stops
                    // it from being moved aside.
                    File.WriteAllText(data.File("ManicTimeReports.db.Restore"), "");
                    // Killing the process ends the wait, so the restore goes on and hits the taken
                    // name.
                    tracker.Kill();
                    await restore;
                }
                Assert.Contains(output.Lines, l => l.StartsWith("Error restoring data: "));
                Assert.Equal(new[] { "current" }, Read(corePath, null));
                Assert.False(File.Exists(corePath + ".Restore"));
            }
        }

        [Fact]
        public async System.Threading.Tasks.Task ConsoleAppRunner_hands_over_every_output_line_and_the_exit_code()
        {
            var lines = new List<string>();
            // Output from both stdout and stderr is handed to the callback one line at a time, and
            // the child's exit code is returned.
            var exitCode = await ConsoleAppRunner.RunAsync(startInfo =>
            {
                startInfo.FileName = "sh";
                startInfo.ArgumentList.Add("-c");
                startInfo.ArgumentList.Add("echo one; echo two >&2; exit 3");
            }, lines.Add, CancellationToken.None);

            Assert.Equal(3, exitCode);
            // The two streams are read independently, so their order isn't fixed, and the lines
            // are sorted before comparing.
            Assert.Equal(new[] { "one", "two" }, lines.OrderBy(l => l));
        }
    }
}

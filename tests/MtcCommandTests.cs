/*
 * Checks the command-line front end through the container that MtcContainer builds: the help
 * listing and help for one command, lookup of commands by name, the wait command's process polling
 * and follow-up shell command, and the argument errors of every command. A second class checks
 * startup: how settings reach the data directory, where the log is written and how the stored
 * database password is loaded. It then runs the built program in window mode as a child process.
 * Tests read what commands print through a CapturedOutput that is alive only around the runs they
 * check.
 */
using System.Diagnostics;
using System.Linq;
using Autofac;
using Mtc.Commands;
using Xunit;

namespace Tests
{
    public class MtcCommandTests
    {
        [Fact]
        public void HelpListsEveryOtherCommandAndShowsOneCommandsHelp()
        {
            using var data = new TestDataDirectory();
            using var container = MtcContainer.Build(data);
            using var output = new CapturedOutput();

            // With no topic, help prints the command list and keeps the window open.
            var result = container.Command("help").Execute(new string[0]);

            Assert.True(result.WaitForCloseButton);
            Assert.Contains("  backup       Creates ManicTime database backup", output.Lines);
            Assert.Contains("  wait         Waits for ManicTime to stop", output.Lines);
            // Command rows are indented by two spaces, with the name starting at the third
            // character. Counting rows longer than 15 characters gives five: the six command types
            // less help itself.
            Assert.Equal(5, output.Lines.Count(l => l.StartsWith("  ") && l.Length > 15 && l[2] != ' '));
            Assert.DoesNotContain(output.Lines, l => l.StartsWith("  help"));

            output.Lines.Clear();
            // Command names and help topics match whatever their case. The usage line is the
            // second line of that command's help.
            container.Command("HELP").Execute(new[] { "Wait" });
            Assert.Equal("Usage: mtc wait <process id list> [/c:<shell command>] [/ca:<shell command args>]", output.Lines[1]);

            output.Lines.Clear();
            // An unknown topic falls back to the full listing, whose header is the third line.
            container.Command("help").Execute(new[] { "nosuch" });
            Assert.Equal("Available commands:", output.Lines[2]);
        }

        [Fact]
        public void AnUnknownCommandNameFindsNoCommand()
        {
            using var data = new TestDataDirectory();
            using var container = MtcContainer.Build(data);
            var factory = container.Resolve<CommandFactory>();

            // Create returns null for unknown names instead of throwing. The bare word Command,
            // the suffix all command type names share, also matches nothing.
            Assert.Null(factory.Create("nosuch"));
            Assert.Null(factory.Create("Command"));
            // GetCommandName gives the type's name without that suffix in its own casing, so
            // lowercase input still yields SetPassword.
            Assert.Equal("SetPassword", factory.GetCommandName(factory.Create("setpassword").GetType()));
        }

        [Fact]
        public void WaitReturnsOnceTheProcessesHaveEndedWithTheCommandToStart()
        {
            using var data = new TestDataDirectory();
            using var container = MtcContainer.Build(data);
            using var output = new CapturedOutput();
            // sleep 1 gives a process that ends after about a second.
            using var process = Process.Start("sleep", "1");
            var watch = Stopwatch.StartNew();

            // The ID is listed twice, so a repeated ID is accepted. The asserts below show that
            // the /c: value is trimmed, while /ca: keeps its inner space.
            var result = container.Command("wait").Execute(new[] { $"{process.Id},{process.Id}", "/c: notify ", "/ca:done now" });

            Assert.True(process.HasExited);
            // Execute blocks until the process has exited, so at least 900 ms have passed.
            Assert.True(watch.ElapsedMilliseconds >= 900);
            Assert.False(result.WaitForCloseButton);
            Assert.Equal("notify", result.ProcessStartInfo.FileName);
            Assert.Equal("done now", result.ProcessStartInfo.Arguments);

            // An ID with no running process returns at once, and without /c: no process is to be
            // started.
            Assert.Null(container.Command("wait").Execute(new[] { "999999999" }).ProcessStartInfo);
        }

        /// <summary>
        /// Each row gives a command, its arguments as one space-separated string, and the single
        /// error line it must print.
        /// </summary>
        [Theory]
        [InlineData("wait", "", "Missing process ID list")]
        [InlineData("wait", "1,,2", "Invalid process ID list")]
        [InlineData("wait", "1 /c:", "Invalid shell command")]
        [InlineData("wait", "x /z", "Invalid command argument: /z")]
        [InlineData("backup", "", "Backup directory not set")]
        [InlineData("backup", "b /d:", "Invalid database directory")]
        [InlineData("backup", "b /f:", "Invalid backup file name")]
        [InlineData("backup", "b /n:", "Invalid backup name")]
        [InlineData("backup", "b /l:CoreDatabase,Nothing", "Invalid features list")]
        [InlineData("backup", "b /l:Nothing /x", "Invalid command argument: /x")]
        [InlineData("backup", "b /k:0", "Invalid number of backups")]
        [InlineData("backup", "b /n:a /f:b", "Backup name and file name cannot be both set")]
        [InlineData("backup", "b /o /k:2", "Overwrite old and number of backups to keep cannot be both set")]
        [InlineData("export", "", "File path not set")]
        [InlineData("export", "ManicTime/Tags f /fd:2017-13-1", "Invalid 'from date' parameter")]
        [InlineData("export", "ManicTime/Tags f /td:x", "Invalid 'to date' parameter")]
        [InlineData("export", "ManicTime/Tags f /fd:2017-1-1", "When limiting export date, both 'from' and 'to' parameters have to be specified.")]
        [InlineData("export", "ManicTime/Tags f /xls", "Invalid command argument: /xls")]
        [InlineData("restore", "", "Backup file path not set")]
        [InlineData("restore", "b.zip /d:", "Invalid database directory")]
        [InlineData("restore", "b.zip /t:", "Invalid temporary directory")]
        [InlineData("restore", "b.zip /c:", "Invalid shell command")]
        [InlineData("restore", "b.zip /w:1,a", "Invalid process ID list")]
        [InlineData("restore", "b.zip /q", "Invalid command argument: /q")]
        [InlineData("setpassword", "/t:", "Invalid temporary directory")]
        [InlineData("setpassword", "/d:", "Invalid database directory")]
        [InlineData("setpassword", "/c:", "Invalid shell command")]
        [InlineData("setpassword", "/w:", "Invalid process ID list")]
        [InlineData("setpassword", "/w:x /p:a p", "Invalid command argument: p")]
        public void ArgumentErrorsArePrintedAndKeepTheWindowOpen(string command, string args, string error)
        {
            using var data = new TestDataDirectory();
            using var container = MtcContainer.Build(data);
            using var output = new CapturedOutput();

            // Empty pieces are dropped, so an empty string yields no arguments at all; that is how
            // the missing-argument rows are driven.
            var result = container.Command(command).Execute(args.Split(' ', System.StringSplitOptions.RemoveEmptyEntries));

            Assert.Equal(new[] { error }, output.Lines);
            // Every argument error keeps the window open and starts no follow-up process.
            Assert.True(result.WaitForCloseButton);
            Assert.Null(result.ProcessStartInfo);
        }
    }
}

namespace Tests
{
    using System.IO;
    using Finkit.ManicTime.Common.UserSettings;
    using Finkit.ManicTime.Shared.AppSettings;
    using Finkit.ManicTime.Shared.Logging;
    using Finkit.ManicTime.Shared.Logging.LogEntries;
    using Finkit.ManicTime.Shared.UserSettings.Dto;

    public class StartTests
    {
        [Fact]
        public void StartFindsTheDataDirectoryLogsThereAndLoadsThePassword()
        {
            using var programDir = new TestDataDirectory();
            using var data = new TestDataDirectory();
            // The program directory's settings file names the data directory. JsonConvert.ToString
            // quotes the path and escapes any backslashes in it.
            File.WriteAllText(programDir.File(ManicTimeSettings.FileName), "{\"DataDirectory\": " + Newtonsoft.Json.JsonConvert.ToString(data.Path) + "}");
            // The tracker settings file in the data directory holds the password among unrelated
            // keys.
            File.WriteAllText(data.File(GlobalAppSettings.TrackerSettingsFileName), "{\"Other\": 1, \"DatabasePassword\": \"secret\"}");
            var settings = new GlobalAppSettings();
            try
            {
                // The last argument supplies the program directory. Settings read there lead to
                // the data directory, and the log opens inside it.
                GlobalAppSettingsInitializer.InitializeSettings(settings, null, new DynamicSettings(), new ManicTimeSettings(), new string[0], "Mtc", () => programDir.Path);
                ApplicationLog.WriteInfo(new ApplicationStartLogEntry());
                // The password is loaded only by this call, after the settings are initialized.
                settings.InitializeDatabasePassword();

                Assert.Equal(data.Path, settings.GetSnapshot().DataDir());
                Assert.Contains("Application started", File.ReadAllText(Path.Combine(data.Path, "Logs", "Mtc.log")));
                Assert.Equal("secret", settings.GetSnapshot().GetDatabasePassword());

                // Reinitializing with DataDirectory already set and no program directory replaces
                // the snapshot. That directory has no tracker settings file, so no password is
                // loaded.
                GlobalAppSettingsInitializer.InitializeSettings(settings, null, new DynamicSettings(), new ManicTimeSettings { DataDirectory = programDir.Path }, new string[0], "Mtc", () => null);
                Assert.Equal(programDir.Path, settings.GetSnapshot().DataDir());
                Assert.Null(settings.GetSnapshot().GetDatabasePassword());
            }
            finally
            {
                // Points the static log back at a shared temporary path, so later tests don't
                // write into the deleted data directory.
                ApplicationLog.Initialize(Path.Combine(Path.GetTempPath(), "mtc-tests", "Mtc.log"));
            }
        }

        [Fact]
        public async System.Threading.Tasks.Task InWindowModeACommandThatThrowsLeavesTheWindowForTheUserToClose()
        {
            // Program.Main itself, as the shared harness builds it: only its WPF lines are cut.
            var root = System.AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Security.slnx"))) root = Path.GetDirectoryName(root);
            using var data = new TestDataDirectory();

            async System.Threading.Tasks.Task<string> Run(params string[] command)
            {
                var lines = new System.Collections.Generic.List<string>();
                // ConsoleAppRunner starts the configured process, passes each output line to the
                // callback and returns the exit code. The assert shows the collected lines when
                // the code isn't zero.
                var exitCode = await Finkit.ManicTime.Tracker.Migration.ConsoleAppRunner.RunAsync(start =>
                {
                    start.FileName = command[0];
                    start.WorkingDirectory = root;
                    foreach (var arg in command.Skip(1)) start.ArgumentList.Add(arg);
                    // The child process takes its per-user data location from this variable, so it
                    // stays inside the test's directory.
                    start.Environment["XDG_DATA_HOME"] = data.Path;
                }, lines.Add, System.Threading.CancellationToken.None);
                var text = string.Join("\n", lines);
                Assert.True(exitCode == 0, text);
                return text;
            }

            await Run("bash", Path.Combine(root, "..", "shared", "mtc-harness", "build.sh"));
            // /ui selects window mode. A database directory that doesn't exist makes setpassword
            // fail inside the command.
            var output = await Run("dotnet", Path.Combine("obj", "mtc-harness", "out", "mtc.dll"), "/ui", "setpassword", "/d:" + data.File("missing"));

            Assert.Contains("Database directory does not exist", output);
            // The window waits for the user after the failure, while Run has already required exit
            // code zero.
            Assert.Contains("[window waits for Close]", output);
        }
    }
}

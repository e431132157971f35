/*
 * Checks the set-password command on real SQLite files. Each test creates databases with or
 * without a password, runs the command, then probes every file by opening it with a given password
 * and reading back a known row. After each run the stored password is read again from the settings
 * file on disk. The tests cover setting, changing and removing a password in a chosen directory,
 * restoring both databases when one rejects the old password, and passing the password in
 * data-protected form.
 */
using System.IO;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Shared.AppSettings;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Data.Sqlite;
using Shared.Storage.Sqlite;
using Xunit;

namespace Tests
{
    public class SetPasswordTests
    {
        /// <summary>
        /// The two database files that the command re-keys, core first.
        /// </summary>
        private static readonly string[] DatabaseNames = { "ManicTimeCore.db", "ManicTimeReports.db" };

        private static Mtc.Commands.ICommand CreateCommand(TestDataDirectory data) => MtcContainer.Build(data).Command("setpassword");

        /// <summary>
        /// Connection strings come from the same factory the container registers for the command,
        /// so a password here keys a file the way the command does.
        /// </summary>
        private static string ConnectionString(string path, string password) =>
            new SqliteConnectionStringFactory().Create(path, password);

        /// <summary>
        /// Writes one row, 'kept', which Opens later reads back to show the file opens and its
        /// content survived.
        /// </summary>
        private static void CreateDatabase(string path, string password)
        {
            using (var connection = new SqliteConnection(ConnectionString(path, password)))
            {
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = "CREATE TABLE t (v TEXT); INSERT INTO t VALUES ('kept');";
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// True only if the file opens with this password and the row reads back. A wrong key
        /// surfaces as SqliteException and gives false.
        /// </summary>
        private static bool Opens(string path, string password)
        {
            try
            {
                using (var connection = new SqliteConnection(ConnectionString(path, password)))
                {
                    connection.Open();
                    var command = connection.CreateCommand();
                    command.CommandText = "SELECT v FROM t;";
                    return (string)command.ExecuteScalar() == "kept";
                }
            }
            catch (SqliteException)
            {
                return false;
            }
        }

        private static string StoredPassword(TestDataDirectory data)
        {
            // Reloads from the tracker settings file, so the value is what the command wrote
            // there.
            data.Settings.InitializeDatabasePassword();
            return data.Settings.GetSnapshot().GetDatabasePassword();
        }

        [Fact]
        public void SetsChangesAndRemovesThePasswordOfTheDatabasesInTheGivenDirectory()
        {
            using (var data = new TestDataDirectory())
            using (var output = new CapturedOutput())
            {
                // The databases are not in the data directory: /d: must reach the service.
                var databaseDirectory = Directory.CreateDirectory(data.File("db")).FullName;
                var paths = new[] { Path.Combine(databaseDirectory, DatabaseNames[0]), Path.Combine(databaseDirectory, DatabaseNames[1]) };
                foreach (var path in paths) CreateDatabase(path, null);
                // An unrelated key that each step checks is still present after the password is
                // written.
                File.WriteAllText(data.File(GlobalAppSettings.TrackerSettingsFileName), "{ \"Other\": 5 }");
                var command = CreateCommand(data);

                // The steps run in order on the same files: set with no old password, change using
                // the old one, then remove by giving only /o:. password must open the files
                // afterwards and previous must not.
                foreach (var (args, password, previous) in new[]
                {
                    (new[] { "/d:" + databaseDirectory, "/p:it's new" }, "it's new", (string)null),
                    (new[] { "/d:" + databaseDirectory, "/o:it's new", "/p:changed" }, "changed", "it's new"),
                    (new[] { "/d:" + databaseDirectory, "/o:changed" }, null, "changed"),
                })
                {
                    var result = command.Execute(args);

                    Assert.False(result.WaitForCloseButton, output.Text);
                    foreach (var path in paths)
                    {
                        Assert.True(Opens(path, password));
                        // In the first step previous is null, so this checks that the files no
                        // longer open without a password.
                        Assert.False(Opens(path, previous));
                    }
                    Assert.Equal(password, StoredPassword(data));
                    Assert.Contains("\"Other\": 5", File.ReadAllText(data.File(GlobalAppSettings.TrackerSettingsFileName)));
                }

                // No working files with Encrypt in their names remain, and nothing was created in
                // the data directory.
                Assert.Empty(Directory.GetFiles(databaseDirectory, "*.Encrypt*"));
                Assert.False(File.Exists(data.File(DatabaseNames[0])));
            }
        }

        [Fact]
        public void AWrongOldPasswordLeavesBothDatabasesAsTheyWere()
        {
            using (var data = new TestDataDirectory())
            using (var output = new CapturedOutput())
            {
                // The core database takes the old password, so it is re-keyed before the reports
                // database fails: both must come back from the copies.
                var core = data.File(DatabaseNames[0]);
                var reports = data.File(DatabaseNames[1]);
                CreateDatabase(core, "old");
                // The reports file has a different password, so /o:old fails on it.
                CreateDatabase(reports, "other");
                var before = new[] { File.ReadAllBytes(core), File.ReadAllBytes(reports) };

                var result = CreateCommand(data).Execute(new[] { "/o:old", "/p:new" });

                Assert.True(result.WaitForCloseButton);
                Assert.Contains("Error setting password for database", output.Text);
                // Both files match their earlier bytes exactly, and the stored password stays
                // unset.
                Assert.Equal(before[0], File.ReadAllBytes(core));
                Assert.Equal(before[1], File.ReadAllBytes(reports));
                Assert.True(Opens(core, "old"));
                Assert.Null(StoredPassword(data));
                Assert.Empty(Directory.GetFiles(data.Path, "*.Encrypt*"));
            }
        }

        [Fact]
        public void AProtectedNewPasswordIsUnprotectedAndSet()
        {
            using (var data = new TestDataDirectory())
            using (new CapturedOutput())
            {
                var core = data.File(DatabaseNames[0]);
                CreateDatabase(core, null);
                // The protector uses a key directory in the data directory, an application name
                // and a purpose. /pe: decodes only if the command's side uses the same three.
                var protector = DataProtectionProvider
                    .Create(new DirectoryInfo(data.File("DataProtection-Keys")), builder => builder.SetApplicationName("Tracker"))
                    .CreateProtector("DatabasePassword");

                var result = CreateCommand(data).Execute(new[] { "/pe:" + protector.Protect("secret") });

                Assert.False(result.WaitForCloseButton);
                Assert.True(Opens(core, "secret"));
                Assert.Equal("secret", StoredPassword(data));

                // A protected form that can't be unprotected is an error, not a removal.
                result = CreateCommand(data).Execute(new[] { "/o:secret", "/pe:not protected" });

                Assert.True(result.WaitForCloseButton);
                Assert.True(Opens(core, "secret"));
                Assert.Equal("secret", StoredPassword(data));
                // DecryptOrNull gives null for text that isn't a protected payload.
                Assert.Null(new PasswordEncryption(data.Settings).DecryptOrNull("not protected"));
                // Dropping the first five characters spoils a real payload, which must also give
                // null.
                Assert.Null(new PasswordEncryption(data.Settings).DecryptOrNull(protector.Protect("x").Substring(5)));
            }
        }
    }
}

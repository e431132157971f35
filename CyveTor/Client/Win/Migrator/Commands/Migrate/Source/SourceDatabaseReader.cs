/*
 * Reads folders and tag groups from a SQL Server Compact source database and yields them one row
 * at a time as source records. Each method opens a connection, builds a query with an IN list from
 * its input, and creates one record per returned row, checking the cancellation token before
 * querying and before each row. Because the methods are iterators, no query runs until enumeration
 * starts. The connection and the scope from DisposableFactory stay open until enumeration
 * completes or the enumerator is disposed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Shared.Storage;
using System.Data.SqlServerCe;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Folders;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Groups;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// Yields the folders whose ids are in idFoldersToMigrate. Each id is sent as its own named
        /// parameter rather than being written into the SQL text.
        /// </summary>
        public IEnumerable<SourceFolder> ReadFolders(string[] idFoldersToMigrate, CancellationToken cancellationToken)
        {
            // The scope opened here is disposed only after the caller finishes enumerating or
            // abandons the enumeration, so it covers the whole read.
            using (DisposableFactory.Create("ReadFolders", null))
            {
                using (SqlCeConnection connection = SourceDatabase.CreateSqlCeConnection(this, cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // The index in each name keeps parameter names distinct: ids ["a","b"] become
                    // @folderId0="a" and @folderId1="b".
                    KeyValuePair<string, object>[] parameters = idFoldersToMigrate.Select((folderId, index) => new KeyValuePair<string, object>($"@folderId{index}", folderId)).ToArray();
                    // The IN list repeats the parameter names in the same order, giving "WHERE id
                    // IN (@folderId0,@folderId1)" for the example above.
                    string selectFoldersCommand = $"SELECT id, parentFolderId, name, available, deleteMachineName FROM folder WHERE id IN ({string.Join(",", parameters.Select(parameter => parameter.Key))})";
                    var result = connection.ExecuteReader(selectFoldersCommand, parameters);
                    foreach (var row in result)
                    {
                        // A check inside the loop lets a long enumeration stop between rows, not
                        // only before the query starts.
                        cancellationToken.ThrowIfCancellationRequested();
                        // Columns are read by position: 0 id, 1 parentFolderId, 2 name, 3
                        // available, with the nullable columns read through NullableReader.
                        yield return new SourceFolder(ColumnReader.Read(row[0]), NullableReader.Read(row[1], null), ColumnReader.Read(row[2]), NullableReader.Read(row[3], null));
                    }
                }
            }
        }
        
        /// <summary>
        /// Yields tag groups whose priority is in migratedTagPriorities, in ascending priority
        /// order.
        /// </summary>
        public IEnumerable<SourceGroup> ReadGroups(int[] migratedTagPriorities, CancellationToken cancellationToken)
        {
            using (DisposableFactory.Create("ReadGroups", null))
            {
                using (SqlCeConnection connection = SourceDatabase.CreateSqlCeConnection(this, cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // The integer priorities are joined directly into the SQL text: [1,3] gives
                    // "priority IN (1,3)". ORDER BY fixes the yield order to match priority.
                    string selectGroups = $"SELECT id, machineId, name, color, afk, tag1, tag2, tag3, tag4, tag5, tag6, tag7, tag8, tag9, tag10, tag11, tag12, tag13, tag14, tag15, tag16, tag17, tag18, tag19, tag20, activityTag1, activityTag2, activityTag3, activityTag4, activityTag5, activityTag6, activityTag7, activityTag8, activityTag9, activityTag10, timeRule1, timeRule2, timeRule3, timeRule4, timeRule5, offTagTimeRule1, offTagTimeRule2, offTagTimeRule3, offtagTimeRule4, offTagTimeRule5, excludeFromNewItems, measureInputActivity FROM tagGroup WHERE priority IN ({string.Join(",", migratedTagPriorities)}) ORDER BY priority";
                    var result = connection.ExecuteReader(selectGroups);
                    foreach (object[] row in result)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        // Values are taken by index, so any change to the SELECT column order must
                        // be matched here. Only indexes 0 to 9 of the row are passed to the
                        // constructor.
                        yield return new SourceGroup(
                            ColumnReader.Read(row[0]),
                            NullableReader.Read(row[1], null),
                            ColumnReader.Read(row[2]),
                            DateReader.Read(row[3]),
                            DateReader.Read(row[4]),
                            DateColumnReader.Read(row[5]),
                            NullableReader.Read(row[6], null),
                            NullableReader.Read(row[7], null),
                            DateValueReader.Read(row[8]),
                            DateValueReader.Read(row[9])
                        );
                    }
                }
            }
        }
        
        /// <summary>
        /// Same as ReadGroups, but it matches group names and sends them as parameters. The query
        /// has no ORDER BY, so it does not fix the order of the rows.
        /// </summary>
        public IEnumerable<SourceGroup> ReadGroupsByName(string[] groupNames, CancellationToken cancellationToken)
        {
            using (DisposableFactory.Create("ReadGroups", null))
            {
                using (SqlCeConnection connection = SourceDatabase.CreateSqlCeConnection(this, cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // Names become @groupName0, @groupName1, and so on, in the order they appear
                    // in groupNames.
                    KeyValuePair<string, object>[] parameters = groupNames.Select((groupName, index) => new KeyValuePair<string, object>($"@groupName{index}", groupName)).ToArray();
                    string selectGroups = $"SELECT id, machineId, name, color, afk, tag1, tag2, tag3, tag4, tag5, tag6, tag7, tag8, tag9, tag10, tag11, tag12, tag13, tag14, tag15, tag16, tag17, tag18, tag19, tag20, activityTag1, activityTag2, activityTag3, activityTag4, activityTag5, activityTag6, activityTag7, activityTag8, activityTag9, activityTag10, timeRule1, timeRule2, timeRule3, timeRule4, timeRule5, offTagTimeRule1, offTagTimeRule2, offTagTimeRule3, offtagTimeRule4, offTagTimeRule5, excludeFromNewItems, measureInputActivity FROM tagGroup WHERE name IN ({string.Join(",", parameters.Select(parameter => parameter.Key))})";
                    var result = connection.ExecuteReader(selectGroups, parameters);
                    foreach (object[] row in result)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        // Builds each record from the same positional mapping as ReadGroups, so
                        // the two methods must change together.
                        yield return new SourceGroup(
                            ColumnReader.Read(row[0]),
                            NullableReader.Read(row[1], null),
                            ColumnReader.Read(row[2]),
                            DateReader.Read(row[3]),
                            DateReader.Read(row[4]),
                            DateColumnReader.Read(row[5]),
                            NullableReader.Read(row[6], null),
                            NullableReader.Read(row[7], null),
                            DateValueReader.Read(row[8]),
                            DateValueReader.Read(row[9])
                        );
                    }
                }
            }
        }
    }
}

/*
 * Reads rows from a SQL Server Compact database lazily, yielding one object per row as the caller
 * enumerates. One method runs a fixed SELECT over linq_TimelineShare and maps its columns by
 * position. The other runs a query whose text comes from a string resource, builds each object
 * from JSON in the first column, then sets two properties from the next two columns. Both keep
 * their connection and row reader open until enumeration ends or the enumerator is disposed. Both
 * check the cancellation token once per row.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlServerCe;
    using System.Linq;
    using System.Threading;

    using Newtonsoft.Json;

    using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Core;
    using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks;
    using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Server;

    using Shared.Storage;

    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// As an iterator, this opens nothing until the first MoveNext, and it closes the
        /// connection when the caller finishes or disposes the enumerator.
        /// </summary>
        public IEnumerable<SourceTimelineShare> EnumerateDocumentsInProjectPerDay(CancellationToken cancellationToken)
        {
            using (var sqlCeConnection = this.Open())
            using (var rows = sqlCeConnection.Select(@"SELECT year, month, day, projectId, machineId, userName, name, startTimeMilliseconds1, endTimeMilliseconds1, duration, userToken, mail, domain ,machineName
FROM linq_TimelineShare"))
            {
                while (rows.MoveNext())
                {
                    // Indices must match the SELECT list order; columns 0 to 9 are read with no
                    // null check, while columns 10 to 13 map a database NULL to null.
                    var timelineShare =
                        new SourceTimelineShare
                            {
                                Year = rows.GetInt32(0),
                                Month = rows.GetInt32(1),
                                Day = rows.GetInt32(2),
                                ProjectId = rows.GetString(3),
                                MachineId = rows.GetString(4),
                                UserName = rows.GetString(5),
                                Name = rows.GetString(6),
                                StartTimeMilliseconds1 = rows.GetInt64(7),
                                EndTimeMilliseconds1 = rows.GetInt64(8),
                                Duration = rows.GetInt64(9),
                                UserToken = rows.IsDBNull(10) ? null : rows.GetString(10),
                                Mail = rows.IsDBNull(11) ? null : rows.GetString(11),
                                Domain = rows.IsDBNull(12) ? null : rows.GetString(12),
                                MachineName = rows.IsDBNull(13) ? null : rows.GetString(13)
                            };
                    // Checked after the row is built but before it is yielded, so a row read
                    // during cancellation is not returned.
                    cancellationToken.ThrowIfCancellationRequested();

                    yield return timelineShare;
                }
            }
        }

        public IEnumerable<SourceFreshBooksDailyTimeEntryPerProjectDocument> EnumerateDocumentsInProjectPerDayForFreshBooksPlugin(CancellationToken cancellationToken)
        {
            // The first using is entered first and disposed last, so it spans the connection and
            // the row reader.
            using (DisposableFactory.Create(StringResources.Get(9439), null))
            using (var sqlCeConnection = ConnectionFactory.Open(this, cancellationToken))
            using (var rows = QueryEnumerator.EnumerateRows(CommandFactory.CreateCommand(sqlCeConnection, StringResources.Get(9294), Array.Empty<KeyValuePair<string, object>>())))
            {
                while (rows.MoveNext())
                {
                    var row = rows.Current;
                    // Column 0 carries the JSON body of the document.
                    var freshBooksDailyTimeEntryPerProjectDocument =
                        JsonConvert.DeserializeObject<SourceFreshBooksDailyTimeEntryPerProjectDocument>(
                            NullableReader.GetString(row[0], null), JsonSettings.Create());
                    // Assigned after deserialization, so the GroupId and Version columns replace
                    // any values the JSON supplied.
                    freshBooksDailyTimeEntryPerProjectDocument.GroupId = NullableReader.GetString(row[1], null);
                    freshBooksDailyTimeEntryPerProjectDocument.Version = NullableReader.GetString(row[2], null);
                    cancellationToken.ThrowIfCancellationRequested();
                    yield return freshBooksDailyTimeEntryPerProjectDocument;
                }
            }
        }
    }
}

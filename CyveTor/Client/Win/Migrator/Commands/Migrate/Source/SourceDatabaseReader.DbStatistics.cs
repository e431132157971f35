/*
 * Reads the rows of the source database's statistics and group-statistics tables as lazily built
 * objects. Both methods are iterators, so the query, connection and timing scope open only when
 * enumeration starts, and they stay open until it ends or the enumerator is disposed. The token is
 * checked before the query and again before each row is yielded.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Oblatix.ManicTime.Common.Logging;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Database;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Statistics;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        public IEnumerable<SourceDbStatistics> ReadDbStatisticsAsync(CancellationToken token)
        {
            // This first check runs at the first MoveNext, not when the method is called, because
            // the body is an iterator.
            token.ThrowIfCancellationRequested();

            string select = $@"select 
Changed,
AppDbRefreshKey,
UserStoragePath,
Data
from {SourceDbConstants.DbStatistics}";


            using (Measure.Scope("SelectStatistics"))
            using (var con = CreateConnection(token))
                foreach (var l in con.Select(select, new KeyValuePair<string, object>[] { }))
                {
                    token.ThrowIfCancellationRequested();
                    // For a database null or another type, "as" gives null, but the cast on
                    // UserStoragePath throws InvalidCastException.
                    yield return new SourceDbStatistics
                    {
                        Changed = l[0] as DateTime?,
                        AppDbRefreshKey = l[1] as string,
                        UserStoragePath = (string)l[2],
                        Data = l[3] as string
                    };
                }
        }

        public IEnumerable<SourceDbGroupStatisticsGroup> ReadGroupStatisticsAsync(CancellationToken token)
        {
            token.ThrowIfCancellationRequested();

            string select = $@"select 
Changed,
AppDbRefreshKey,
UserStoragePath,
TagId,
StatisticsJson,
Data
from {SourceDbConstants.GroupStatistics}";

            using (Measure.Scope("SelectGroupStatistics"))
            using (var con = CreateConnection(token))
                foreach (var l in con.Select(select, new KeyValuePair<string, object>[] { }))
                {
                    token.ThrowIfCancellationRequested();
                    // These hard casts throw InvalidCastException when a column holds a null or
                    // another type, and that ends the enumeration.
                    yield return new SourceDbGroupStatisticsGroup
                    {
                        Changed = (DateTime)l[0],
                        AppDbRefreshKey = (string)l[1],
                        UserStoragePath = (string)l[2]
                    };
                }
        }

    }
}

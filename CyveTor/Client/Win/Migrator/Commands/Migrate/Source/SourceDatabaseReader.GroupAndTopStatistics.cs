/*
 * Two lazy iterators read statistics rows from a SQL CE source database and map each row's
 * columns, by position, into group or top statistics objects. Each opens its own connection inside
 * a disposable scope, and checks cancellation before opening and again before each row.
 */
using System.Collections.Generic;
using System.Threading;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Statistics;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        public IEnumerable<SourceDbGroupStatistics> GetGroupStatistics(
            CancellationToken stoppingToken)
        {
            // This is an iterator, so this check runs on the first MoveNext, not when the method
            // is called.
            stoppingToken.ThrowIfCancellationRequested();

            // Both using scopes stay open across yields and are disposed only when enumeration
            // finishes or the caller disposes the enumerator.
            using (DisposableFactory.Create("SourceDatabaseReader.GetSourceStatistics", null))
            using (var connection = this.GetSqlCeConnection(stoppingToken))
            {
                var sql = SourceSqlQueries.GroupStatisticsSql;

                foreach (var currentStatistics in connection.ExecuteQuery(sql))
                {
                    // Checked per row, so a long result set stops between rows with
                    // OperationCanceledException.
                    stoppingToken.ThrowIfCancellationRequested();

                    // Columns are read by index, so this mapping depends on the column order of
                    // GroupStatisticsSql.
                    yield return new SourceDbGroupStatistics()
                    {
                        ClicksEventLog = ColumnReader.GetValue(currentStatistics[0]),
                        ClicksMaxAbout = NullableReader.GetValue(currentStatistics[1], null),
                    };
                }
            }
        }

        public IEnumerable<SourceDbTopStatistics> GetTopStatistics(
            CancellationToken stoppingToken)
        {
            stoppingToken.ThrowIfCancellationRequested();

            using (DisposableFactory.Create("SourceDatabaseReader.GetSourceStatistics", null))
            using (var connection = this.GetSqlCeConnection(stoppingToken))
            {
                var sql = SourceSqlQueries.TopStatisticsSql;

                foreach (var currentStatistics in connection.ExecuteQuery(sql))
                {
                    stoppingToken.ThrowIfCancellationRequested();

                    // The four columns are mapped in the order of TopStatisticsSql.
                    yield return new SourceDbTopStatistics
                    {
                        DaysAverage = ColumnReader.GetValue(currentStatistics[0]),
                        WeeksAverage = ColumnReader.GetValue(currentStatistics[1]),
                        TotalWork = NullableReader.GetValue(currentStatistics[2], null),
                        DateBugged = DateColumnReader.GetValue(currentStatistics[3]),
                    };
                }
            }
        }
    }
}

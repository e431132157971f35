/*
 * Lists fifteen named date range choices, numbered 0 to 14 in declaration order.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
    public enum SourceDateRangeType
    {
        /// <summary>
        /// Value 0, so default(SourceDateRangeType) is Today.
        /// </summary>
        Today,
        Week,
        Month,
        Year,
        WeekToDate,
        MonthToDate,
        YearToDate,
        PreviousWeek,
        PreviousMonth,
        PreviousYear,
        Last7Days,
        Last30Days,
        LastYear,
        Custom,
        MaxRange
    }
}

/*
 * Defines fourteen date range kinds numbered 0 to 13, followed by MaxRange with value 14.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
    public enum SourceDateRangeType
    {
        Today, Week, Month, Year, WeekToDate, MonthToDate, YearToDate, PreviousWeek, PreviousMonth, PreviousYear,
        Last7Days, Last30Days, LastYear, Custom,
        MaxRange
    }
}

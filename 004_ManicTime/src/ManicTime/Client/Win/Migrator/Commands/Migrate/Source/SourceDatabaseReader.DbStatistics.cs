/*
 * Streams the rows of the DbStatistics and DbStatisticsGroup tables out of a SQL Server Compact
 * database, turning each row into a SourceDbStatistics or SourceDbStatisticsGroup object. Both
 * methods are iterators, so no work happens when they are called; each opens its own connection
 * when enumeration starts. The connection stays open while the caller walks the results and is
 * disposed when enumeration ends or the enumerator is disposed. The cancellation token is checked
 * once before the connection opens and again before each row is mapped.
 */
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timesheets;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// Yields one SourceDbStatistics per DbStatistics row, in ascending
        /// DaysIncludeLocalOnlyData order.
        /// </summary>
        public IEnumerable<SourceDbStatistics> GetDbStatistics(CancellationToken cancellationToken)
        {
            // Because this is an iterator, the check runs on the first MoveNext, not when
            // GetDbStatistics is called.
            cancellationToken.ThrowIfCancellationRequested();

            // The connection lives inside the iterator, so callers must finish or dispose the
            // enumeration to release it.
            using (var connection = OpenConnection(cancellationToken))
            {
                string selectCommand =
                    @"SELECT 
	                    CalendarSettings,
	                    DaysIncludeLocalOnlyData, 
	                    AccumulatedPoints, 
	                    SurveyStatuses,
	                    AccountIds,
	                    UnprocessedStatisticsOutputXml,
	                    StatisticsInputTimeline,
	                    GoalsOutputTimelineId
                    FROM DbStatistics
                    ORDER BY DaysIncludeLocalOnlyData asc";

                using(var commandObject = new SqlCeCommand(selectCommand, connection))
                {
                    // Rows are read one at a time as the caller pulls them; nothing is buffered
                    // here.
                    var resultReader = commandObject.ExecuteReader();

                    while (resultReader.Read())
                    {
                        // Cancellation stops enumeration between rows with an
                        // OperationCanceledException, leaving any objects already yielded with the
                        // caller.
                        cancellationToken.ThrowIfCancellationRequested();

                        var statistics = new SourceDbStatistics();

                        // Ordinals follow the SELECT list: 0 is CalendarSettings and 7 is
                        // GoalsOutputTimelineId, so reordering the query means renumbering these
                        // reads.
                        statistics.CalendarSettings = resultReader.GetStringSafe(0);
                        statistics.DaysIncludeLocalOnlyData = resultReader.GetGuidSafe(1);
                        statistics.AccumulatedPointsXml = resultReader.GetStringSafe(2);
                        statistics.SurveyStatusesXml = resultReader.GetStringSafe(3);
                        statistics.AccountIdsXml = resultReader.GetStringSafe(4);
                        statistics.UnprocessedStatisticsOutputXml = resultReader.GetStringSafe(5);
                        statistics.StatisticsInputTimelineTimeline = resultReader.GetGuidSafe(6);
                        statistics.GoalsOutputTimelineId = resultReader.GetGuidSafe(7);

                        yield return statistics;
                    }
                }
            }
        }

        /// <summary>
        /// Yields one SourceDbStatisticsGroup per DbStatisticsGroup row; the query has no ORDER BY,
        /// so row order is whatever the database returns.
        /// </summary>
        public IEnumerable<SourceDbStatisticsGroup> GetDbStatisticsGroup(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            using (var connection = OpenConnection(cancellationToken))
            {
                string selectCommand =
                    
                    @"SELECT 
	                    RelatedId,
	                    RelatedType,
	                    StatisticsInputTimeline, 
	                    CalendarSettings, 
	                    DaysIncludeLocalOnlyData,
	                    AccumulatedPoints,
	                    AccumulatedPointsForDeletedClassifications,
	                    SurveyStatuses,
	                    AccountIds,
	                    UnprocessedStatisticsOutputXml,
	                    GoalsOutputTimelineId
                    FROM DbStatisticsGroup";

                using(var commandObject = new SqlCeCommand(selectCommand, connection))
                {
                    var resultReader = commandObject.ExecuteReader();

                    while (resultReader.Read())
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        var statistics = new SourceDbStatisticsGroup();

                        // Eleven columns map to ordinals 0 to 10 in SELECT order; for example,
                        // AccumulatedPointsForDeletedClassifications is the seventh column,
                        // ordinal 6.
                        statistics.RelatedId = resultReader.GetGuidSafe(0);
                        statistics.RelatedType = resultReader.GetStringSafe(1);
                        statistics.StatisticsInputTimeline = resultReader.GetGuidSafe(2);
                        statistics.CalendarSettings = resultReader.GetStringSafe(3);
                        statistics.DaysIncludeLocalOnlyData = resultReader.GetGuidSafe(4);
                        statistics.AccumulatedPoints = resultReader.GetStringSafe(5);
                        statistics.AccumulatedPointsForDeletedClassifications = resultReader.GetStringSafe(6);
                        statistics.SurveyStatuses = resultReader.GetStringSafe(7);
                        statistics.AccountIds = resultReader.GetStringSafe(8);
                        statistics.UnprocessedStatisticsOutputXml = resultReader.GetStringSafe(9);
                        statistics.GoalsOutputTimelineId = resultReader.GetGuidSafe(10);

                        // Each object is handed out before the next row is read, so a caller that
                        // stops early never triggers further reads.
                        yield return statistics;
                    }
                }
            }
        }
    }
}

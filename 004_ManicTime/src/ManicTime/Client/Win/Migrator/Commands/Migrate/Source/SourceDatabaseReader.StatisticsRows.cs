/*
 * Streams the rows of three statistics tables in the source database as typed objects, one lazy
 * iterator per table. Each method opens its own connection inside an operation scope, reads
 * columns by position, casts them to fixed types, and maps stored short entry-type codes to the
 * new entry type with ConvertToNewEntryType. Because these are iterators, the scope and connection
 * stay open until enumeration finishes or the enumerator is disposed.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        public IEnumerable<SourceDbGroupStatistics> LoadGroupStatistics(CancellationToken cancellationToken)
        {
            // Because of yield, this check runs only when enumeration begins, not when the method
            // is called.
            cancellationToken.ThrowIfCancellationRequested();
            using (OperationScope.Start("LoadStatistics", null))
            using (var connection = OpenConnection(cancellationToken))
            {
                foreach (var values in connection.ReadRows("GroupStatistics"))
                {
                    // Cancellation is rechecked per row, so a long read can stop between rows and
                    // the using blocks still dispose the connection.
                    cancellationToken.ThrowIfCancellationRequested();
                    yield return new SourceDbGroupStatistics
                    {                        
                        Id = (int)values[0],
                        ModificationTime = (DateTime)values[1]                        
                    };
                }
            }
        }

        public IEnumerable<SourceDbTopStatistics> LoadTopStatistics(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using (OperationScope.Start("LoadStatistics", null))
            using (var connection = OpenConnection(cancellationToken))
            {
                foreach (var values in connection.ReadRows("TopStatistics"))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // Columns 3 and 4 must arrive boxed as short, since unboxing an int to short
                    // throws; the value is unboxed first, then converted to the enum.
                    yield return new SourceDbTopStatistics
                    {
                        Id = (int)values[0],
                        EntriesId = (int)values[1],
                        PositionTimestamp = (DateTime)values[2],
                        DateOperationType = (DateOperationType)((short)values[3]),
                        EntriesType = ((SourceEntryType)((short)values[4])).ConvertToNewEntryType(),
                        Text = (string)values[5]
                    };
                }
            }
        }

        private IEnumerable<SourceDbGroupStatisticsGroup> GetGroupStatisticsGroups(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using (OperationScope.Start("GetGroupStatisticsGroups", null))
            using (var connection = OpenConnection(cancellationToken))
            {
                // Each row holds a target id and type and a source id and type, and both types are
                // converted the same way.
                foreach (var values in connection.ReadRows("GroupStatisticsGroups"))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    yield return new SourceDbGroupStatisticsGroup                    
                    {
                        Id = (int)values[0],
                        ToId = (int)values[1],
                        ToType = ((SourceEntryType)((short)values[2])).ConvertToNewEntryType(),
                        FromId = (int)values[3],
                        FromType = ((SourceEntryType)((short)values[4])).ConvertToNewEntryType(),
                    };
                }
            }
        }
    }
}

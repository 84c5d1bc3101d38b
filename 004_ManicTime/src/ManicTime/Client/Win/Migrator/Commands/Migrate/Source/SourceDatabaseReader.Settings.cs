using System.Threading;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        public int? TryGetServerTimelineShareId(CancellationToken cancellationToken)
        {
            using (OperationScope.Start("TryGetServerTimelineShareId", null))
            using (var connection = OpenConnection(cancellationToken))
                return connection.ExecuteScalar<int?>("SELECT Value FROM Setting WHERE Name = 'ServerTimelineShareId'");
        }
    }
}

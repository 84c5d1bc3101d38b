/*
 * Exposes a server id through a plain read-write property backed by the serverId field, which is
 * zero until set.
 */
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource
{
    public partial class SourceServerTagSourceSettings
    {
        int serverId;

        public int ServerId
        {
            get { return serverId; }
            set { serverId = value; }
        }
    }
}

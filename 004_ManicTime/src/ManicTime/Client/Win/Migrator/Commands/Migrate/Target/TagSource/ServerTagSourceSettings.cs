/*
 * Holds one server identifier, given to the constructor and readable or replaceable afterward
 * through ServerId.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource
{
    public class ServerTagSourceSettings
    {
        private string _serverId;

        public string ServerId
        {
            get { return _serverId; }
            set { _serverId = value; }
        }

        public ServerTagSourceSettings(string serverId)
        {
            this.ServerId = serverId;
        }
    }
}

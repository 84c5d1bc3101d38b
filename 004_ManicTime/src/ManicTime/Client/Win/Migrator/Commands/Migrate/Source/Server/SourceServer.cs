/*
 * Holds a server connection: its id, URL, user name, password, a flag for syncing tags from the
 * server and how server tags are approved.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server
{
    public partial class SourceServer
    {
        public int ServerId { get; set; }
        
        public string Url { get; set; }
        
        public string Username { get; set; }
        
        public string Password { get; set; }
        
        public bool SyncTagsFromServer { get; set; }
        
        /// <summary>
        /// The property has the same name as its type.
        /// </summary>
        public ApproveServerTagsType ApproveServerTagsType { get; set; }
    }
}

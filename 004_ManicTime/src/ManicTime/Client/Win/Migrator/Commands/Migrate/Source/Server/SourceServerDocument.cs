/*
 * Holds a server document: a paused flag and the id of its server.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server
{
    public partial class SourceServerDocument
    {
        public bool IsPaused { get; set; }

        public int ServerId { get; set; }
    }
}

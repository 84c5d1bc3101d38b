/*
 * Declares a six-value enum whose default value, zero, is None.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server
{
    public enum ApproveServerTagsType { None, Warn, Strict, Tagged, CommentsWithTagsAndClient, CommentsWithTagsOrClient };        
}

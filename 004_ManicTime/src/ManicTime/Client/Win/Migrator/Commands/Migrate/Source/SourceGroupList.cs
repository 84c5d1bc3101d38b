/*
 * Describes a source group list: its id, a delete-when-unused flag, an optional color and the ids
 * of its member groups, all set once in the constructor.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceGroupList
    {
        public int GroupListId { get; }
        public bool DeleteWhenNotUsed { get; }
        public int? Color { get; }
        public int[] GroupIds { get; }

        public SourceGroupList(int groupListId, bool deleteWhenNotUsed, int? color, int[] groupIds)
        {
            GroupListId = groupListId;
            DeleteWhenNotUsed = deleteWhenNotUsed;
            Color = color;
            GroupIds = groupIds;
        }
    }
}

/*
 * Holds one source group's display data, two icon byte arrays, an optional folder link, text data
 * and two flags, all fixed at construction except GroupId. WithoutFolder builds a new instance
 * with FolderId set to null and every other value carried over, so a group can be detached from
 * its folder without changing the original object.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceGroup
    {
        /// <summary>
        /// Settable, unlike the rest, so the id can be replaced in place after construction.
        /// </summary>
        public int GroupId { get; set; }
        public string DisplayName { get; }
        public int Color { get; }
        public byte[] Icon16 { get; }
        public byte[] Icon32 { get; }
        /// <summary>
        /// Null means the group has no folder, which is exactly the state WithoutFolder produces.
        /// </summary>
        public int? FolderId { get; }
        public string TextData { get; }
        public string Key { get; }
        public bool DeleteWhenNotUsed { get; }
        public bool SkipColor { get; }

        public SourceGroup(
            int groupId,
            string displayName,
            int color,
            byte[] icon16,
            byte[] icon32,
            int? folderId,
            string textData,
            string key,
            bool deleteWhenNotUsed,
            bool skipColor)
        {
            GroupId = groupId;
            DisplayName = displayName;
            Color = color;
            Icon16 = icon16;
            Icon32 = icon32;
            FolderId = folderId;
            TextData = textData;
            Key = key;
            DeleteWhenNotUsed = deleteWhenNotUsed;
            SkipColor = skipColor;
        }

        public SourceGroup WithoutFolder()
        {
            // The icon arrays are passed by reference, so the copy and the original share the same
            // Icon16 and Icon32 arrays.
            return new SourceGroup(
                GroupId,
                DisplayName,
                Color,
                Icon16,
                Icon32,
                null,
                TextData,
                Key,
                DeleteWhenNotUsed,
                SkipColor
            );
        }
    }
}

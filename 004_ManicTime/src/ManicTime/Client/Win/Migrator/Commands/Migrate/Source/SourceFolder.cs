/*
 * Carries one source folder's identity, display name, color and key as plain values given to the
 * constructor.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceFolder
    {
        /// <summary>
        /// This is the only property with a setter, so the id can be reassigned after construction
        /// while the other values stay fixed.
        /// </summary>
        public int FolderId { get; set; }
        public string DisplayName { get; }
        public int Color { get; }
        public string Key { get; }

        public SourceFolder(int folderId, string displayName, int color, string key)
        {
            FolderId = folderId;
            DisplayName = displayName;
            Color = color;
            Key = key;
        }
    }
}

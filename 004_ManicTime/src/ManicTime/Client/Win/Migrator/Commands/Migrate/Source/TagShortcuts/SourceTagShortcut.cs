/*
 * Holds a tag shortcut: its tag groups, notes and a single key character.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagShortcuts
{
    public partial class SourceTagShortcut
    {
        public string[] TagGroups { get; set; }
        
        public string Notes { get; set; }

        /// <summary>
        /// The shortcut key is one char.
        /// </summary>
        public char Key { get; set; }
    }
}

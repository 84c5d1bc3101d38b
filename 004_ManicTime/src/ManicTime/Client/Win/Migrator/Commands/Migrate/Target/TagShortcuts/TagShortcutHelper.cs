using System.Linq;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagShortcuts
{
    public class TagShortcut
    {
        public string[] Tags { get; set; }
        public string Notes { get; set; }
        public char Key { get; set; }
    }

    public static class TagShortcutHelper
    {
        public static TagShortcut[] Read(SourceDatabaseReader sourceDatabaseReader, CancellationToken cancellationToken)
        {
            return sourceDatabaseReader.GetTagShortcuts(cancellationToken)
                .Select(shortcut => new TagShortcut { Tags = shortcut.TagGroups, Notes = shortcut.Notes, Key = shortcut.Key })
                .ToArray();
        }
    }
}

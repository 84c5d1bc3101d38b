using System.Linq;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.PinnedTags
{
    public static class PinnedTagHelper
    {
        public static TagNoteCombination[] Read(SourceDatabaseReader sourceDatabaseReader, CancellationToken cancellationToken)
        {
            return sourceDatabaseReader.GetPinnedTags(cancellationToken)?
                .Select(tag => new TagNoteCombination(tag.Tags, tag.Notes))
                .ToArray();
        }
    }
}

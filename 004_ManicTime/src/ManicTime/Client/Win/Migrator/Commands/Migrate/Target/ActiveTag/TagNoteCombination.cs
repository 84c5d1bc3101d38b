/*
 * Pairs tag strings with notes. The tags array is stored by reference, not copied, so edits to the
 * caller's array show through Tags.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
    public class TagNoteCombination
    {
        private readonly string[] tags;
        public string[] Tags
        {
            get { return this.tags; }
        }

        private readonly string notes;
        public string Notes
        {
            get { return this.notes; }
        }

        public TagNoteCombination(string[] tags, string notes)
        {
            this.tags = tags;
            this.notes = notes;
        }
    }
}

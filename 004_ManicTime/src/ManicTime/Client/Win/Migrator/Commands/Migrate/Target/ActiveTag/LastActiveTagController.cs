namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
    public class LastActiveTagController : TagNoteCombination
    {
        public LastActiveTagController(string[] tags, string notes) : base(tags, notes)
        {
        }
    }
}

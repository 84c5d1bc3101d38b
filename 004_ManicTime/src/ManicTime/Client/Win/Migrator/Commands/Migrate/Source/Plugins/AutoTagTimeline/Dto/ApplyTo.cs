/*
 * Defines two three-member enumerations whose values follow declaration order, starting at zero.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.AutoTagTimeline.Dto
{
    public enum ApplyTo
    {
        All,
        Selected,
        NotSelected
    }

    public enum AutoTagType
    {
        Regular,
        Absorb,
        Append
    }
}

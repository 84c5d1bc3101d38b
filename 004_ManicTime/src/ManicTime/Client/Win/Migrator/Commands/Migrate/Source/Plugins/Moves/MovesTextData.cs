/*
 * Carries Moves plugin data as two strings: a credential and the Moves data.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.Moves
{
    using System;

    [Serializable]
    public class MovesTextData
    {
        public string Credential { get; set; }

        public string MovesData { get; set; }
    }
}

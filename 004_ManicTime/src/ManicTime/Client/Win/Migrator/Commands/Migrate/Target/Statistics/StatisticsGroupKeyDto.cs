/*
 * Immutable pair of a group key and an int report group type, held in a group statistic's
 * GroupKeys list.
 */
using Newtonsoft.Json;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Statistics
{
    public class StatisticsGroupKeyDto
    {
        private readonly string key;
        private readonly int reportGroupType;
        public string Key => this.key;
        public int ReportGroupType => this.reportGroupType;

        /// <summary>
        /// Has no JsonConstructor attribute; as the only public constructor, Newtonsoft can still
        /// bind it by parameter name.
        /// </summary>
        public StatisticsGroupKeyDto(string key, int reportGroupType)
        {
            this.key = key;
            this.reportGroupType = reportGroupType;
        }
    }
}

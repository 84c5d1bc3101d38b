/*
 * Immutable statistics group and its list of statistics, also the entity that StatisticsDatabase
 * saves. A new group is built without an id or metadata. Its id stays 0, which makes SaveAsync
 * create it. The database later supplies id, timestamp and update time through SetMetadata. Update
 * and SetMetadata both return new instances. Update replaces the content and keeps the metadata,
 * so a later save updates the same record. SetMetadata replaces the metadata and keeps the
 * content.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Statistics
{
    public class StatisticsGroupDto
    {

        /// <summary>
        /// 0 means not yet stored. StatisticsDatabase uses it as the primary key and the string
        /// document key.
        /// </summary>
        private readonly int statisticsGroupId;

        private readonly string name;
        private readonly int displayOrder;
        private readonly int statisticsGroupType;

        private readonly int? chartType;

        private readonly int? groupBy;

        /// <summary>
        /// Version value configured through IsVersioned. It is null until the database assigns it.
        /// </summary>
        private readonly string timestamp;
        private readonly DateTime updatedUtcTime;

        private readonly IReadOnlyList<StatisticsDto> statistics;
        public int StatisticsGroupId => this.statisticsGroupId;
        public string Name => this.name;
        public int DisplayOrder => this.displayOrder;
        public int StatisticsGroupType => this.statisticsGroupType;
        public int? ChartType => this.chartType;
        public int? GroupBy => this.groupBy;
        public string Timestamp => this.timestamp;
        public DateTime UpdatedUtcTime => this.updatedUtcTime;
        public IReadOnlyList<StatisticsDto> Statistics => this.statistics;

        /// <summary>
        /// Newtonsoft matches parameters by name, so their order need not follow the field order,
        /// for example statisticsGroupType before displayOrder.
        /// </summary>
        [JsonConstructor]
        public StatisticsGroupDto(
            int statisticsGroupId,
            string name,
            int statisticsGroupType,
            int displayOrder,
            int? chartType,
            int? groupBy,
            string timestamp,
            DateTime updatedUtcTime,
            IReadOnlyList<StatisticsDto> statistics)
        {
            this.statisticsGroupId = statisticsGroupId;
            this.name = name;
            this.statisticsGroupType = statisticsGroupType;
            this.displayOrder = displayOrder;
            this.chartType = chartType;
            this.groupBy = groupBy;
            this.timestamp = timestamp;
            this.updatedUtcTime = updatedUtcTime;
            this.statistics = statistics;
        }

        /// <summary>
        /// For groups not yet stored. Id stays 0, timestamp null and updatedUtcTime DateTime's
        /// default value.
        /// </summary>
        public StatisticsGroupDto(
            string name,
            int statisticsGroupType,
            int displayOrder,
            int? chartType,
            int? groupBy,
            IReadOnlyList<StatisticsDto> statistics)
        {
            this.name = name;
            this.statisticsGroupType = statisticsGroupType;
            this.displayOrder = displayOrder;
            this.chartType = chartType;
            this.groupBy = groupBy;
            this.statistics = statistics;
        }

        /// <summary>
        /// Carries over id, Timestamp and UpdatedUtcTime, so the result keeps its identity and
        /// version for the UpdateAsync path in SaveAsync.
        /// </summary>
        public StatisticsGroupDto Update(
            string name,
            int statisticsGroupType,
            int displayOrder,
            int? chartType,
            int? groupBy,
            IReadOnlyList<StatisticsDto> statistics)
        {
            return new StatisticsGroupDto(this.StatisticsGroupId, name, statisticsGroupType, displayOrder, chartType, groupBy, this.Timestamp, this.UpdatedUtcTime, statistics);
        }

        /// <summary>
        /// Called from the ConfigureEntity callback in StatisticsDatabase with the parsed key and
        /// the stored metadata.
        /// </summary>
        public StatisticsGroupDto SetMetadata(int statisticsGroupId, string timestamp, DateTime updatedUtcTime)
        {
            return new StatisticsGroupDto(statisticsGroupId, this.Name, this.StatisticsGroupType, this.DisplayOrder, this.ChartType, this.GroupBy, timestamp, updatedUtcTime, this.Statistics);
        }
    }
}

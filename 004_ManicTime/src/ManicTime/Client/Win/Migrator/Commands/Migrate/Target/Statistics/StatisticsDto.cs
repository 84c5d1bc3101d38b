/*
 * Immutable description of one statistic inside a statistics group, read from or written to JSON
 * through Newtonsoft.Json. There are two shapes, each with its own factory. A group statistic
 * carries a key, group keys, folder keys, an operator and a visibility flag. A top statistic has
 * no key and carries a top count, a top type and a single folder key. The fields of the other
 * shape are left null, so readers tell the shapes apart by which fields are set.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Statistics
{
    public class StatisticsDto
    {
        private readonly string key;
        private readonly string name;
        private readonly int color;
        private readonly string schemaName;
        private readonly string statisticsType;
        private readonly int? topCount;
        private readonly int? topType;
        /// <summary>
        /// Stores the array passed to the constructor, exposed read-only to callers of GroupKeys.
        /// </summary>
        private readonly IReadOnlyList<StatisticsGroupKeyDto> groupKeys;
        private readonly IReadOnlyList<string> folderKeys;
        private readonly string folderKey;
        /// <summary>
        /// The @ prefix lets the C# keyword operator serve as an identifier, so the name stays
        /// "operator".
        /// </summary>
        private readonly string @operator;
        private readonly bool? isVisible;

        public string Key => this.key;
        public string Name => this.name;
        public int Color => this.color;
        public string SchemaName => this.schemaName;
        public string StatisticsType => this.statisticsType;
        public int? TopCount => this.topCount;
        public int? TopType => this.topType;
        public IReadOnlyList<StatisticsGroupKeyDto> GroupKeys => this.groupKeys;
        public IReadOnlyList<string> FolderKeys => this.folderKeys;
        public string FolderKey => this.folderKey;
        public string Operator => this.@operator;
        public bool? IsVisible => this.isVisible;

        /// <summary>
        /// Newtonsoft uses this constructor when deserializing, matching JSON properties to
        /// parameters by name. Nullable parameters missing from the JSON come through as null.
        /// </summary>
        [JsonConstructor]
        public StatisticsDto(
            string key,
            string name,
            int color,
            string schemaName,
            string statisticsType,
            int? topCount,
            int? topType,
            StatisticsGroupKeyDto[] groupKeys,
            string[] folderKeys,
            string folderKey,
            string @operator,
            bool? isVisible)
        {
            this.key = key;
            this.name = name;
            this.color = color;
            this.schemaName = schemaName;
            this.statisticsType = statisticsType;
            this.topCount = topCount;
            this.topType = topType;
            this.groupKeys = groupKeys;
            this.folderKeys = folderKeys;
            this.folderKey = folderKey;
            this.@operator = @operator;
            this.isVisible = isVisible;
        }

        /// <summary>
        /// Builds the group shape. TopCount, TopType and FolderKey are null, and the non-null
        /// isVisible is stored as a nullable bool.
        /// </summary>
        public static StatisticsDto CreateGroupStatisticsDto(
            string key,
            string name,
            int color,
            string schemaName,
            string statisticsType,
            StatisticsGroupKeyDto[] groupKeys,
            string[] folderKeys,
            string @operator,
            bool isVisible)
        {
            return new StatisticsDto(key, name, color, schemaName, statisticsType, null, null, groupKeys, folderKeys, null, @operator, isVisible);
        }

        /// <summary>
        /// Builds the top shape. Key, GroupKeys, FolderKeys, Operator and IsVisible are null, so a
        /// top statistic has no key of its own.
        /// </summary>
        public static StatisticsDto CreateTopStatisticsDto(
            string name,
            int color,
            string schemaName,
            string statisticsType,
            int topCount,
            int topType,
            string folderKey)
        {
            return new StatisticsDto(null, name, color, schemaName, statisticsType, topCount, topType, null, null, folderKey, null, null);
        }
    }
}

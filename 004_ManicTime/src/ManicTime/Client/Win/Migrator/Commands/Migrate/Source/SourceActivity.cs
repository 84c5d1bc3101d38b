/*
 * Holds source-side activity and database records and turns an activity's XML text data into
 * name/value pairs. GetMappedValuesFromTextData flattens the leaf children of the XML root and
 * swaps any ActivityId value for the new id found in the supplied map. SourceDatabaseSettings
 * cannot change after construction, while SourceActivity lets only its activity and group ids
 * change.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    #region SourceEntityTextDataHelper

    public static class SourceEntityTextDataHelper
    {
        /// <summary>
        /// An iterator: nothing is parsed until enumeration, so malformed XML throws from the
        /// caller's loop, not from this call. E.g.
        /// &lt;D&gt;&lt;ActivityId&gt;5&lt;/ActivityId&gt;&lt;Title&gt;x&lt;/Title&gt;&lt;/D&gt;
        /// with map {5→12} yields (ActivityId, 12) and (Title, "x").
        /// </summary>
        public static IEnumerable<KeyValuePair<string, object>> GetMappedValuesFromTextData(string textData, Dictionary<int, int> relatedActivityIdMap)
        {
            if (string.IsNullOrEmpty(textData))
            {
                yield break;
            }

            if (textData.StartsWith("<?xml ", StringComparison.Ordinal))
            {
                // Drops everything up to and including the first "?>", leaving the root element
                // for XElement.Parse.
                textData = textData.Substring(textData.IndexOf("?>", StringComparison.Ordinal) + 2);
            }

            var root = string.IsNullOrEmpty(textData) ? null : XElement.Parse(textData);
            if (root == null)
            {
                yield break;
            }

            foreach (var element in root.Elements())
            {
                // Only leaf children are kept; nested elements and RelatedActivityId are skipped.
                if (element.HasElements || element.Name.LocalName == "RelatedActivityId")
                {
                    continue;
                }

                object value;
                if (element.Name.LocalName == "ActivityId")
                {
                    int oldId;
                    // An ActivityId that does not parse or is not in the map drops the element
                    // instead of keeping the old id.
                    if (!int.TryParse(element.Value, out oldId))
                    {
                        continue;
                    }

                    // The map is used only here, so a null map fails only when a parsable
                    // ActivityId appears.
                    if (!relatedActivityIdMap.ContainsKey(oldId))
                    {
                        continue;
                    }

                    // Yields the new id boxed as an int, while every other value stays a string.
                    value = relatedActivityIdMap[oldId];
                }
                else
                {
                    value = element.Value;
                }

                // Elements with the same name are yielded as often as they occur.
                yield return new KeyValuePair<string, object>(element.Name.LocalName, value);
            }
        }
    }

    #endregion

    public partial class SourceDatabaseSettings
    {
        private readonly string databaseId;
        public string DatabaseId
        {
            get { return this.databaseId; }
        }

        private readonly string instanceName;
        public string InstanceName
        {
            get { return this.instanceName; }
        }

        private readonly bool? isDefaultInstanceName;
        public bool? IsDefaultInstanceName
        {
            get { return this.isDefaultInstanceName; }
        }

        #region Constructor

        public SourceDatabaseSettings(string databaseId, string instanceName, bool? isDefaultInstanceName)
        {
            this.databaseId = databaseId;
            this.instanceName = instanceName;
            this.isDefaultInstanceName = isDefaultInstanceName;
        }

        #endregion
    }

    public partial class SourceActivity
    {
        /// <summary>
        /// Unlike the other fields, this one and groupId are writable, so an activity's ids can be
        /// reassigned after construction.
        /// </summary>
        private int activityId;
        public int ActivityId
        {
            get { return this.activityId; }
            set { this.activityId = value; }
        }

        private readonly string displayName;
        public string DisplayName
        {
            get { return this.displayName; }
        }

        private int? groupId;
        public int? GroupId
        {
            get { return this.groupId; }
            set { this.groupId = value; }
        }

        private readonly int? groupListId;
        public int? GroupListId
        {
            get { return this.groupListId; }
        }

        private readonly DateTimeOffset startTime;
        public DateTimeOffset StartTime
        {
            get { return this.startTime; }
        }

        private readonly DateTimeOffset endTime;
        public DateTimeOffset EndTime
        {
            get { return this.endTime; }
        }

        private readonly string textData;
        public string TextData
        {
            get { return this.textData; }
        }

        #region Constructor

        public SourceActivity(int activityId, string displayName, int? groupId, int? groupListId, DateTimeOffset startTime, DateTimeOffset endTime, string textData)
        {
            this.activityId = activityId;
            this.displayName = displayName;
            this.groupId = groupId;
            this.groupListId = groupListId;
            this.startTime = startTime;
            this.endTime = endTime;
            this.textData = textData;
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;

// The members that the readers of the different source table layouts set on the source DTOs,
// beside the members that their own files declare.
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public enum TimelineType
    {
        Default = 0,
        LegacyExport = 1
    }

    public partial class SourceFolder
    {
        public SourceFolder()
        {
        }

        public SourceFolder(string folderGuid, string parentFolderGuid, string displayName, int sortOrder, int? colour, bool isVirtual,
            bool descriptionMarkDownEnabled, string folderType, int? assignedFolderColour, bool customColour)
        {
            FolderKey = folderGuid;
            ParentFolderKey = parentFolderGuid;
            DisplayName = displayName;
            SortOrder = sortOrder;
            Color = colour ?? 0;
            IsVirtual = isVirtual;
            DescriptionMarkDownEnabled = descriptionMarkDownEnabled;
            FolderType = folderType;
            AssignedFolderColour = assignedFolderColour;
            CustomColour = customColour;
        }

        public string ParentFolderKey { get; set; }
        public int SortOrder { get; set; }
        public bool IsVirtual { get; set; }
        public bool DescriptionMarkDownEnabled { get; set; }
        public string FolderType { get; set; }
        public int? AssignedFolderColour { get; set; }
        public bool CustomColour { get; set; }
        public int TimelineId { get; set; }
        public string FolderKey { get; set; }
        public DateTimeOffset? CreatedTime { get; set; }
        public string FolderPath { get; set; }
        public int? FolderSourceFileId { get; set; }
        public string ExportFilePath { get; set; }
        public DateTimeOffset? ModificationTime { get; set; }
        public long? ModificationTimeTicks { get; set; }
        public DateTimeOffset? ResumeTime { get; set; }
        public DateTimeOffset? FolderScanTime { get; set; }
        public DateTimeOffset? LastOpenStartTime { get; set; }
        public DateTimeOffset? LastOpenEndTime { get; set; }
        public DateTimeOffset? LastModificationTime { get; set; }
        public byte[] TimelineHash { get; set; }
        public int LastMutationId { get; set; }
        public bool? IsDeleted { get; set; }
        public string DeleteCallerName { get; set; }
        public string DeleteCallerIpAddress { get; set; }
        public DateTimeOffset? TimelineDeleteTime { get; set; }
    }

    public partial class SourceGroup
    {
        public SourceGroup()
        {
        }

        public SourceGroup(int groupId, string groupTypeId, int groupTypeName, int? dataId, int? dataName, long? thumbnail, string start, string end,
            bool hasCustomStart, bool hasCustomEnd)
        {
            GroupId = groupId;
            GroupTypeId = groupTypeId;
            GroupTypeName = groupTypeName;
            DataId = dataId;
            DataName = dataName;
            Thumbnail = thumbnail;
            Start = start;
            End = end;
            HasCustomStart = hasCustomStart;
            HasCustomEnd = hasCustomEnd;
        }

        public string GroupTypeId { get; set; }
        public int GroupTypeName { get; set; }
        public int? DataId { get; set; }
        public int? DataName { get; set; }
        public long? Thumbnail { get; set; }
        public string Start { get; set; }
        public string End { get; set; }
        public bool HasCustomStart { get; set; }
        public bool HasCustomEnd { get; set; }

        public string GroupKey { get; set; }
        public bool? IsUser { get; set; }
        public bool? IsEnabled { get; set; }
        public bool? IsDirectory { get; set; }
        public DateTimeOffset? CreatedTime { get; set; }
        public long LastMutationId { get; set; }
        public DateTimeOffset? LastActivityTime { get; set; }
        public DateTimeOffset? FirstActivityTime { get; set; }
        public int? MinRarsId { get; set; }
        public int? MaxRarsId { get; set; }
        public int? SearchKey { get; set; }
        public DateTimeOffset? LastSummaryScanTime { get; set; }
        public DateTimeOffset? LastSchemaChangeTime { get; set; }
        public bool? IsDeleted { get; set; }
        public string DeleteCallerName { get; set; }
        public string DeleteCallerIpAddress { get; set; }
        public DateTimeOffset? DeleteTime { get; set; }
    }

    public partial class SourceGroupList
    {
        public SourceGroupList()
        {
        }

        public SourceGroupList(int groupListId, string name, string key, int[] groupIds)
        {
            GroupListId = groupListId;
            Name = name;
            GroupKey = key;
            GroupIds = groupIds;
        }

        public string Name { get; set; }
        public int GroupId { get; set; }
        public string GroupKey { get; set; }
        public bool? IsUser { get; set; }
        public bool? IsEnabled { get; set; }
        public bool? IsDirectory { get; set; }
        public DateTimeOffset? CreatedTime { get; set; }
        public DateTimeOffset? LastActivityTime { get; set; }
        public DateTimeOffset? FirstActivityTime { get; set; }
        public int? MinRarsId { get; set; }
        public int? MaxRarsId { get; set; }
        public int? Order { get; set; }
    }

    public partial class SourceTimeline
    {
        public SourceTimeline()
        {
        }

        public byte[] TimelineHash { get; set; }
        public long LastMutationId { get; set; }
        public Guid? TimelineKey { get; set; }
        public string TimelineName { get; set; }
        public string TimelineDescription { get; set; }
        public int? GroupId { get; set; }
        public string GroupKey { get; set; }
        public int? LastFolderId { get; set; }
        public long? FolderMutationId { get; set; }
        public string FolderKey { get; set; }
        public bool? IsDefault { get; set; }
        public bool? ExportMetadata { get; set; }
        public bool? ExcludeFromExports { get; set; }
        public bool? IsReadOnly { get; set; }
        public bool? IsReadOnlyChangable { get; set; }
        public DateTimeOffset? LatestActivityUpdateTime { get; set; }
        public bool? IsDemo { get; set; }
        public int? TimelineType { get; set; }
        public bool? IsShared { get; set; }
        public string SharedCode { get; set; }
        public bool? UseSharedPassword { get; set; }
        public string SharedPassword { get; set; }
        public bool? IsDeleted { get; set; }
        public string DeleteCallerName { get; set; }
        public string DeleteCallerIpAddress { get; set; }
        public DateTimeOffset? TimelineDeleteTime { get; set; }
        public string Database { get; set; }
        public SourceTimelinePrivacySettings privacySettings { get; set; } = new SourceTimelinePrivacySettings();
        public Dictionary<string, object> CustomDataDict { get; set; }
    }

    public class SourceTimelinePrivacySettings
    {
        public bool? IsModelServerPrivate { get; set; }
        public bool? IsServerPrivate { get; set; }
    }

    public partial class SourceActivity
    {
        public SourceActivity()
        {
        }

        public SourceActivity(int activityId, string type, string name, string instanceId, DateTimeOffset startTime, DateTimeOffset endTime, string textData)
        {
            this.activityId = activityId;
            this.displayName = name;
            this.startTime = startTime;
            this.endTime = endTime;
            this.textData = textData;
            Type = type;
            InstanceId = instanceId;
        }

        public string Type { get; set; }
        public string InstanceId { get; set; }
        public int TimelineId { get; set; }
        public int FolderId { get; set; }
        public int? TagId { get; set; }
        public long StartTips { get; set; }
        public long StartTimeTicks { get; set; }
        public long EndTips { get; set; }
        public long EndTimeTicks { get; set; }
        public bool? IsDeleted { get; set; }
        public string DeleteCallerName { get; set; }
        public string DeleteCallerIpAddress { get; set; }
        public DateTimeOffset? TimelineDeleteTime { get; set; }
    }

    public partial class SourceDatabaseSettings
    {
        public string UserName { get; set; }
        public bool? IsMultiUser { get; set; }
        public string Schema { get; set; }
    }
}

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    public enum DateOperationType : short
    {
    }

    public enum SourceEntryType : short
    {
    }

    public static class SourceEntryTypeExtensions
    {
        /// <summary>The entry type as the new statistics store it.</summary>
        public static short ConvertToNewEntryType(this SourceEntryType entryType) => (short)entryType;
    }

    public partial class SourceDbGroupStatistics
    {
        public int Id { get; set; }
        public DateTime ModificationTime { get; set; }
        public DateTimeOffset? Day { get; set; }
        public int? GroupId { get; set; }
        public DateTimeOffset? WeekOfYear { get; set; }
        public DateTimeOffset? MonthStart { get; set; }
        public int? TotalMinutes { get; set; }
        public int? RecordedMinutes { get; set; }
    }

    public partial class SourceDbTopStatistics
    {
        public int Id { get; set; }
        public int EntriesId { get; set; }
        public DateTime PositionTimestamp { get; set; }
        public DateOperationType DateOperationType { get; set; }
        public short EntriesType { get; set; }
        public string Text { get; set; }
        public DateTimeOffset? Day { get; set; }
        public int? TagId { get; set; }
        public DateTimeOffset? WorkingDay { get; set; }
        public int? SplitMask { get; set; }
        public int? TotalMinutes { get; set; }
        public int? RecordedMinutes { get; set; }
    }

    public partial class SourceDbGroupStatisticsGroup
    {
        public int Id { get; set; }
        public int ToId { get; set; }
        public short ToType { get; set; }
        public int FromId { get; set; }
        public short FromType { get; set; }
        public DateTimeOffset? Day { get; set; }
        public string GroupKey { get; set; }
        public DateTimeOffset? WeekOfYear { get; set; }
        public DateTimeOffset? MonthStart { get; set; }
        public int? TotalMinutes { get; set; }
        public int? RecordedMinutes { get; set; }
    }

    public partial class SourceDbStatistics
    {
        public DateTimeOffset? Day { get; set; }
        public int? TagId { get; set; }
        public DateTimeOffset? WorkingDay { get; set; }
        public int? SplitMask { get; set; }
        public int? TotalMinutes { get; set; }
        public int? RecordedMinutes { get; set; }
        public string CalendarSettings { get; set; }
        public Guid? DaysIncludeLocalOnlyData { get; set; }
        public string AccumulatedPointsXml { get; set; }
        public string SurveyStatusesXml { get; set; }
        public string AccountIdsXml { get; set; }
        public string UnprocessedStatisticsOutputXml { get; set; }
        public Guid? StatisticsInputTimelineTimeline { get; set; }
        public Guid? GoalsOutputTimelineId { get; set; }
    }

    public partial class SourceDbStatisticsGroup
    {
        public DateTimeOffset? Day { get; set; }
        public string TagKey { get; set; }
        public int? TagId { get; set; }
        public DateTimeOffset? WorkingDay { get; set; }
        public int? SplitMask { get; set; }
        public int? TotalMinutes { get; set; }
        public int? RecordedMinutes { get; set; }
        public Guid? RelatedId { get; set; }
        public string RelatedType { get; set; }
        public Guid? StatisticsInputTimeline { get; set; }
        public string CalendarSettings { get; set; }
        public Guid? DaysIncludeLocalOnlyData { get; set; }
        public string AccumulatedPoints { get; set; }
        public string AccumulatedPointsForDeletedClassifications { get; set; }
        public string SurveyStatuses { get; set; }
        public string AccountIds { get; set; }
        public string UnprocessedStatisticsOutputXml { get; set; }
        public Guid? GoalsOutputTimelineId { get; set; }

        public static implicit operator Target.Statistics.StatisticsGroupDto(SourceDbStatisticsGroup group) =>
            new Target.Statistics.StatisticsGroupDto(group.Name, group.StatisticsGroupType, group.DisplayOrder, group.GraphType, group.GroupBy,
                new Target.Statistics.StatisticsDto[0]);
    }
}

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagShortcuts
{
    public partial class SourceTagShortcut
    {
        public int? ShortcutId { get; set; }
        public int? TagTitle { get; set; }
        public int? StartHour { get; set; }
        public int? StartMinute { get; set; }
        public int? SelectedDay { get; set; }
        public int? SelectedMonday { get; set; }
        public int? SelectedTuesday { get; set; }
        public int? SelectedWednesday { get; set; }
        public int? SelectedThursday { get; set; }
        public int? SelectedFriday { get; set; }
        public int? SelectedSaturday { get; set; }
        public int? SelectedSunday { get; set; }
        public int? StopAny { get; set; }
        public int? StopHour { get; set; }
        public int? StopMinute { get; set; }
        public int? Enabled { get; set; }
    }
}

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
    public partial class SourceTimeSheet
    {
        public int? TimeSheetId { get; set; }
        public int? TimelineId { get; set; }
        public DateTimeOffset? Time { get; set; }
        public string Message { get; set; }
    }
}

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server
{
    public partial class SourceServer
    {
        public SourceServer()
        {
        }

        public SourceServer(Guid serverGuid, string name)
        {
            ServerGuid = serverGuid;
            Name = name;
        }

        public Guid ServerGuid { get; set; }
        public string Name { get; set; }
        public string Host { get; set; }
        public string Key { get; set; }
        public DateTime VersionDB { get; set; }
        public int IsActive { get; set; }
        public int? ProductMajorVersion { get; set; }
    }

    public partial class SourceServerDocument
    {
        public SourceServerDocument()
        {
        }

        public SourceServerDocument(Guid serverGuid, string document)
        {
            ServerGuid = serverGuid;
            Document = document;
        }

        public Guid ServerGuid { get; set; }
        public string Document { get; set; }
        public string Owner { get; set; }
    }

    public partial class SourceTimelineShare
    {
        public SourceTimelineShare()
        {
        }

        public SourceTimelineShare(Guid timelineShareGuid, string name, string owner, Guid serverGuid, string serverTimelineId, Uri url, bool isActive, bool isOwner)
        {
            TimelineShareGuid = timelineShareGuid;
            Name = name;
            Owner = owner;
            ServerGuid = serverGuid;
            ServerTimelineId = serverTimelineId;
            Url = url;
            IsActive = isActive;
            IsOwner = isOwner;
        }

        public Guid TimelineShareGuid { get; set; }
        public string Name { get; set; }
        public string Owner { get; set; }
        public Guid ServerGuid { get; set; }
        public Uri Url { get; set; }
        public bool IsActive { get; set; }
        public bool IsOwner { get; set; }
        public string ExportUrl { get; set; }
        public int DataId { get; set; }
        public int? OwnerAccessId { get; set; }
        public int? DefaultAccessId { get; set; }
    }
}

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource
{
    public partial class SourceTagSourceInstanceDocument
    {
        public SourceTagSourceInstanceDocument()
        {
        }

        public SourceTagSourceInstanceDocument(Guid instanceGuid, string document)
        {
            InstanceGuid = instanceGuid;
            SourceData = document;
        }

        public Guid InstanceGuid { get; set; }
        public int SourceInstanceId { get; set; }
        public int SourceId { get; set; }
        public string SourceType { get; set; }
        public string SourceVersion { get; set; }
        public int? ParentSourceId { get; set; }
        public string Path { get; set; }
        public string SourceData { get; set; }
        public object Settings { get; set; }
    }

    public partial class SourceTagSourceInstanceCacheDocument
    {
        public SourceTagSourceInstanceCacheDocument()
        {
        }

        public SourceTagSourceInstanceCacheDocument(Guid instanceGuid, string document)
        {
            InstanceGuid = instanceGuid;
            Document = document;
        }

        public Guid InstanceGuid { get; set; }
        public string Document { get; set; }
        public int SourceInstanceId { get; set; }
        public int SourceTagSourceInstanceId { get; set; }
        public bool IsServerSource { get; set; }
        public SourceTagSourceItem[] CachedTagCombinations { get; set; }
    }

    public partial class SourceServerTagSourceSettings
    {
        public int? UserId { get; set; }
    }
}

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks
{
    public partial class SourceFreshBooksDailyTimeEntryPerProjectDocument
    {
        public SourceFreshBooksDailyTimeEntryPerProjectDocument()
        {
        }

        public SourceFreshBooksDailyTimeEntryPerProjectDocument(string key, string document)
        {
            Key = key;
            Document = document;
        }

        public string Key { get; set; }
        public string Document { get; set; }
        public string Date { get; set; }
        public string ProjectId { get; set; }
    }
}

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.QuickBooksExport
{
    public partial class SourceQuickBooksExportSettings
    {
        public bool Enabled { get; set; }
        public string Hostname { get; set; }
        public string SenderEmail { get; set; }
        public bool AdvanceSelected { get; set; }
        public decimal BillableHourlyRate { get; set; }
        public bool MarkUnbilled { get; set; }
        public bool AggregateByDays { get; set; }
        public bool ExportAttachments { get; set; }
        public string IntegrationType { get; set; }
        public string LastQuickBooksAccessToken { get; set; }
        public string LastQuickBooksRefreshToken { get; set; }
        public DateTime? LastQuickBooksExportEndTime { get; set; }
        public bool TwoFactorAuthenticationInitialized { get; set; }
    }
}

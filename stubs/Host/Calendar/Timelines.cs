// Stand-in for the host's timeline API that the calendar plug-ins build on: timelines and their
// types, activities, groups, folders, the registries that keep what plug-ins register, and the
// factories the host builds timelines and their entities with.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;

namespace Finkit.ManicTime.Plugins
{
    public interface ITimelineEntityFactory
    {
        T Create<T>(Timeline timeline) where T : class;
    }

    public interface ITranslator
    {
        string Translate(string key);
    }

    /// <summary>Translates a key into itself: the host's translations are not part of the stand-in.</summary>
    public class KeyTranslator : ITranslator
    {
        public string Translate(string key) => key;
    }
}

namespace Finkit.ManicTime.Plugins.Timelines
{
    public class TimelineType
    {
        public TimelineType(string source, string typeName, Func<string> getDisplayName, bool isSingleton = false)
        {
            Source = source;
            TypeName = typeName;
            GetDisplayName = getDisplayName;
            IsSingleton = isSingleton;
        }

        public string Source { get; }

        public string TypeName { get; }

        public Func<string> GetDisplayName { get; }

        public bool IsSingleton { get; }

        public bool CanBeShownInSingleTimelineReport { get; set; }

        public bool UseQueue { get; set; }
    }

    public class TimelineOwner
    {
        public string DisplayName { get; set; }
    }

    public class Timeline
    {
        private readonly Func<Timeline, string> _getDefaultDisplayName;

        public Timeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
        {
            TimelineType = timelineType;
            TimelineTypeName = typeName;
            GenericTypeName = genericTypeName;
            _getDefaultDisplayName = getDefaultDisplayName;
        }

        public TimelineType TimelineType { get; }

        public string TimelineTypeName { get; set; }

        public string GenericTypeName { get; }

        public Dictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        public string Name { get; set; }

        public string Title { get; set; }

        public string ErrorMessage { get; set; }

        public long Version { get; set; }

        public TimeSpan UpdateInterval { get; set; }

        public TimelineOwner Owner { get; set; } = new TimelineOwner();

        public string DisplayName => Name ?? _getDefaultDisplayName?.Invoke(this);

        public T GetPropertyValueOrDefault<T>(string name)
        {
            return Properties.TryGetValue(name, out var value) && value is T typed ? typed : default(T);
        }

        public void SetPropertyValue(string name, object value)
        {
            Properties[name] = value;
        }
    }

    public interface ITimelineTypeRegistry
    {
        void RegisterTimelineType(TimelineType timelineType);

        void RegisterTimelineFactory<T>(string typeName, Func<T> createTimeline) where T : Timeline;

        void RegisterTimelineEntityFactory<T>(string typeName, Func<T> createActivity) where T : Activity;
    }

    /// <summary>Keeps the registered timeline types and factories, and builds timelines and their entities with them.</summary>
    public class TimelineTypeRegistry : ITimelineTypeRegistry, ITimelineFactory, ITimelineEntityFactory
    {
        private readonly Dictionary<string, Func<Timeline>> _timelineFactories = new Dictionary<string, Func<Timeline>>();
        private readonly Dictionary<string, Func<Activity>> _activityFactories = new Dictionary<string, Func<Activity>>();

        public List<TimelineType> TimelineTypes { get; } = new List<TimelineType>();

        public void RegisterTimelineType(TimelineType timelineType) => TimelineTypes.Add(timelineType);

        public void RegisterTimelineFactory<T>(string typeName, Func<T> createTimeline) where T : Timeline
        {
            _timelineFactories[typeName] = createTimeline;
        }

        public void RegisterTimelineEntityFactory<T>(string typeName, Func<T> createActivity) where T : Activity
        {
            _activityFactories[typeName] = createActivity;
        }

        public Timeline Create(string typeName, string schemaName)
        {
            return _timelineFactories[typeName]();
        }

        public T Create<T>(Timeline timeline) where T : class
        {
            if (typeof(T) == typeof(Group))
                return new Group() as T;
            return _activityFactories[timeline.TimelineTypeName]() as T;
        }
    }
}

namespace Finkit.ManicTime.Plugins.Activities
{
    public class Activity
    {
        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string Description { get; set; }

        public string Comment { get; set; }

        public string ExternalId { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public bool IsTimeSpecified { get; set; } = true;

        public bool IsActive { get; set; } = true;

        public bool Unconfirmed { get; set; }

        public Group Group { get; set; }

        public void SetExternalId(string id) => ExternalId = id;

        public void SetSourceName(string id) => ExternalId = id;

        public void SetTitle(string title) => DisplayName = title;

        public void SetDisplayName(string title) => DisplayName = title;

        public void SetDescription(string description) => Description = description;

        public void SetStart(DateTime start) => StartTime = start;

        public void SetEnd(DateTime end) => EndTime = end;

        public void SetGroup(Group group) => Group = group;
    }

    /// <summary>An activity of a timeline with one group for each activity.</summary>
    public class SingleGroupActivity : Activity
    {
        public SingleGroupActivity(Func<Activity, string> getGroupName = null)
        {
        }
    }
}

namespace Finkit.ManicTime.Plugins.Groups
{
    public class Group
    {
        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string DisplayKey { get; set; }

        public string ExternalId { get; set; }

        public int Color { get; set; }

        public void SetExternalId(string id) => ExternalId = id;

        public void SetSourceName(string id) => ExternalId = id;

        public void SetDisplayName(string name) => DisplayName = name;

        public string GetDisplayName() => DisplayName;

        public void SetLocalName(string name) => Name = name;

        public void SetColor(int color) => Color = color;
    }
}

namespace Finkit.ManicTime.Plugins.Folders
{
    public class Folder
    {
        public string Name { get; set; }
    }
}

namespace Finkit.ManicTime.Client.Views.DayView
{
    public class DayViewLoadResult
    {
        public DayViewLoadResult(IEnumerable<Activity> activities, Folder[] folders, object timestamp)
        {
            Activities = activities.ToArray();
            Folders = folders;
            Timestamp = timestamp;
        }

        public Activity[] Activities { get; }

        public Folder[] Folders { get; }

        public object Timestamp { get; }
    }

    public interface IDayViewLoader
    {
        void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime,
            Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete);
    }
}

namespace Finkit.ManicTime.Client.Plugins
{
    public interface IActivityFetcher
    {
        IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData);
    }

    public static class DateConverter
    {
        /// <summary>The date of a day number, counted as OLE Automation dates are.</summary>
        public static DateTime ToDateTime(this int day) => DateTime.FromOADate(day);
    }
}

namespace Finkit.ManicTime.Common.Core
{
    public interface ITimelineFactory
    {
        Timeline Create(string typeName, string schemaName);
    }
}

namespace Finkit.ManicTime.Common.Servers.Repositories
{
    public interface IPasswordEncryptor
    {
        string EncryptPassword(string password);

        string DecryptPassword(string encryptedPassword);
    }
}

namespace Finkit.ManicTime.Client.Timelines.Messaging
{
    /// <summary>Sends timeline changes to the host's timeline store; the stand-in keeps them and counts versions.</summary>
    public class TimelinesMessageClient
    {
        public List<Timeline> Updated { get; } = new List<Timeline>();

        public Task<Timeline> UpdateTimelineAsync(Timeline timeline, CancellationToken cancellationToken)
        {
            timeline.Version++;
            Updated.Add(timeline);
            return Task.FromResult(timeline);
        }
    }
}

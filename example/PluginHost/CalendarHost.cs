// The host's part for a calendar plug-in: the services it hands in, then a timeline made with the
// registered factory, loaded through the registered day-view loader and activity fetcher.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Timelines.Messaging;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace PluginHost
{
    public class CalendarHost
    {
        public ServiceRegistry Services { get; } = new ServiceRegistry();

        public TimelineTypeRegistry Timelines { get; } = new TimelineTypeRegistry();

        public SourceTypeRegistry SourceTypes { get; } = new SourceTypeRegistry();

        public PluginContext Context { get; } = new PluginContext { PluginVersion = "1.0", DataDirectory = Path.GetFullPath("plugin-data") };

        public void Start(string pluginAssembly)
        {
            Context.Name = pluginAssembly;
            Services.RegisterInstance<ITimelineEntityFactory>(Timelines);
            Services.RegisterInstance<IPasswordEncryptor>(new PasswordEncryptor());
            Services.RegisterInstance(new TimelinesMessageClient());
            Program.ConstructPlugin(pluginAssembly, Services, new KeyTranslator(), Timelines, SourceTypes, Context);
        }

        /// <summary>Loads the range through the day-view loader, then day by day through the activity fetcher, and prints both.</summary>
        public int Load(string sourceTypeName, Timeline timeline, DateTime from, DateTime to, TextWriter output)
        {
            var (activities, exception) = LoadDayView(sourceTypeName, timeline, from, to);
            if (exception != null)
            {
                exception = Program.Unwrap(exception);
                output.WriteLine("day view error: " + exception.GetType().FullName + ": " + exception.Message);
                return 1;
            }
            output.WriteLine("day view " + from.ToString("yyyy-MM-dd HH:mm") + " to " + to.ToString("yyyy-MM-dd HH:mm") + ":");
            Print(activities, output);
            output.WriteLine("activity fetcher, days " + from.ToString("yyyy-MM-dd") + " to " + to.ToString("yyyy-MM-dd") + ":");
            Print(SourceTypes.ActivityFetchers[sourceTypeName].Enumerate(timeline, (int)from.ToOADate(), (int)to.ToOADate(), null, false), output);
            return 0;
        }

        /// <summary>Runs the registered day-view loader for one timeline and waits for its callback.</summary>
        public (Activity[] activities, Exception error) LoadDayView(string sourceTypeName, Timeline timeline, DateTime from, DateTime to)
        {
            var loaded = new TaskCompletionSource<(Activity[], Exception)>();
            SourceTypes.DayViewLoaders[sourceTypeName].BeginLoad(new Dictionary<Timeline, object> { [timeline] = null }, from, to,
                (result, error) => loaded.TrySetResult((result[timeline]?.Activities, error)));
            return loaded.Task.Result;
        }

        private static void Print(IEnumerable<Activity> activities, TextWriter output)
        {
            foreach (var activity in activities)
            {
                var time = activity.IsTimeSpecified && activity.IsActive
                    ? activity.StartTime.ToString("yyyy-MM-dd HH:mm") + " - " + activity.EndTime.ToString("HH:mm")
                    : activity.StartTime.ToString("yyyy-MM-dd") + " untimed   ";
                output.WriteLine("  " + time + "  " + activity.DisplayName + " | " + activity.Description
                    + (activity.Group?.DisplayName is string group && group != "" ? " | group " + group + " #" + activity.Group.Color.ToString("X6") : ""));
            }
        }
    }
}

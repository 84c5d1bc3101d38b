using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClientPlugins.Timelines.ExchangeCalendar;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using PluginHost;
using Xunit;

public class ExchangeServerFixture : IDisposable
{
    public static readonly DateTime Day = new DateTime(2026, 12, 18);

    public TestFolder Folder { get; } = new TestFolder();

    public StandInServer Server { get; }

    public ExchangeServerFixture()
    {
        string At(int hours, int minutes = 0) => new DateTimeOffset(Day.AddHours(hours).AddMinutes(minutes)).ToString("o");
        var data = Folder.File("exchange.json", "{\"users\": {\"anna\": \"secret\"}, \"items\": ["
            + "{\"subject\": \"Standup\", \"location\": \"Room 1\", \"start\": \"" + At(9) + "\", \"end\": \"" + At(9, 15) + "\", \"requiredAttendees\": [\"Bob\", \"Eve\"]},"
            + "{\"subject\": \"Late\", \"start\": \"" + At(23, 30) + "\", \"end\": \"" + At(25) + "\"},"
            + "{\"subject\": \"Holiday\", \"start\": \"" + At(24) + "\", \"end\": \"" + At(48) + "\", \"isAllDay\": true},"
            + "{\"subject\": \"Review\", \"location\": \"\", \"start\": \"" + At(38) + "\", \"end\": \"" + At(39) + "\"}]}");
        Server = new StandInServer("ExchangeServer/server.py", "\"" + data + "\" --state \"" + Folder.Path + "\"");
        Environment.SetEnvironmentVariable("EXCHANGE_SERVICE_ADDRESS", Server.Announcement[0]);
        Program.TrustCertificate(Server.Announcement[1]);
    }

    public void Dispose()
    {
        Server.Dispose();
        Folder.Dispose();
    }
}

public class ExchangeCalendarTests : IClassFixture<ExchangeServerFixture>
{
    private const string TypeName = ExchangeCalendarLoaderPluginConstants.TimelineTypeName;
    private static readonly DateTime Day = ExchangeServerFixture.Day;
    private readonly CalendarHost _host = new CalendarHost();

    public ExchangeCalendarTests()
    {
        _host.Start("ClientPlugins.Timelines.ExchangeCalendar");
    }

    private Timeline NewTimeline(string password = "secret", string email = null)
    {
        var timeline = _host.Timelines.Create(TypeName, null);
        if (password != null)
        {
            timeline.Properties["UserName"] = "anna";
            timeline.Properties["EncryptedPassword"] = new PasswordEncryptor().EncryptPassword(password);
        }
        if (email != null)
            timeline.Properties["Email"] = email;
        return timeline;
    }

    private (Activity[], Exception) DayView(Timeline timeline, DateTime from, DateTime to) => _host.LoadDayView(TypeName, timeline, from, to);

    private static string Show(Activity a) =>
        (a.IsTimeSpecified ? a.StartTime.ToString("dd HH:mm") + "-" + a.EndTime.ToString("dd HH:mm") : "untimed " + a.StartTime.ToString("dd")) + " " + a.Name + " | " + a.Description;

    [Fact]
    public void Registration_registers_the_timeline_type_and_its_loaders()
    {
        Assert.Equal(TypeName, _host.Timelines.TimelineTypes.Single().TypeName);
        Assert.IsType<ExchangeCalendarTimeline>(_host.Timelines.Create(TypeName, null));
        Assert.IsType<SingleGroupActivity>(_host.Timelines.Create<Activity>(NewTimeline()));
        Assert.IsType<ExchangeCalendarDayViewLoader>(_host.SourceTypes.DayViewLoaders[TypeName]);
        Assert.IsType<ExchangeCalendarActivityFetcher>(_host.SourceTypes.ActivityFetchers[TypeName]);
        Assert.Equal("help/add-exchange-timeline", _host.SourceTypes.SourceTypes[TypeName].HelpWebTopic);
        Assert.True(_host.SourceTypes.WizardViewModels.ContainsKey(TypeName));
    }

    [Fact]
    public void Day_view_loads_the_items_of_the_range_clipped_with_all_day_items_on_their_day()
    {
        var (first, error) = DayView(NewTimeline(), Day, Day.AddDays(1));
        Assert.Null(error);
        Assert.Equal(new[] { "18 09:00-18 09:15 Standup | Standup (Room 1) (Bob, Eve)", "18 23:30-19 00:00 Late | Late" }, first.Select(Show));
        var (second, _) = DayView(NewTimeline(), Day.AddDays(1), Day.AddDays(2));
        Assert.Equal(new[] { "19 00:00-19 01:00 Late | Late", "untimed 19 Holiday | Holiday", "19 14:00-19 15:00 Review | Review" }, second.Select(Show));
        Assert.False(second[1].IsTimeSpecified);
        Assert.Equal(Day.AddDays(2), second[1].EndTime);
    }

    [Fact]
    public void All_day_items_are_left_out_of_a_range_that_starts_on_another_day()
    {
        var (activities, _) = DayView(NewTimeline(), Day.AddHours(12), Day.AddDays(1).AddHours(12));
        Assert.Equal(new[] { "18 23:30-19 01:00 Late | Late" }, activities.Select(Show));
    }

    [Fact]
    public void Activity_fetcher_loads_a_range_of_day_numbers()
    {
        var fetched = _host.SourceTypes.ActivityFetchers[TypeName].Enumerate(NewTimeline(), (int)Day.ToOADate(), (int)Day.AddDays(2).ToOADate(), null, false);
        // All-day items count only on the first day of the range.
        Assert.Equal(new[] { "Standup", "Late", "Review" }, fetched.Select(a => a.Name));
    }

    [Fact]
    public void Missing_or_wrong_credentials_end_in_the_error_callback()
    {
        var (none, error) = DayView(NewTimeline(password: null), Day, Day.AddDays(1));
        Assert.Null(none);
        Assert.IsType<InvalidOperationException>(error);
        var (_, refused) = DayView(NewTimeline("wrong"), Day, Day.AddDays(1));
        Assert.Contains("401", refused.Message);
    }

    [Fact]
    public void Office_365_is_used_only_without_credentials_and_stops_at_a_hidden_value()
    {
        var (activities, error) = DayView(NewTimeline(email: "anna@example.com"), Day, Day.AddDays(1));
        Assert.Null(error);
        Assert.Equal(2, activities.Length);
        var (_, stopped) = DayView(NewTimeline(password: null, email: "anna@example.com"), Day, Day.AddDays(1));
        Assert.IsType<NotSupportedException>(Program.Unwrap(stopped));
    }

    [Fact]
    public void Example_host_prints_the_exchange_activities()
    {
        var output = new StringWriter();
        Assert.Equal(0, Program.Run(new[] { "exchange", "anna", "secret", "2026-12-18", "2026-12-19" }, output));
        Assert.Contains("2026-12-18 09:00 - 09:15  Standup | Standup (Room 1) (Bob, Eve)", output.ToString());
    }
}

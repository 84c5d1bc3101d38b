using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using ClientPlugins.Timelines.GoogleCalendar;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using PluginHost;
using Xunit;

public class GoogleServerFixture : IDisposable
{
    public static readonly DateTime Day = new DateTime(2026, 12, 18);

    public TestFolder Folder { get; } = new TestFolder();

    public StandInServer Server { get; }

    public GoogleServerFixture()
    {
        string At(int hours, int minutes = 0) => "{\"dateTime\": \"" + new DateTimeOffset(Day.AddHours(hours).AddMinutes(minutes)).ToString("o") + "\"}";
        var data = Folder.File("google.json", "{\"token\": \"token\", \"colors\": {\"1\": {\"background\": \"#ac725e\"}, \"2\": {\"background\": \"#16a765\"}}, \"calendars\": ["
            + "{\"id\": \"work\", \"description\": \"Work\", \"colorId\": \"1\", \"events\": ["
            + "{\"id\": \"w1\", \"summary\": \"Standup\", \"description\": \"daily\", \"start\": " + At(9) + ", \"end\": " + At(9, 15) + "},"
            + "{\"id\": \"w2\", \"summary\": \"Late\", \"start\": " + At(23, 30) + ", \"end\": " + At(25) + "},"
            + "{\"id\": \"w3\", \"summary\": \"Later\", \"start\": " + At(24 * 7) + ", \"end\": " + At(24 * 7 + 1) + "}]},"
            + "{\"id\": \"home\", \"description\": \"Home\", \"colorId\": \"2\", \"events\": ["
            + "{\"id\": \"h1\", \"summary\": \"Holiday\", \"start\": {\"date\": \"2026-12-18\"}, \"end\": {\"date\": \"2026-12-20\"}},"
            + "{\"id\": \"h2\", \"summary\": \"Trip\", \"start\": {\"date\": \"2026-12-19\"}, \"end\": {\"date\": \"2026-12-20\"}}]}]}");
        Server = new StandInServer("GoogleCalendarServer/server.py", "\"" + data + "\"");
        Environment.SetEnvironmentVariable("GOOGLE_CALENDAR_BASE_URI", Server.Announcement[0]);
    }

    public void Dispose()
    {
        Server.Dispose();
        Folder.Dispose();
    }
}

public class GoogleCalendarTests : IClassFixture<GoogleServerFixture>, IDisposable
{
    private const string TypeName = GoogleCalendarLoaderPlugin.TimelineTypeName;
    private static readonly DateTime Day = GoogleServerFixture.Day;
    private readonly TestFolder _folder = new TestFolder();
    private readonly CalendarHost _host = new CalendarHost();

    public GoogleCalendarTests()
    {
        _host.Context.DataDirectory = _folder.Path;
        Program.SignIn(_folder.Path, "anna", "token");
        Program.SignIn(_folder.Path, "mallory", "stolen");
        _host.Start("ClientPlugins.Timelines.GoogleCalendar");
    }

    public void Dispose() => _folder.Dispose();

    private GoogleCalendarTimeline NewTimeline(string userId = "anna", params string[] calendars)
    {
        var timeline = (GoogleCalendarTimeline)_host.Timelines.Create(TypeName, null);
        timeline.UserId = userId;
        timeline.CalendarsToShow = calendars.Length == 0 ? null : calendars;
        return timeline;
    }

    private (Activity[], Exception) DayView(Timeline timeline, DateTime from, DateTime to) => _host.LoadDayView(TypeName, timeline, from, to);

    private static string Show(Activity a) =>
        (a.IsActive ? a.StartTime.ToString("dd HH:mm") + "-" + a.EndTime.ToString("dd HH:mm") : "untimed " + a.StartTime.ToString("dd")) + " " + a.DisplayName + " @" + a.Group.DisplayName;

    [Fact]
    public void Registration_registers_the_timeline_type_and_its_loaders()
    {
        Assert.True(_host.Timelines.TimelineTypes.Single().IsSingleton);
        Assert.Equal(TypeName, _host.Timelines.Create(TypeName, null).TimelineTypeName);
        Assert.IsType<GoogleCalendarDayViewLoader>(_host.SourceTypes.DayViewLoaders[TypeName]);
        Assert.IsType<GoogleCalendarActivityFetcher>(_host.SourceTypes.ActivityFetchers[TypeName]);
        Assert.Equal(2, _host.SourceTypes.SourceTypes[TypeName].Priority);
        Assert.True(_host.SourceTypes.WizardViewModels.ContainsKey(TypeName));
        Assert.NotNull(_host.Services.GetInstances<GoogleCalendarService>().Single());
    }

    [Fact]
    public void Day_view_makes_a_coloured_group_per_calendar_with_clipped_events()
    {
        var (activities, error) = DayView(NewTimeline(), Day, Day.AddDays(1));
        Assert.Null(error);
        Assert.Equal(new[] { "18 09:00-18 09:15 Standup @Work", "18 23:30-19 00:00 Late @Work", "untimed 18 Holiday @Home" }, activities.Select(Show));
        Assert.Equal(unchecked((int)0xFFAC725E), activities[0].Group.Color);
        Assert.Equal(("w1", "daily", "work"), (activities[0].ExternalId, activities[0].Description, activities[0].Group.ExternalId));
        Assert.NotSame(activities[0].Group, activities[2].Group);
    }

    [Fact]
    public void All_day_events_show_only_when_they_cover_the_range()
    {
        var (covering, _) = DayView(NewTimeline("anna", "home"), Day.AddHours(12), Day.AddDays(2));
        Assert.Equal(new[] { "untimed 18 Holiday @Home" }, covering.Select(Show));
        var (longer, _) = DayView(NewTimeline("anna", "home"), Day.AddHours(12), Day.AddDays(2).AddHours(12));
        Assert.Empty(longer);
    }

    [Fact]
    public void Chosen_calendars_limit_the_groups()
    {
        Assert.Equal(new[] { "Home" }, DayView(NewTimeline("anna", "home"), Day, Day.AddDays(1)).Item1.Select(a => a.Group.DisplayName).Distinct());
        Assert.Empty(GoogleImporter().GetEvents("anna", () => new Finkit.ManicTime.Plugins.Groups.Group(), () => new Activity(), new string[0], Day, Day.AddDays(1)));
    }

    private GoogleCalendarImporter GoogleImporter() => _host.Services.GetInstance<GoogleCalendarImporter>();

    [Fact]
    public void Activity_fetcher_goes_day_by_day_from_the_last_day()
    {
        var fetched = _host.SourceTypes.ActivityFetchers[TypeName].Enumerate(NewTimeline(), (int)Day.ToOADate(), (int)Day.AddDays(1).ToOADate(), null, false);
        Assert.Equal(new[] { "19 00:00-19 01:00 Late @Work", "untimed 19 Holiday @Home", "untimed 19 Trip @Home",
            "18 09:00-18 09:15 Standup @Work", "18 23:30-19 00:00 Late @Work", "untimed 18 Holiday @Home" }, fetched.Select(Show));
    }

    [Fact]
    public void Wizard_lists_the_calendars_of_a_new_user()
    {
        var wizard = (AddGoogleCalendarTimelineViewModel)_host.SourceTypes.WizardViewModels[TypeName]();
        Program.SignIn(_folder.Path, (string)typeof(AddGoogleCalendarTimelineViewModel).GetField("_userId", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(wizard), "token");
        wizard.AuthorizeCommand.Execute(null);
        Assert.True(SpinWait.SpinUntil(() => wizard.Error != null || wizard.CalendarList != null, 30000));
        Assert.Null(wizard.Error);
        Assert.Equal(new[] { ("work", "Work", unchecked((int)0xFFAC725E)), ("home", "Home", unchecked((int)0xFF16A765)) },
            wizard.CalendarList.Select(c => (c.Name, c.Description, c.Color)));
        Assert.True(wizard.ConnectionSuccessful);
    }

    [Fact]
    public void Wizard_shows_errors_and_keeps_its_controls()
    {
        var editing = (AddGoogleCalendarTimelineViewModel)_host.SourceTypes.WizardViewModels[TypeName]();
        editing.State.Timeline = NewTimeline("mallory");
        editing.OnViewLoaded(false);
        Assert.True(SpinWait.SpinUntil(() => editing.Error != null, 30000));
        Assert.Contains("Invalid Credentials", editing.Error.Message);

        var unauthorized = (AddGoogleCalendarTimelineViewModel)_host.SourceTypes.WizardViewModels[TypeName]();
        Assert.False((bool)typeof(AddGoogleCalendarTimelineViewModel).GetMethod("ApplyTimeline", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(unauthorized, null));
        Assert.True(unauthorized.ControlsEnabled);
    }

    [Fact]
    public void A_failing_service_call_reaches_the_error_callback()
    {
        var (activities, error) = DayView(NewTimeline("mallory"), Day, Day.AddDays(1));
        Assert.Null(activities);
        Assert.Contains("Invalid Credentials", Program.Unwrap(error).Message);
    }
}

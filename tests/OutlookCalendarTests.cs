using System;
using System.IO;
using ClientPlugins.Timelines.OutlookCalendar;
using Finkit.ManicTime.Plugins.Groups;
using PluginHost;
using Xunit;

public class OutlookCalendarTests
{
    private const string TypeName = OutlookCalendarLoaderPlugin.TimelineTypeName;

    [Fact]
    public void Registration_stops_at_a_hidden_string_after_the_timeline_type_and_loaders()
    {
        var host = new CalendarHost();
        var stop = Assert.ThrowsAny<Exception>(() => host.Start("ClientPlugins.Timelines.OutlookCalendar"));
        Assert.IsType<NotSupportedException>(Program.Unwrap(stop));
        Assert.True(host.Timelines.TimelineTypes[0].UseQueue);
        Assert.IsType<OutlookCalendarDayViewLoader>(host.SourceTypes.DayViewLoaders[TypeName]);
        Assert.True(host.SourceTypes.WizardViewModels.ContainsKey(TypeName));
        Assert.False(host.SourceTypes.SourceTypes.ContainsKey(TypeName));
    }

    [Fact]
    public void Example_host_reports_the_outlook_stop()
    {
        var output = new StringWriter();
        Assert.Equal(1, Program.Run(new[] { "outlook", "2026-12-18", "2026-12-19" }, output));
        Assert.StartsWith("stopped: System.NotSupportedException", output.ToString());
        Assert.Contains("OutlookCalendarLoaderPlugin..ctor", output.ToString());
    }

    [Fact]
    public void Appointments_group_by_their_first_known_category_or_the_default_group()
    {
        var groups = new OutlookGroups();
        Assert.Throws<Exception>(() => groups.GetGroup("Work"));
        var work = new Group { Name = "Work" };
        var calendar = new Group { Name = "Calendar" };
        groups.Add(work);
        groups.SetDefaultGroup(new Group());
        groups.SetDefaultGroup(calendar);
        Assert.Equal(2, groups.Count);
        Assert.Same(work, groups.GetGroup("Work; Private"));
        Assert.Same(calendar, groups.GetGroup(""));
        Assert.Same(calendar, groups.GetGroup(null));
        Assert.Same(calendar, groups.GetGroup("Private; Work"));
    }

    [Fact]
    public void Category_and_title_colours_come_from_the_outlook_palette()
    {
        Assert.Equal(0xD9D9E3, OutlookGroups.MapOutlookColorToColor(0));
        Assert.Equal(0xEA0000, OutlookGroups.MapOutlookColorToColor(1));
        Assert.Throws<Exception>(() => OutlookGroups.MapOutlookColorToColor(26));
        Assert.Equal(OutlookGroups.FromText("Standup"), OutlookGroups.FromText("Standup"));
        Assert.NotEqual(OutlookGroups.MapOutlookColorToColor(0), OutlookGroups.FromText("Standup"));
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag
{
    public class SourceTagNoteCombination
    {
        public string[] Tags { get; set; }

        public string Notes { get; set; }

        internal TagNoteCombination ToTarget() => new TagNoteCombination(Tags, Notes);
    }

    public class SourceLastActiveTagController : SourceTagNoteCombination
    {
        public static implicit operator LastActiveTagController(SourceLastActiveTagController source) =>
            new LastActiveTagController(source.Tags, source.Notes);
    }

    public class SourceLastStopwatchTag : SourceTagNoteCombination
    {
        public static implicit operator LastStopwatchTag(SourceLastStopwatchTag source) =>
            new LastStopwatchTag(source.Tags, source.Notes);
    }

    public class SourceLastPomodoroTag
    {
        public SourceTagNoteCombination WorkTag { get; set; }

        public SourceTagNoteCombination BreakTag { get; set; }

        public static implicit operator LastPomodoroTag(SourceLastPomodoroTag source) =>
            new LastPomodoroTag(source.WorkTag?.ToTarget(), source.BreakTag?.ToTarget());
    }

    public class SourceLastTimerDurations
    {
        public Dictionary<string, TimeSpan> Durations { get; set; }

        public static implicit operator LastTimerDurations(SourceLastTimerDurations source) =>
            new LastTimerDurations((source.Durations ?? new Dictionary<string, TimeSpan>())
                .Select(pair => new LastDurationKeyValuePair(pair.Key, pair.Value)).ToList());
    }
}

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.PinnedTags
{
    public class SourcePinnedTag
    {
        public string[] Tags { get; set; }

        public string Notes { get; set; }
    }

    public class SourcePinnedTagsDocument
    {
        public SourcePinnedTag[] PinnedTags { get; set; }
    }
}

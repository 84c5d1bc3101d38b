/*
 * Registers four document types with a document database and stores migrated last-used tag and
 * timer state in it. The constructor configures every stored type, and each Update method then
 * hands one object to CreateAsync. The other classes are plain data holders: properties backed by
 * private fields, filled by constructors that do no checks.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;
using ManicTime.Client.Win.Migrator.Infrastructure;
using System.Threading;
using Shared.Storage.DocumentDb;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
    public class LastActiveTagDatabase
    {
        private DocumentDatabase documentDatabase;

        public LastActiveTagDatabase(DocumentDatabase documentDatabase)
        {
            this.documentDatabase = documentDatabase;

            // The four types are configured in the constructor, so each one is registered before
            // any Update method can store it.
            documentDatabase.Configure(DocumentConfiguration.Create<LastStopwatchTag>());

            documentDatabase.Configure(DocumentConfiguration.Create<LastPomodoroTag>());

            documentDatabase.Configure(DocumentConfiguration.Create<LastTimerDurations>());

            documentDatabase.Configure(DocumentConfiguration.Create<LastActiveTagController>());
        }

        /// <summary>
        /// Each Update method awaits CreateAsync with ConfigureAwait(false), so the rest of the
        /// method does not resume on the caller's context; the cancellation token is passed through
        /// unchanged.
        /// </summary>
        public async Task UpdateLastActiveTagControllerAsync(LastActiveTagController lastActiveTagController, CancellationToken cancellationToken)
        {
            await documentDatabase.CreateAsync(lastActiveTagController, cancellationToken).ConfigureAwait(false);
        }

        public async Task UpdateLastStopwatchTagAsync(LastStopwatchTag lastStopwatchTag, CancellationToken cancellationToken)
        {
            await documentDatabase.CreateAsync(lastStopwatchTag, cancellationToken).ConfigureAwait(false);
        }

        public async Task UpdateLastPomodoroTagAsync(LastPomodoroTag lastPomodoroTag, CancellationToken cancellationToken)
        {
            await documentDatabase.CreateAsync(lastPomodoroTag, cancellationToken).ConfigureAwait(false);
        }

        public async Task UpdateLastTimerDurationsAsync(LastTimerDurations lastTimerDurations, CancellationToken cancellationToken)
        {
            await documentDatabase.CreateAsync(lastTimerDurations, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Pairs a string key with a TimeSpan; nothing here prevents two pairs in one list from sharing
    /// a key.
    /// </summary>
    public class LastDurationKeyValuePair
    {
        private string key;
        private TimeSpan value;

        public string Key { get { return key; } set { key = value; } }
        public TimeSpan Value { get { return value; } set { this.value = value; } }

        public LastDurationKeyValuePair(string key, TimeSpan value)
        {
            this.Key = key;
            this.Value = value;
        }
    }

    /// <summary>
    /// Holds the work and break TagNoteCombination values as separate properties; either may be
    /// null.
    /// </summary>
    public class LastPomodoroTag
    {
        private TagNoteCombination workTag;
        private TagNoteCombination breakTag;

        public TagNoteCombination WorkTag { get { return workTag; } set { workTag = value; } }
        public TagNoteCombination BreakTag { get { return breakTag; } set { breakTag = value; } }

        public LastPomodoroTag(TagNoteCombination workTag, TagNoteCombination breakTag)
        {
            this.WorkTag = workTag;
            this.BreakTag = breakTag;
        }
    }

    /// <summary>
    /// Adds no members of its own and passes tags and notes to the base constructor, giving the
    /// database a distinct type to configure and store.
    /// </summary>
    public class LastStopwatchTag : TagNoteCombination
    {
        public LastStopwatchTag(string[] tags, string notes) : base(tags, notes)
        {

        }
    }

    public class LastTimerDurations
    {
        private List<LastDurationKeyValuePair> durationList;

        public List<LastDurationKeyValuePair> DurationList { get { return durationList; } set { durationList = value; } }

        /// <summary>
        /// Keeps the given list reference as it is, including null.
        /// </summary>
        public LastTimerDurations(List<LastDurationKeyValuePair> durationList)
        {
            this.DurationList = durationList;
        }
    }

}

using System;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared;
using Shared.Storage.DocumentDb;

namespace Shared.Storage.AppSettings
{
    /// <summary>The migrated client settings, kept as one document.</summary>
    public class SettingsDatabase
    {
        private readonly DocumentDatabase documentDatabase;

        public SettingsDatabase(DocumentDatabase documentDatabase)
        {
            this.documentDatabase = documentDatabase;
            documentDatabase.Configure(DocumentConfiguration.Create<SettingsDocument>().ForName("Settings"));
        }

        public async Task<DynamicSettings> SaveAsync(DynamicSettings settings, CancellationToken cancellationToken)
        {
            await documentDatabase.CreateAsync(new SettingsDocument { Values = settings.Values }, cancellationToken).ConfigureAwait(false);
            return settings;
        }

        private class SettingsDocument
        {
            public System.Collections.Generic.IReadOnlyDictionary<string, object> Values { get; set; }
        }
    }
}

namespace Shared.Storage.Timesheets
{
    public class TimesheetDatabase
    {
        private readonly DocumentDatabase documentDatabase;

        public TimesheetDatabase(DocumentDatabase documentDatabase)
        {
            this.documentDatabase = documentDatabase;
        }

        public Task<T> AddUserTimeline<T>(T timeline, CancellationToken cancellationToken)
        {
            return documentDatabase.CreateAsync(timeline, cancellationToken);
        }
    }
}

namespace Shared.Storage.QuickBooksSettings
{
    public class QuickBooksSettings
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

    public class QuickBooksSettingsDatabase
    {
        private readonly DocumentDatabase documentDatabase;

        public QuickBooksSettingsDatabase(DocumentDatabase documentDatabase)
        {
            this.documentDatabase = documentDatabase;
        }

        public Task<QuickBooksSettings> SaveAsync(QuickBooksSettings settings, CancellationToken cancellationToken)
        {
            return documentDatabase.CreateAsync(settings, cancellationToken);
        }
    }
}

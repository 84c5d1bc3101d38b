using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.QuickBooksExport;
using Shared.Storage.QuickBooksSettings;
using System.Threading;

internal class QuickBooksSettingsMapper
{
    public static QuickBooksSettings BuildQuickBooksSettings(SourceDatabaseReader reader, CancellationToken cancellationToken)
    {
        /*
         * Quick Books Settings
         */

        SourceQuickBooksExportSettings sourceQuickBooksSettings = reader.GetQuickBooksExportSettings(cancellationToken);
        if (sourceQuickBooksSettings == null)
            return null;

        var qkSettings = new QuickBooksSettings();
        qkSettings.Enabled = sourceQuickBooksSettings.Enabled;
        qkSettings.Hostname = sourceQuickBooksSettings.Hostname;
        qkSettings.SenderEmail = sourceQuickBooksSettings.SenderEmail;
        qkSettings.AdvanceSelected = sourceQuickBooksSettings.AdvanceSelected;
        qkSettings.BillableHourlyRate = sourceQuickBooksSettings.BillableHourlyRate;
        qkSettings.MarkUnbilled = sourceQuickBooksSettings.MarkUnbilled;
        qkSettings.AggregateByDays = sourceQuickBooksSettings.AggregateByDays;
        qkSettings.ExportAttachments = sourceQuickBooksSettings.ExportAttachments;
        qkSettings.IntegrationType = sourceQuickBooksSettings.IntegrationType;
        qkSettings.LastQuickBooksAccessToken = sourceQuickBooksSettings.LastQuickBooksAccessToken;
        qkSettings.LastQuickBooksRefreshToken = sourceQuickBooksSettings.LastQuickBooksRefreshToken;
        qkSettings.LastQuickBooksExportEndTime = sourceQuickBooksSettings.LastQuickBooksExportEndTime;
        qkSettings.TwoFactorAuthenticationInitialized = sourceQuickBooksSettings.TwoFactorAuthenticationInitialized;

        return qkSettings;
    }
}

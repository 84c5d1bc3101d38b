/*
 * Reads QuickBooks export settings from a source database and copies them field by field into a
 * new QuickBooksSettings object. When the reader returns no settings, null is returned, so callers
 * must handle that case.
 */
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.QuickBooksExport;
using Shared.Storage.QuickBooksSettings;
using System.Threading;

internal class QuickBooksSettingsMapper
{
    /// <summary>
    /// Static, so no instance is needed; cancellationToken is passed straight to the reader and is
    /// not checked here.
    /// </summary>
    public static QuickBooksSettings BuildQuickBooksSettings(SourceDatabaseReader reader, CancellationToken cancellationToken)
    {
        /*
         * Quick Books Settings
         */

        SourceQuickBooksExportSettings sourceQuickBooksSettings = reader.GetQuickBooksExportSettings(cancellationToken);
        if (sourceQuickBooksSettings == null)
            return null;

        // Each field is copied directly with no conversion, including the stored access and
        // refresh tokens, so a property added to QuickBooksSettings but not listed here keeps its
        // default value.
        var quickBooksSettings = new QuickBooksSettings();
        quickBooksSettings.Enabled = sourceQuickBooksSettings.Enabled;
        quickBooksSettings.Hostname = sourceQuickBooksSettings.Hostname;
        quickBooksSettings.SenderEmail = sourceQuickBooksSettings.SenderEmail;
        quickBooksSettings.AdvanceSelected = sourceQuickBooksSettings.AdvanceSelected;
        quickBooksSettings.BillableHourlyRate = sourceQuickBooksSettings.BillableHourlyRate;
        quickBooksSettings.MarkUnbilled = sourceQuickBooksSettings.MarkUnbilled;
        quickBooksSettings.AggregateByDays = sourceQuickBooksSettings.AggregateByDays;
        quickBooksSettings.ExportAttachments = sourceQuickBooksSettings.ExportAttachments;
        quickBooksSettings.IntegrationType = sourceQuickBooksSettings.IntegrationType;
        quickBooksSettings.LastQuickBooksAccessToken = sourceQuickBooksSettings.LastQuickBooksAccessToken;
        quickBooksSettings.LastQuickBooksRefreshToken = sourceQuickBooksSettings.LastQuickBooksRefreshToken;
        quickBooksSettings.LastQuickBooksExportEndTime = sourceQuickBooksSettings.LastQuickBooksExportEndTime;
        quickBooksSettings.TwoFactorAuthenticationInitialized = sourceQuickBooksSettings.TwoFactorAuthenticationInitialized;

        return quickBooksSettings;
    }
}

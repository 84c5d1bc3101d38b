using System;
using System.Data.SqlServerCe;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.Win.Migrator.Infrastructure;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate
{
    public static class SdfConnectionStringBuilder
    {
        public static string Build(string databasePath, string databasePassword)
        {
            return $"data source=\"{databasePath}\";persist security info=False" +
                   (string.IsNullOrEmpty(databasePassword) ? string.Empty : $";Password=\"{databasePassword.Replace("\"", "\"\"")}\"");
        }
    }

    /// <summary>Checks that the source database opens and holds the settings table that the migration starts from.</summary>
    public static class SdfDatabaseValidator
    {
        public static void Validate(string connectionString, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using (var connection = new SqlCeConnection(connectionString))
            {
                connection.Open();
                using (var command = new SqlCeCommand("SELECT COUNT(*) FROM Setting", connection))
                    command.ExecuteScalar();
            }
        }
    }

    /// <summary>Copies the source database to the working file that the migration reads.</summary>
    public static class SourceSdfDatabaseMigrator
    {
        public static Task ProcessAsync(string sourcePath, string destinationPath, bool overwrite, Action<long> progress, CancellationToken cancellationToken)
        {
            return FileHelper.CopyAsync(sourcePath, destinationPath, overwrite, progress, cancellationToken);
        }
    }
}

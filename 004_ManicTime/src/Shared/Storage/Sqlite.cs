using System.Threading;
using System.Threading.Tasks;
using Mono.Data.Sqlite;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql;

namespace Shared.Storage.Sqlite
{
    public class SqliteDatabaseSettings
    {
        public string FilePath { get; }

        public string Password { get; }

        public string Name { get; }

        public SqliteDatabaseSettings(string filePath, string password, string name)
        {
            FilePath = filePath;
            Password = password;
            Name = name;
        }
    }

    public interface ISqliteConnectionStringFactory
    {
        string Create(string filePath, string password, bool createIfMissing);
    }

    public class SqliteConnectionStringFactory : ISqliteConnectionStringFactory
    {
        public string Create(string filePath, string password, bool createIfMissing)
        {
            var builder = new SqliteConnectionStringBuilder { DataSource = filePath, FailIfMissing = !createIfMissing };
            if (!string.IsNullOrEmpty(password))
                builder.Password = password;
            return builder.ConnectionString;
        }

        public static string GetFilePath(string connectionString)
        {
            return new SqliteConnectionStringBuilder(connectionString).DataSource;
        }
    }

    public interface ISqliteDatabaseProvider
    {
        SqliteConnection Open(SqliteDatabaseSettings settings);
    }

    /// <summary>Opens connections to SQLite files.</summary>
    public class SqliteDatabaseProvider : ISqliteDatabaseProvider
    {
        private readonly ISqliteConnectionStringFactory connectionStringFactory;

        public SqliteDatabaseProvider(ISqliteConnectionStringFactory connectionStringFactory)
        {
            this.connectionStringFactory = connectionStringFactory;
        }

        public SqliteConnection Open(SqliteDatabaseSettings settings)
        {
            var connection = new SqliteConnection(connectionStringFactory.Create(settings.FilePath, settings.Password, true));
            connection.Open();
            return connection;
        }
    }

    public class SqliteSqlDatabaseProvider
    {
        private readonly ISqliteDatabaseProvider databaseProvider;

        public SqliteSqlDatabaseProvider(ISqliteDatabaseProvider databaseProvider)
        {
            this.databaseProvider = databaseProvider;
        }

        public ISqlDatabase GetSqlDatabase(SqliteDatabaseSettings settings)
        {
            return new SqliteSqlDatabase(databaseProvider, settings);
        }

        private class SqliteSqlDatabase : ISqlDatabase
        {
            private readonly ISqliteDatabaseProvider databaseProvider;
            private readonly SqliteDatabaseSettings settings;

            public SqliteSqlDatabase(ISqliteDatabaseProvider databaseProvider, SqliteDatabaseSettings settings)
            {
                this.databaseProvider = databaseProvider;
                this.settings = settings;
            }

            public string Name => settings.Name ?? System.IO.Path.GetFileNameWithoutExtension(settings.FilePath);

            public Task<IDatabaseTransaction> BeginTransactionAsync(CancellationToken cancellationToken)
            {
                cancellationToken.ThrowIfCancellationRequested();
                return Task.FromResult<IDatabaseTransaction>(new SqliteDatabaseTransaction(databaseProvider.Open(settings)));
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mono.Data.Sqlite;

namespace Shared.Storage
{
    public interface IPasswordStorage
    {
    }

    public static class FileSizeExtensions
    {
        public static long GetFileSize(this string path) => System.IO.File.Exists(path) ? new System.IO.FileInfo(path).Length : 0;
    }
}

namespace Shared.Storage.Databases
{
    public interface IDatabaseTransaction : IDisposable
    {
        IDbConnection Connection { get; }

        void Commit();

        Task<int> ExecuteNonQueryAsync(string query, DbQueryParameter[] parameters, CancellationToken cancellationToken);

        Task InsertAsync(string table, DbRow[] rows, CancellationToken cancellationToken);
    }

    public class DbQueryParameter
    {
        public string Name { get; }

        public object Value { get; }

        private DbQueryParameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public static DbQueryParameter Create(string name, object value)
        {
            return new DbQueryParameter(name, value);
        }
    }

    public class DbRow
    {
        public object[] Values { get; }

        public DbRow(params object[] values)
        {
            Values = values;
        }
    }

    /// <summary>Marks the code that talks to the SQL database; the connection itself belongs to the transaction.</summary>
    public sealed class SqlConnectionScope : IDisposable
    {
        public void Dispose()
        {
        }
    }

    /// <summary>A transaction on an open SQLite connection.</summary>
    public sealed class SqliteDatabaseTransaction : IDatabaseTransaction
    {
        private readonly SqliteConnection connection;
        private readonly SqliteTransaction transaction;

        public SqliteDatabaseTransaction(SqliteConnection connection)
        {
            this.connection = connection;
            transaction = connection.BeginTransaction();
        }

        public IDbConnection Connection => connection;

        public void Commit()
        {
            transaction.Commit();
        }

        public SqliteCommand CreateCommand(string query, IEnumerable<DbQueryParameter> parameters)
        {
            var command = new SqliteCommand(query, connection, transaction);
            foreach (var parameter in parameters ?? Enumerable.Empty<DbQueryParameter>())
                command.Parameters.AddWithValue("@" + parameter.Name, parameter.Value ?? DBNull.Value);
            return command;
        }

        public Task<int> ExecuteNonQueryAsync(string query, DbQueryParameter[] parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using (var command = CreateCommand(query, parameters))
                return Task.FromResult(command.ExecuteNonQuery());
        }

        public async Task InsertAsync(string table, DbRow[] rows, CancellationToken cancellationToken)
        {
            foreach (var row in rows)
            {
                var parameters = row.Values.Select((value, index) => DbQueryParameter.Create("p" + index, value)).ToArray();
                var query = $"INSERT INTO [{table}] VALUES ({string.Join(", ", parameters.Select(p => "@" + p.Name))})";
                await ExecuteNonQueryAsync(query, parameters, cancellationToken).ConfigureAwait(false);
            }
        }

        public void Dispose()
        {
            transaction.Dispose();
            connection.Dispose();
        }
    }
}

namespace Shared.Storage.Databases.Sql
{
    public interface ISqlDatabase
    {
        string Name { get; }

        Task<IDatabaseTransaction> BeginTransactionAsync(CancellationToken cancellationToken);
    }
}

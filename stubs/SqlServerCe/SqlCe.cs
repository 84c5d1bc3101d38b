// Stand-in for SQL Server Compact (System.Data.SqlServerCe), with only the members the migrator
// calls. It hands on to Mono.Data.Sqlite: the database file is a SQLite file with the old
// tables. Of the connection string only the data source is used; SQLite files have no password.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection : IDisposable
    {
        internal readonly SqliteConnection Inner;

        public SqlCeConnection(string connectionString)
        {
            var source = new DbConnectionStringBuilder { ConnectionString = connectionString };
            Inner = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = (string)source["data source"] }.ConnectionString);
        }

        public ConnectionState State => Inner.State;

        public void Open() => Inner.Open();

        public SqlCeCommand CreateCommand() => new SqlCeCommand(null, this);

        public void Dispose() => Inner.Dispose();
    }

    public sealed class SqlCeCommand : IDisposable
    {
        private readonly SqliteCommand _inner;

        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            _inner = new SqliteCommand(commandText, connection.Inner);
            Parameters = new SqlCeParameterCollection(_inner);
        }

        public string CommandText
        {
            get => _inner.CommandText;
            set => _inner.CommandText = value;
        }

        public SqlCeParameterCollection Parameters { get; }

        public DbDataReader ExecuteReader() => _inner.ExecuteReader();

        public object ExecuteScalar() => _inner.ExecuteScalar();

        public int ExecuteNonQuery() => _inner.ExecuteNonQuery();

        public void Dispose() => _inner.Dispose();
    }

    public sealed class SqlCeParameter
    {
        public SqlCeParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        public string ParameterName { get; }

        public object Value { get; }
    }

    public sealed class SqlCeParameterCollection
    {
        private readonly SqliteCommand _command;

        internal SqlCeParameterCollection(SqliteCommand command) => _command = command;

        public SqlCeParameter Add(SqlCeParameter parameter)
        {
            _command.Parameters.AddWithValue(parameter.ParameterName, parameter.Value);
            return parameter;
        }
    }
}

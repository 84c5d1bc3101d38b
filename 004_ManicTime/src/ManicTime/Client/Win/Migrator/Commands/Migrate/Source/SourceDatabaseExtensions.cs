using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlServerCe;
using System.Linq;
using Newtonsoft.Json;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    /// <summary>How the JSON documents of the source database are read.</summary>
    public static class Json
    {
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            MissingMemberHandling = MissingMemberHandling.Ignore,
            NullValueHandling = NullValueHandling.Ignore
        };
    }

    /// <summary>Queries on the source database and the conversions of the values it returns.</summary>
    public static class SourceDatabaseExtensions
    {
        public static SqlCeCommand CreateCommandX(this SqlCeConnection connection, string query, params KeyValuePair<string, object>[] parameters)
        {
            var command = new SqlCeCommand(query, connection);
            foreach (var parameter in parameters)
                command.Parameters.Add(new SqlCeParameter(parameter.Key, parameter.Value));
            return command;
        }

        public static T ExecuteScalar<T>(this SqlCeConnection connection, string query, params KeyValuePair<string, object>[] parameters)
        {
            using (var command = connection.CreateCommandX(query, parameters))
            {
                var value = command.ExecuteScalar();
                if (value == null || value is DBNull)
                    return default(T);
                var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                return (T)Convert.ChangeType(value, type);
            }
        }

        public static DbDataReader ExecuteReader(this SqlCeConnection connection, string query)
        {
            return connection.CreateCommandX(query).ExecuteReader();
        }

        public static IEnumerable<object[]> Query(this SqlCeConnection connection, string query, params KeyValuePair<string, object>[] parameters)
        {
            using (var command = connection.CreateCommandX(query, parameters))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var values = new object[reader.FieldCount];
                    reader.GetValues(values);
                    yield return values;
                }
            }
        }

        public static IEnumerable<object[]> ReadRows(this SqlCeConnection connection, string table)
        {
            return connection.Query($"SELECT * FROM [{table}]");
        }

        public static DataTable ExecuteDataTable(this SqlCeConnection connection, string query)
        {
            var table = new DataTable();
            using (var command = connection.CreateCommandX(query))
            using (var reader = command.ExecuteReader())
                table.Load(reader);
            return table;
        }

        public static byte[] GetBlob(this DbDataReader reader, int ordinal)
        {
            return reader.IsDBNull(ordinal) ? null : (byte[])reader.GetValue(ordinal);
        }

        public static DateTimeOffset GetDateTimeOffset(this DbDataReader reader, int ordinal)
        {
            return reader.GetValue(ordinal).ToDateTimeOffset();
        }

        public static string GetStringSafe(this DbDataReader reader, int ordinal)
        {
            return reader.IsDBNull(ordinal) ? null : Convert.ToString(reader.GetValue(ordinal));
        }

        public static Guid? GetGuidSafe(this DbDataReader reader, int ordinal)
        {
            return reader.IsDBNull(ordinal) ? (Guid?)null : Guid.Parse(Convert.ToString(reader.GetValue(ordinal)));
        }

        public static int ToInt32(this object value) => Convert.ToInt32(value);

        public static string ToStringOrNull(this object value) => value == null || value is DBNull ? null : Convert.ToString(value);

        public static int? ToNullableInt32(this object value) => value == null || value is DBNull ? (int?)null : Convert.ToInt32(value);

        public static long? ToNullableInt64(this object value) => value == null || value is DBNull ? (long?)null : Convert.ToInt64(value);

        public static DateTimeOffset ToDateTimeOffset(this object value) => value is DateTimeOffset offset ? offset : value is DateTime time ? new DateTimeOffset(time) : DateTimeOffset.Parse(Convert.ToString(value), System.Globalization.CultureInfo.InvariantCulture);

        public static bool ToBoolean(this object value) => value != null && !(value is DBNull) && Convert.ToBoolean(value);
    }
}

/*
 * Reads single settings and row collections out of a SQL Server Compact source database so they
 * can be migrated. Every public method runs inside an OperationScope, opens its own connection
 * through OpenConnection, checks for cancellation and runs one fixed query. Single-value reads
 * fetch a JSON string and deserialize it with the shared Json.Settings, or return a nullable
 * number. Collection reads are iterators: no query runs until the caller starts enumerating, and
 * the scope, connection and reader stay open until that enumeration finishes or is disposed.
 */
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.RecentSearch;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.QuickBooksExport;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// Reads one JSON value from the SavedInformations row with Id 'LastPomodoroTag'. A null
        /// scalar is returned as null without calling the deserializer, so callers must handle a
        /// missing tag.
        /// </summary>
        public SourceLastPomodoroTag GetLastPomodoroTag(CancellationToken cancellationToken)
        {
            using (OperationScope.Start("Reading 'last pomodoro tag' from source", null))
            {
                // Declared outside the connection block so the connection is closed before the
                // JSON is deserialized; a slow or failing deserialization then holds no database
                // resources.
                string serialized;
                using (var connection = OpenConnection(cancellationToken))
                {
                    // Checked after the connection opens and before the query runs, so a
                    // cancellation that arrives while connecting stops the read before any SQL
                    // executes.
                    cancellationToken.ThrowIfCancellationRequested();
                    var sql = @"SELECT Value
                                        FROM SavedInformations
                                        WHERE Id='LastPomodoroTag'";
                    serialized = connection.ExecuteScalar<string>(sql);
                }
                return serialized == null ? null :
                    JsonConvert.DeserializeObject<SourceLastPomodoroTag>(serialized, Json.Settings);
            }
        }

        /// <summary>
        /// Follows the same pattern as GetLastPomodoroTag, but reads from ApplicationSettings. Key
        /// is bracketed because KEY is a reserved word in SQL.
        /// </summary>
        public SourceRecentSearches GetRecentSearches(CancellationToken cancellationToken)
        {
            using (OperationScope.Start("Reading 'recent searches' from source", null))
            {
                string serialized;
                using (var connection = OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    var sql = @"SELECT Value
                                        FROM ApplicationSettings
                                        WHERE [Key] = 'RecentSearches'";
                    serialized = connection.ExecuteScalar<string>(sql);
                }
                return serialized == null ? null :
                    JsonConvert.DeserializeObject<SourceRecentSearches>(serialized, Json.Settings);
            }
        }

        /// <summary>
        /// Reads the 'QuickBooksExportSettings' entry from ApplicationSettings with the same
        /// null-passthrough and JSON handling as GetRecentSearches.
        /// </summary>
        public SourceQuickBooksExportSettings GetQuickBooksExportSettings(CancellationToken cancellationToken)
        {
            using (OperationScope.Start("Reading 'QuickBooks export settings' from source", null))
            {
                string serialized;
                using (var connection = OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    var sql = @"SELECT Value
                                        FROM ApplicationSettings
                                        WHERE [Key] = 'QuickBooksExportSettings'";
                    serialized = connection.ExecuteScalar<string>(sql);
                }
                return serialized == null ? null :
                    JsonConvert.DeserializeObject<SourceQuickBooksExportSettings>(serialized, Json.Settings);
            }
        }

        /// <summary>
        /// As an iterator, each enumeration of the result opens a fresh connection and reruns the
        /// query. Enumerating twice therefore reads the table twice. A partial enumeration keeps
        /// the connection open until the enumerator is disposed.
        /// </summary>
        public IEnumerable<SourceTagSourceInstanceDocument> GetTagSourceInstanceDocuments(CancellationToken cancellationToken)
        {
            using (OperationScope.Start("Reading 'tag source instance documents' from source", null))
            {
                using (var connection = OpenConnection(cancellationToken))
                {

                    cancellationToken.ThrowIfCancellationRequested();
                    var sql = @"SELECT [InstanceGuid], [Document]
                                  FROM [TagSourceInstanceDocuments]";
                    // Document is read with ToString, so a NULL becomes an empty string instead of
                    // null. InstanceGuid is cast directly, so a NULL there throws
                    // InvalidCastException.
                    using (var dataReader = connection.ExecuteReader(sql))
                    {
                        while (dataReader.Read())
                        {
                            // A cancellation between rows throws out of the loop. The using blocks
                            // then dispose the reader and connection, and the caller keeps
                            // whatever rows it has already received.
                            cancellationToken.ThrowIfCancellationRequested();
                            yield return new SourceTagSourceInstanceDocument(
                                (Guid) dataReader[0],
                                dataReader[1].ToString()
                                );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same shape as GetTagSourceInstanceDocuments, but reads TagSourceInstanceCacheDocuments.
        /// The same NULL rules apply: a NULL Document becomes an empty string, and a NULL
        /// InstanceGuid throws.
        /// </summary>
        public IEnumerable<SourceTagSourceInstanceCacheDocument> GetTagSourceInstanceCacheDocuments(CancellationToken cancellationToken)
        {
            using (OperationScope.Start("Reading 'tag source instance cache documents' from source", null))
            {
                using (var connection = OpenConnection(cancellationToken))
                {

                    cancellationToken.ThrowIfCancellationRequested();
                    var sql = @"SELECT [InstanceGuid], [Document]
                                  FROM [TagSourceInstanceCacheDocuments]";
                    using (var dataReader = connection.ExecuteReader(sql))
                    {
                        while (dataReader.Read())
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            yield return new SourceTagSourceInstanceCacheDocument(
                                (Guid)dataReader[0],
                                dataReader[1].ToString()
                                );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Yields one SourceServer per ServerClients row, with ServerId as the Guid.
        /// </summary>
        public IEnumerable<SourceServer> GetServers(CancellationToken cancellationToken)
        {
            using (OperationScope.Start("Reading 'servers' from source", null))
            {
                using (var connection = OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    var sql = @"SELECT [ServerId], [ServerDescription]
                                  FROM [ServerClients]";
                    using (var dataReader = connection.ExecuteReader(sql))
                    {
                        while (dataReader.Read())
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            // ServerDescription is the only column checked for DBNull, so a
                            // missing description becomes null rather than an empty string or an
                            // exception.
                            yield return new SourceServer(
                                (Guid) dataReader[0],
                                dataReader[1] == DBNull.Value ? null : (string) dataReader[1]
                            );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads ServerClientDocuments. ServerDocument goes through ToString, so a NULL becomes an
        /// empty string, while a NULL ServerId fails the Guid cast.
        /// </summary>
        public IEnumerable<SourceServerDocument> GetServerDocuments(CancellationToken cancellationToken)
        {
            using (OperationScope.Start("Reading 'server documents' from source", null))
            {
                using (var connection = OpenConnection(cancellationToken))
                {

                    cancellationToken.ThrowIfCancellationRequested();
                    var sql = @"SELECT [ServerId], [ServerDocument]
                                  FROM [ServerClientDocuments]";
                    using (var dataReader = connection.ExecuteReader(sql))
                    {
                        while (dataReader.Read())
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            yield return new SourceServerDocument(
                                (Guid)dataReader[0],
                                dataReader[1].ToString()
                            );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every column is cast directly with no DBNull check, so a NULL in any of the eight
        /// columns throws InvalidCastException partway through the enumeration.
        /// </summary>
        public IEnumerable<SourceTimelineShare> GetTimelineShares(CancellationToken cancellationToken)
        {
            using (OperationScope.Start("Reading 'timeline shares' from source", null))
            {
                using (var connection = OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    var sql = @"SELECT [ServerId], [TimelineSlug], [TimelineName], [TimelineGuid], [TimelineToken], [Url], [IsVisible], [IsSelectedInUI]
                                  FROM [TimelineShares]";
                    using (var dataReader = connection.ExecuteReader(sql))
                    {
                        while (dataReader.Read())
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            // The constructor arguments follow the SELECT column order by index,
                            // so adding or reordering a column in the query means shifting these
                            // indexes. Url is parsed with new Uri, which throws UriFormatException
                            // for a relative or malformed string.
                            yield return new SourceTimelineShare(
                                (Guid)dataReader[0],
                                (string) dataReader[1],
                                (string) dataReader[2],
                                (Guid) dataReader[3],
                                (string) dataReader[4],
                                new Uri((string) dataReader[5]),
                                (bool) dataReader[6],
                                (bool) dataReader[7]
                                );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Key is cast to string and would throw on NULL, while Document falls back to an empty
        /// string through ToString.
        /// </summary>
        public IEnumerable<SourceFreshBooksDailyTimeEntryPerProjectDocument> GetFreshBooksDailyTimeEntryPerProjectDocuments(CancellationToken cancellationToken)
        {
            using (OperationScope.Start("Reading 'FreshBooks daily time entry per project documents' from source", null))
            {
                using (var connection = OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    var sql = @"SELECT [Key], [Document]
                                  FROM [FreshBooksDailyTimeEntryPerProjectDocuments]";
                    using (var dataReader = connection.ExecuteReader(sql))
                    {
                        while (dataReader.Read())
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            yield return new SourceFreshBooksDailyTimeEntryPerProjectDocument(
                                (string) dataReader[0],
                                dataReader[1].ToString()
                            );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps each Folders row to a SourceFolder. ParentFolderId, Colour, FolderType and
        /// AssignedFolderColour are nullable. DisplayName, SortOrder and the three flags are cast
        /// directly and throw on NULL.
        /// </summary>
        public IEnumerable<SourceFolder> GetFolders(CancellationToken cancellationToken)
        {
            using (OperationScope.Start("Reading 'folders' from source", null))
            {
                using (var connection = OpenConnection(cancellationToken))
                {

                    cancellationToken.ThrowIfCancellationRequested();
                    var sql = @"SELECT [FolderId], [ParentFolderId], [DisplayName], [SortOrder], [Colour], [IsVirtual], [DescriptionMarkDownEnabled], [FolderType], [AssignedFolderColour],[CustomColour]
                                  FROM [Folders]";
                    using (var dataReader = connection.ExecuteReader(sql))
                    {
                        while (dataReader.Read())
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            // Arguments follow the SELECT column order by index. For example,
                            // Colour at index 4 becomes (int?)null when the column is DBNull, and
                            // 5 when the column holds 5.
                            yield return new SourceFolder(
                                (string) dataReader[0],
                                dataReader[1] == DBNull.Value ? null : (string) dataReader[1],
                                (string) dataReader[2],
                                (int) dataReader[3],
                                dataReader[4] == DBNull.Value ? (int?) null : (int?) dataReader[4],
                                (bool) dataReader[5],
                                (bool) dataReader[6],
                                dataReader[7] == DBNull.Value ? null : (string) dataReader[7],
                                dataReader[8] == DBNull.Value ? (int?) null : (int?) dataReader[8],
                                (bool) dataReader[9]
                            );
                        }
                    }
                }
            }
        }

        public int? GetSequenceValue(string sequenceName, CancellationToken cancellationToken)
        {
            using (OperationScope.Start($"Reading '{sequenceName}' sequence value from source", null))
            {
                using (var connection = OpenConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    var sql = @"SELECT Value FROM GlobalSequences WHERE SequenceName = @SequenceName";
                    // The value is returned from inside the using block, so the connection is
                    // disposed after the scalar has been read and before the caller receives it.
                    return connection.ExecuteScalar<int?>(sql, new KeyValuePair<string, object>("@SequenceName", sequenceName));
                }
            }
        }

        
        /// <summary>
        /// Creates and opens a connection from the connectionString field. The caller owns the
        /// returned connection and must dispose it, which every method here does with a using
        /// block.
        /// </summary>
        private SqlCeConnection OpenConnection(CancellationToken cancellationToken)
        {
            using (OperationScope.Start("Connecting to the source database", null))
            {
                // Checked before the connection is created, so an already cancelled run never
                // touches the database file.
                cancellationToken.ThrowIfCancellationRequested();
                var connection = new SqlCeConnection(connectionString);
                connection.Open();
                // The scope is disposed as this method returns, so it covers only opening the
                // connection, not the queries run on it later.
                return connection;
            }
        }
    }
}

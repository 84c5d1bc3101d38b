/*
 * Reads folder and group rows from the source database as typed records. Each method fills the IN
 * list of a SQL template when called, then streams the rows back lazily. Because these are
 * iterators, nothing runs until enumeration starts. Each enumeration then opens its own connection
 * inside a named operation scope and checks the cancellation token before connecting and before
 * every row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ManicTime.Client.Win.Migrator.Infrastructure;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// Returns folders whose Type matches any of the given names, with each name bound as a
        /// command parameter rather than placed in the SQL text.
        /// </summary>
        private IEnumerable<SourceFolder> GetFolders(CancellationToken cancellationToken, params string[] folderNames)
        {
            const string query =
                @"
SELECT ID, Type, Name, ModuleID
FROM Folder
WHERE Type IN ({0})";

            // Each name gets a positional parameter name, so {"A", "B"} becomes @p0="A" and
            // @p1="B".
            var commandParameters = folderNames
                .Select((name, index) => new KeyValuePair<string, object>("@p" + index, name))
                .ToArray();
            // Only the parameter names go into the IN list, giving "WHERE Type IN (@p0,@p1)" for
            // two names.
            var commandText = string.Format(query, string.Join(",", commandParameters.Select(parameter => parameter.Key)));

            using (OperationScope.Start("Read folders", null))
            {
                cancellationToken.ThrowIfCancellationRequested();
                // The connection stays open while rows are yielded and is disposed when
                // enumeration finishes or the caller disposes the enumerator early.
                using (var connection = OpenConnection(cancellationToken))
                foreach (var row in connection.Query(commandText, commandParameters))
                {
                    // Checked per row so a long read stops between rows once cancellation is
                    // requested.
                    cancellationToken.ThrowIfCancellationRequested();
                    yield return new SourceFolder(
                        row[0].ToInt32(),
                        row[1].ToStringOrNull(),
                        row[2].ToInt32(),
                        row[3].ToStringOrNull());
                }
            }
        }

        private IEnumerable<SourceGroup> GetGroups(CancellationToken cancellationToken, params int[] groupIds)
        {
            // Group and End are bracketed because they are SQL keywords. With the inner joins, a
            // group lacking a matching GroupType or Data row is not returned.
            const string query =
                @"
SELECT [Group].ID, GroupTypeID, GroupType.Name, DataID, Data.Name, Thumbnail, Start, [End], HasCustomStart, HasCustomEnd
FROM [Group]
INNER JOIN GroupType ON GroupType.ID = [Group].GroupTypeID
INNER JOIN Data ON Data.ID = [Group].DataID
WHERE [Group].ID IN ({0})";

            // The integer IDs are formatted straight into the SQL text as literals, so {3, 7}
            // yields "WHERE [Group].ID IN (3,7)" and no parameters are passed.
            var groupIdValues = string.Join(",", groupIds);
            var commandText = string.Format(query, groupIdValues);

            using (OperationScope.Start("Read groups", null))
            {
                cancellationToken.ThrowIfCancellationRequested();
                using (var connection = OpenConnection(cancellationToken))
                foreach (var row in connection.Query(commandText))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    yield return new SourceGroup(
                        row[0].ToInt32(),
                        row[1].ToStringOrNull(),
                        row[2].ToInt32(),
                        row[3].ToNullableInt32(),
                        row[4].ToNullableInt32(),
                        row[5].ToNullableInt64(),
                        row[6].ToStringOrNull(),
                        row[7].ToStringOrNull(),
                        row[8].ToBoolean(),
                        row[9].ToBoolean());
                }
            }
        }

        /// <summary>
        /// Uses the same column list and row mapping as GetGroups but filters on Data.Name, so a
        /// name shared by several groups returns each of them.
        /// </summary>
        private IEnumerable<SourceGroup> GetGroupsByNames(CancellationToken cancellationToken, params string[] groupNames)
        {
            const string query =
                @"
SELECT [Group].ID, GroupTypeID, GroupType.Name, DataID, Data.Name, Thumbnail, Start, [End], HasCustomStart, HasCustomEnd
FROM [Group]
INNER JOIN GroupType ON GroupType.ID = [Group].GroupTypeID
INNER JOIN Data ON Data.ID = [Group].DataID
WHERE Data.Name IN ({0})";

            // Names are bound as @p0, @p1 and so on, the same way as the folder lookup.
            var commandParameters = groupNames
                .Select((name, index) => new KeyValuePair<string, object>("@p" + index, name))
                .ToArray();
            var commandText = string.Format(query, string.Join(",", commandParameters.Select(parameter => parameter.Key)));

            using (OperationScope.Start("Read groups", null))
            {
                cancellationToken.ThrowIfCancellationRequested();
                using (var connection = OpenConnection(cancellationToken))
                foreach (var row in connection.Query(commandText, commandParameters))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    yield return new SourceGroup(
                        row[0].ToInt32(),
                        row[1].ToStringOrNull(),
                        row[2].ToInt32(),
                        row[3].ToNullableInt32(),
                        row[4].ToNullableInt32(),
                        row[5].ToNullableInt64(),
                        row[6].ToStringOrNull(),
                        row[7].ToStringOrNull(),
                        row[8].ToBoolean(),
                        row[9].ToBoolean());
                }
            }
        }
    }
}

/*
 * Reads group lists and activities from a SQL Server Compact source database as lazily enumerated
 * sequences, so no query runs until the caller iterates. Group lists come from two queries on one
 * connection: tag ids per group are first gathered into a dictionary, then each Label row is
 * paired with its sorted ids. Activities come from one joined query over TagInstances for a single
 * id. Each method opens its own connection and checks the cancellation token before and during
 * enumeration.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics;
using Shared.Storage;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source {
	public partial class SourceDatabaseReader {
		public IEnumerable<SourceGroupList> GetGroupLists(CancellationToken cancellationToken, int[] groupIds) {
			var query =
				"SELECT Tags.labelSid, Tags.sid, Tags.discarded FROM Tags WHERE Tags.labelSid IN (" + string.Join(",", groupIds) + ")";

			using (OperationScope.Start("SourceDatabaseReader.GetGroupLists()", null)) {
				cancellationToken.ThrowIfCancellationRequested();

				using (var sqlCeConnection = OpenConnection(cancellationToken)) {
					// The whole map is built before labels are read, so each label needs only a
					// dictionary lookup. Tags are grouped whatever their discarded value, because
					// the third column is not read past this step. Example: rows (5,9,0) and
					// (5,3,1) give 5 → [3,9].
					Dictionary<int, int[]> groupTagIds = sqlCeConnection
						.Query(query)
						.Select(row => new global::Shared.Storage.Timelines.Triple<int, int, int>(
							Convert.ToInt32(row[0]),
							Convert.ToInt32(row[1]),
							Convert.ToInt32(row[2])))
						.GroupBy(triplet => triplet.First)
						.ToDictionary(group => group.Key, group => group
							.Select(triplet => triplet.Second)
							.OrderBy(id => id)
							.ToArray());

					var groupsQuery = "SELECT labelSid, labelName,labelGuid,labelColor as grupe, 1 as selected FROM Label " +
									  "WHERE labelSid IN (" + string.Join(",", groupIds) + ")";

					cancellationToken.ThrowIfCancellationRequested();

					foreach (var row in sqlCeConnection.Query(groupsQuery)) {
						cancellationToken.ThrowIfCancellationRequested();

						// Column 0 is the group id, which is also the key into the tag map. A
						// label with no tag rows gets an empty array.
						yield return new SourceGroupList(
							Convert.ToInt32(row[0]),
							row[1].ToString(),
							Convert.ToString(row[2]),
							groupTagIds.ContainsKey(Convert.ToInt32(row[0])) ? groupTagIds[Convert.ToInt32(row[0])] : new int[0]);
					}
				}
			}
		}

		/// <summary>
		/// Only instances with no end-tag instance and discarded = 0 match. The ti2 join adds the
		/// type-2 instance whose sid equals ti.identifier.
		/// </summary>
		public IEnumerable<SourceActivity> GetDbActivities(CancellationToken cancellationToken, int instanceId) {
			var query =
				$@"SELECT		ti.sid AS instanceId, ti.type,
													t.name AS nameNow, ti2.identifier as instanceId2,
													t2.name AS lastTagNameOld, ti2.oldNameTag AS tagIdOld, t2.sid AS tagIdLast, ti2.type AS tagInstanceId,
													ti.StartOffset as startOffset, ti.EndOffset as endOffset, ti.elapsedTime as elapsedTime, ti.Locked as locked,
													ti.comment as comment, ti.transformationRules as transformationRules," +
				$"coalesce(File.name, File2.name) as fileName , coalesce(File.sid, File2.sid) as fileId " +
				$"FROM			TagInstances AS ti " +
				$"LEFT JOIN		TagInstances AS ti2 ON ti2.type = 2 AND ti2.sid = ti.identifier " +
				$"LEFT JOIN		Tags AS t ON t.sid = ti.nullableTagSid " +
				$"LEFT JOIN		Tags AS t2 ON t2.sid = ti2.nullableTagSid " +
				$"LEFT JOIN		File ON File.sid = ti.nullableFileSid " +
				$"LEFT JOIN		File AS File2 ON File2.sid = ti2.nullableFileSid " +
				$"WHERE ti.sid = {instanceId} AND ti.nullableEndTagInstanceSid IS NULL AND ti.discarded = 0";

			using (var sqlCeConnection = OpenConnection(cancellationToken)) {
				// The scope is disposed when the first row arrives, so it covers only the query up
				// to its first result. The finally block disposes it if no row comes or
				// enumeration stops early.
				var scope = OperationScope.Start("SourceDatabaseReader.GetDbActivities()", null);
				try {
					cancellationToken.ThrowIfCancellationRequested();

					foreach (var row in sqlCeConnection.Query(query)) {
						scope?.Dispose();
						scope = null;

						cancellationToken.ThrowIfCancellationRequested();

						// Columns 8 and 9 are the start and end offsets, converted to
						// DateTimeOffset. Column 12 is the comment.
						yield return new SourceActivity(
							Convert.ToInt32(row[0]),
							Convert.ToString(row[1], null),
							Convert.ToString(row[2]),
							Convert.ToString(row[3]),
							row[8].ToDateTimeOffset(),
							row[9].ToDateTimeOffset(),
							Convert.ToString(row[12], null));
					}
				} finally {
					scope?.Dispose();
				}
			}
		}
	}
}

/*
 * Builds target server settings from the source database's servers, server documents and timeline
 * shares, and picks which server is active. The source data is read into arrays up front. The
 * local BuildServer then turns each server into a SettingsServerDto and records the
 * source-to-target server id pair in MigrationInfo. The result pairs the active server's source id
 * with the built settings.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Linq;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Server;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;
using MigrationInfo = ManicTime.Client.Win.Migrator.Commands.Migrate.MigrationInfo;

internal static partial class ServerSettingsMigration
{
	private const string TimelineMarker = "t";

	public static Tuple<int? /*ActiveServerId*/, SettingsServerDto[]> MigrateServerSettings(
		SourceDatabaseReader sourceDatabaseReader,
		IStringProtector stringProtector,
		MigrationInfo migrationInfo,
		CancellationToken cancellationToken)
	{
		SourceServer[] servers = sourceDatabaseReader
			.GetServers(cancellationToken)
			.ToArray();

		// With no servers, nothing else is read and the active id is null.
		if (!servers.Any())
			return Tuple.Create((int?)null, new SettingsServerDto[0]);

		SourceServerDocument[] serverDocuments = sourceDatabaseReader
			.GetServerDocuments(cancellationToken)
			.ToArray();

		SourceTimelineShare[] timelineShares = sourceDatabaseReader
			.GetTimelineShares(cancellationToken)
			.ToArray();

		IEnumerable<SourceTimeline> sourceTimelines = sourceDatabaseReader
			.GetTimelines(cancellationToken);

		ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server.SourceServer activeServer = servers
			.FirstOrDefault(x => x.IsActive == 1);

		if (activeServer == null)
		{
			// Falls back to the first server with a product version, and otherwise to the first
			// server. For example, with A (no version) and B (version set), B becomes active.
			activeServer = servers.FirstOrDefault(x => x.ProductMajorVersion != null) ?? servers.First();
		}

		Func<SourceTimelineShare, SourceTimeline> selectTimeline = t =>
			sourceTimelines.Single(y => t.TimelineId == y.TimelineId);

		SettingsServerDto BuildServer(SourceServer server)
		{
			SourceServerDocument serverDocument = serverDocuments
				.FirstOrDefault(x => x.ServerId == server.ServerId);

			SourceTimeline[] serverTimelines = timelineShares
				.Where(x => x.ServerId == server.ServerId)
				.Select(selectTimeline)
				.ToArray();

			SettingsServerDto dto = CreateSettingsServer(
				server,
				serverDocument,
				serverTimelines,
				server == activeServer,
				stringProtector);

			migrationInfo.SourceServerIdToTargetServerIdMap.Add(server.ServerId, dto.Id);

			return dto;
		}

		// BuildServer runs while ToArray enumerates, so the server id map in MigrationInfo is
		// filled during this call.
		return Tuple.Create((int?)activeServer.ServerId, servers
			.Select(BuildServer)
			.ToArray());
	}
}

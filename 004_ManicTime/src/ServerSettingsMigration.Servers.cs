using System.Linq;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Server;

internal static partial class ServerSettingsMigration
{
	private static SettingsServerDto CreateSettingsServer(
		SourceServer server,
		SourceServerDocument serverDocument,
		SourceTimeline[] serverTimelines,
		bool isActive,
		IStringProtector stringProtector)
	{
		return new SettingsServerDto
		{
			Id = server.ServerId.ToString(),
			Url = server.Url,
			Username = server.Username,
			Password = string.IsNullOrEmpty(server.Password) ? null : stringProtector.EncryptString(server.Password),
			IsSyncPaused = serverDocument != null && serverDocument.IsPaused,
			ApproveTagsType = SettingsServerDto.ApproveServerTagsTypeMap.FirstOrDefault(x => x.Value == server.ApproveServerTagsType).Key,
			Timelines = serverTimelines.Select(timeline => new SettingsServerTimelineDto { SchemaName = timeline.TypeName, Home = timeline.SourceAddress }).ToArray()
		};
	}
}

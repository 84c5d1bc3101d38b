/*
 * Describes one server's settings in the target format, including credentials, sync options, extra
 * request headers and the server's timelines. The approval mode is kept as a string, and the
 * static two-way map converts between those strings and the source-side ApproveServerTagsType
 * values.
 */
using System.Collections.Generic;
using Finkit.ManicTime.Shared;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Server
{
	public class SettingsServerDto
	{
		/// <summary>
		/// Each name maps to the enum member of the same name, so lookups work in both directions.
		/// </summary>
		public static readonly BiDictionary<string, ApproveServerTagsType> ApproveServerTagsTypeMap = new BiDictionary<string, ApproveServerTagsType>
		{
			{ "Tagged", ApproveServerTagsType.Tagged},
			{ "CommentsWithTagsAndClient", ApproveServerTagsType.CommentsWithTagsAndClient},
			{ "CommentsWithTagsOrClient", ApproveServerTagsType.CommentsWithTagsOrClient},
		};

		public string Id { get; set; }
		public string Url { get; set; }
		public string Username { get; set; }
		public string Password { get; set; }
		public string AccessToken { get; set; }
		public int? SyncInterval { get; set; }
		public bool IsSyncPaused { get; set; }
		public string ApproveTagsType { get; set; }
		public KeyValuePair<string, string>[] DefaultRequestHeaders { get; set; }

		public SettingsServerTimelineDto[] Timelines { get; set; }
	}
}

/*
 * Holds a target view timeline as plain settable properties with no logic of its own; its key,
 * source address, schema name and property dictionary match the values the plugin helpers below
 * produce.
 */
using System;
using System.Collections.Generic;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core
{
	public class ViewTimeline
	{
		public int TimelineId { get; set; }
		public string TimelineKey { get; set; }
		public string SchemaName { get; set; }
		public string BaseSchemaName { get; set; }
		public string DisplayName { get; set; }
		public int DisplayOrder { get; set; }
		public string SourceType { get; set; }
		public string SourceAddress { get; set; }
		public int UpdateInterval { get; set; }
		public string Timestamp { get; set; }
		public DateTime UpdatedUtcTime { get; set; }
		public Dictionary<string, object> Properties { get; set; }
		public int Etag { get; set; }
		public string Name { get; set; }
		public string BackupTimelineName { get; set; }
		/// <summary>
		/// Nullable, like IsAlwaysOffline and Security, so an unset value stays null rather than
		/// reading as false.
		/// </summary>
		public bool? IsArchived { get; set; }
		public string Description { get; set; }
		public bool? IsAlwaysOffline { get; set; }
		public bool? Security { get; set; }
		public string ParentTimelineName { get; set; }
		public Dictionary<string, object> CustomData { get; set; }
		public Dictionary<string, object> MigrationInfo { get; set; }
	}
}

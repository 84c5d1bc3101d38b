using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Schema;

namespace Shared.Storage.Timelines
{
    public class Timeline
    {
        public string Path { get; set; }

        public ChangeLog ChangeLog { get; set; }

        public ChangeLogSchema Schema { get; set; }
    }

    public interface ITimelineService
    {
    }

    public class TimelineService : ITimelineService
    {
    }

    public class Pair<TFirst, TSecond>
    {
        public TFirst First { get; }

        public TSecond Second { get; }

        public Pair(TFirst first, TSecond second)
        {
            First = first;
            Second = second;
        }
    }

    public class Triple<TFirst, TSecond, TThird> : Pair<TFirst, TSecond>
    {
        public TThird Third { get; }

        public Triple(TFirst first, TSecond second, TThird third)
            : base(first, second)
        {
            Third = third;
        }
    }
}

namespace Shared.Storage.Timelines.ChangeLogs
{
    /// <summary>The values of one entity in a change, by field name.</summary>
    public class ChangeValues : Dictionary<string, object>
    {
        public T GetValue<T>(string name)
        {
            return TryGetValue(name, out var value) && value != null ? (T)value : default(T);
        }
    }

    /// <summary>A position in a change log's sequence; each change takes the next one.</summary>
    public class RandomSequence
    {
        public int Position { get; }

        public Guid Value { get; }

        public RandomSequence(int position, Guid value)
        {
            Position = position;
            Value = value;
        }

        public static RandomSequence Create(Change change)
        {
            return change.Sequence;
        }
    }

    public static class RandomSequenceExtensions
    {
        public static RandomSequence Next(this RandomSequence sequence)
        {
            return new RandomSequence(sequence == null ? 1 : sequence.Position + 1, Guid.NewGuid());
        }
    }

    public class Change
    {
        public RandomSequence Sequence { get; }

        public string EntityType { get; }

        public int EntityId { get; }

        public ChangeValues Values { get; }

        public int Id => Sequence.Position;

        public int Order => Sequence.Position;

        public Change(RandomSequence sequence, string entityType, int entityId, ChangeValues values)
        {
            Sequence = sequence;
            EntityType = entityType;
            EntityId = entityId;
            Values = values;
        }
    }

    public static class ChangeKeyReader
    {
        public static object[] Read(Change change)
        {
            return new object[] { change.EntityType, change.EntityId };
        }
    }

    public static class ChangeKeyFormatter
    {
        public static string Format(object[] key)
        {
            return string.Join("/", key);
        }
    }

    public class ChangeLog
    {
        public string Name { get; }

        public RandomSequence FirstSequence { get; }

        public RandomSequence LastSequence { get; }

        public int LastChangeId { get; }

        [JsonConstructor]
        public ChangeLog(string name, RandomSequence firstSequence = null, RandomSequence lastSequence = null, int lastChangeId = 0)
        {
            Name = name;
            FirstSequence = firstSequence;
            LastSequence = lastSequence;
            LastChangeId = lastChangeId;
        }

        public ChangeLog WithSequenceRange(RandomSequence first, RandomSequence last, int? lastChangeId)
        {
            return new ChangeLog(Name, first, last, lastChangeId ?? LastChangeId);
        }

        public ChangeLog WithLastChangeId(int lastChangeId)
        {
            return new ChangeLog(Name, FirstSequence, LastSequence, lastChangeId);
        }
    }
}

namespace Shared.Storage.Timelines.ChangeLogs.Schema
{
    public static class EntityTypes
    {
        public const string Folder = "Folder";
        public const string Group = "Group";
        public const string GroupList = "GroupList";
        public const string Activity = "Activity";
    }

    public class ChangeLogEntitySchema
    {
        public string KeyName { get; }

        public ChangeLogEntitySchema(string keyName)
        {
            KeyName = keyName;
        }
    }

    public class ChangeLogSchemaMetadata
    {
        public string Name { get; }

        public ChangeLogSchemaMetadata(string name)
        {
            Name = name;
        }
    }

    public class ChangeLogSchema
    {
        public Guid Id { get; }

        public string Name => Metadata.Name;

        public ChangeLogSchemaMetadata Metadata { get; }

        public IReadOnlyDictionary<string, ChangeLogEntitySchema> Entities { get; }

        public ChangeLogSchema(Guid id, string name)
        {
            Id = id;
            Metadata = new ChangeLogSchemaMetadata(name);
            Entities = new Dictionary<string, ChangeLogEntitySchema>
            {
                [EntityTypes.Folder] = new ChangeLogEntitySchema("Key"),
                [EntityTypes.Group] = new ChangeLogEntitySchema("Key"),
                [EntityTypes.GroupList] = new ChangeLogEntitySchema("GroupIds"),
                [EntityTypes.Activity] = new ChangeLogEntitySchema(null)
            };
        }
    }

    public static class ChangeLogSchemas
    {
        public static readonly ChangeLogSchema Application = new ChangeLogSchema(new Guid("3b9b7a4e-0b1f-4c43-9f46-0c6d3a1e0a01"), "Applications");
        public static readonly ChangeLogSchema Document = new ChangeLogSchema(new Guid("3b9b7a4e-0b1f-4c43-9f46-0c6d3a1e0a02"), "Documents");
        public static readonly ChangeLogSchema ComputerUsage = new ChangeLogSchema(new Guid("3b9b7a4e-0b1f-4c43-9f46-0c6d3a1e0a03"), "ComputerUsage");
    }
}

namespace Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey
{
    public interface IChangeLogEntityKeyIndexDatabase
    {
    }

    public class ChangeLogEntityKeyIndexDatabase : IChangeLogEntityKeyIndexDatabase
    {
    }

    public class EntityKeyItem
    {
        public string EntityType { get; }

        public string Key { get; }

        public string ChangeKey { get; }

        public int EntityId { get; }

        public EntityKeyItem(string entityType, string key, string changeKey, int entityId)
        {
            EntityType = entityType;
            Key = key;
            ChangeKey = changeKey;
            EntityId = entityId;
        }
    }
}

namespace Shared.Storage.Timelines.ChangeLogs.Values.Handlers.Folders
{
    using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;

    public static class FolderHandler
    {
        public static ChangeValues FromSourceFolder(string schemaId, SourceFolder folder)
        {
            return new ChangeValues { ["Key"] = folder.FolderKey, ["Name"] = folder.DisplayName, ["Path"] = folder.FolderPath };
        }
    }
}

namespace Shared.Storage.Serialization.Dtos
{
    public class ChangeDto
    {
        public int Id { get; set; }

        public string EntityType { get; set; }

        public int EntityId { get; set; }

        public Dictionary<string, object> Values { get; set; }

        public static ChangeDto CreateFrom(Change change)
        {
            return new ChangeDto { Id = change.Id, EntityType = change.EntityType, EntityId = change.EntityId, Values = change.Values };
        }
    }
}

namespace Shared.Storage.Databases.Sql.Timelines
{
    using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core;

    public interface ISqlTimelineDatabaseProvider
    {
        string GetContentTable(string changeLogKey);
    }

    public class SqlTimelineDatabaseProvider : ISqlTimelineDatabaseProvider
    {
        public string GetContentTable(string changeLogKey)
        {
            return "ContentTable" + changeLogKey.GetTimelineDatabaseKey();
        }
    }

    public static class TimelineDatabaseKeyExtensions
    {
        public static string GetTimelineDatabaseKey(this string changeLogKey)
        {
            return new string(changeLogKey.Where(char.IsLetterOrDigit).ToArray());
        }
    }

    /// <summary>A change log as it is stored in the target database, with the database that holds its changes.</summary>
    public class SqlChangeLog
    {
        public ChangeLog ChangeLog { get; }

        public ISqlDatabase Database { get; }

        public string TableName => "ChangeTable" + ChangeLog.Name.GetTimelineDatabaseKey();

        public SqlChangeLog(ChangeLog changeLog, ISqlDatabase database)
        {
            ChangeLog = changeLog;
            Database = database;
        }

        public static async Task<SqlChangeLog> Attach(TargetCoreDatabase database, IDatabaseTransaction transaction, ChangeLog changeLog, CancellationToken cancellationToken)
        {
            return await database.GetChangeLogAsync(transaction, changeLog.Name, cancellationToken).ConfigureAwait(false)
                   ?? await database.UpdateChangeLogAsync(transaction, new SqlChangeLog(changeLog, null), cancellationToken).ConfigureAwait(false);
        }

        public static Task<SqlChangeLog> Update(TargetCoreDatabase database, IDatabaseTransaction transaction, SqlChangeLog changeLog, CancellationToken cancellationToken)
        {
            return database.UpdateChangeLogAsync(transaction, changeLog, cancellationToken);
        }
    }
}

namespace Shared.Storage.Databases.Sql.Timelines.Dto
{
    public class ChangeLogDto
    {
        public ChangeLog ChangeLog { get; set; }

        public static implicit operator ChangeLogDto(SqlChangeLog changeLog)
        {
            return new ChangeLogDto { ChangeLog = changeLog.ChangeLog };
        }

        public static implicit operator SqlChangeLog(ChangeLogDto dto)
        {
            return dto == null ? null : new SqlChangeLog(dto.ChangeLog, null);
        }
    }
}

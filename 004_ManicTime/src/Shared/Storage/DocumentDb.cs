using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mono.Data.Sqlite;
using Newtonsoft.Json;
using Shared.Storage.Databases;
using Shared.Storage.Sqlite.DocumentDb;
using Shared.Storage.Sqlite.Sequences;

namespace Shared.Storage.DocumentDb
{
    public class DocumentMetadata
    {
        public string Id { get; set; }

        public string Key { get; set; }

        public string Timestamp { get; set; }

        public DateTime UpdatedUtcTime { get; set; }
    }

    public abstract class DocumentConfiguration
    {
        public string Name { get; protected set; }

        internal Func<object, object> IdSelector { get; set; }

        internal Func<object, string> KeySelector { get; set; }

        internal Func<object, DocumentMetadata, object> Refresh { get; set; }

        public static DocumentConfiguration<T> Create<T>()
        {
            return new DocumentConfiguration<T>();
        }
    }

    /// <summary>How documents of one type are stored: their name, id and key, and how a stored document is refreshed with its metadata.</summary>
    public class DocumentConfiguration<T> : DocumentConfiguration
    {
        private readonly List<Func<T, object>> indexes = new List<Func<T, object>>();

        public DocumentConfiguration()
        {
            Name = typeof(T).Name;
        }

        public DocumentConfiguration<T> ForName(string name)
        {
            Name = name;
            return this;
        }

        public DocumentConfiguration<T> HasAnyAttachments()
        {
            return this;
        }

        public DocumentConfiguration<T> WithId(Func<T, int> idSelector)
        {
            IdSelector = item => idSelector((T)item);
            return this;
        }

        public DocumentConfiguration<T> IsPrimaryKey(Func<T, int> idSelector)
        {
            return WithId(idSelector);
        }

        public DocumentConfiguration<T> WithUniqueKey<TKey>(Func<T, TKey> keySelector, Func<TKey, string> format)
        {
            KeySelector = item => format(keySelector((T)item));
            return this;
        }

        public DocumentConfiguration<T> HasKey(Func<T, string> keySelector, Func<string, int> decode)
        {
            KeySelector = item => keySelector((T)item);
            return this;
        }

        public DocumentConfiguration<T> WithIndex<TValue>(Func<T, TValue> selector, Func<TValue, string> normalize = null, bool isUnique = true)
        {
            indexes.Add(item => normalize == null ? (object)selector(item) : normalize(selector(item)));
            return this;
        }

        public DocumentConfiguration<T> IsTimestamped(Func<T, DateTime> selector)
        {
            return this;
        }

        public DocumentConfiguration<T> IsVersioned(Func<T, string> selector)
        {
            return this;
        }

        public CachedDocumentConfiguration<T, TRevision> IsCachedBy<TRevision>(Func<T, string> selector, Func<string, TRevision> revision)
        {
            return new CachedDocumentConfiguration<T, TRevision>(this, selector, revision);
        }

        public DocumentConfiguration<T> NeedRefresh(Func<T, DocumentMetadata, T> refresh)
        {
            Refresh = (item, metadata) => refresh((T)item, metadata);
            return this;
        }

        public DocumentConfiguration<T> ConfigureEntity(Action<T, DocumentMetadata> configure)
        {
            Refresh = (item, metadata) =>
            {
                configure((T)item, metadata);
                return item;
            };
            return this;
        }
    }

    /// <summary>A configuration whose documents carry the revision of their cache: it is set on each document before it is stored.</summary>
    public class CachedDocumentConfiguration<T, TRevision> : DocumentConfiguration<T>
    {
        private readonly Func<T, string> selector;
        private readonly Func<string, TRevision> revision;

        public CachedDocumentConfiguration(DocumentConfiguration<T> configuration, Func<T, string> selector, Func<string, TRevision> revision)
        {
            Name = configuration.Name;
            IdSelector = configuration.IdSelector;
            KeySelector = configuration.KeySelector;
            Refresh = configuration.Refresh;
            this.selector = selector;
            this.revision = revision;
        }

        public DocumentConfiguration<T> NormalizeCacheValues(Func<T, TRevision, T> normalize)
        {
            var refresh = Refresh;
            Refresh = (item, metadata) =>
            {
                var document = (T)(refresh == null ? item : refresh(item, metadata));
                return normalize(document, revision(selector(document)));
            };
            return this;
        }
    }

    public class DocumentQuery
    {
        public static DocumentQuery All => new DocumentQuery(null);

        public string[] Keys { get; }

        private DocumentQuery(string[] keys)
        {
            Keys = keys;
        }

        public DocumentQuery WithKeys(params string[] keys)
        {
            return new DocumentQuery(keys);
        }
    }

    /// <summary>Documents kept as JSON in the Documents table of the target database, one row per document.</summary>
    public class DocumentDatabase
    {
        private readonly SqliteDocumentDatabaseProvider provider;
        private readonly SqliteSequence sequence;
        private readonly Dictionary<Type, DocumentConfiguration> configurations = new Dictionary<Type, DocumentConfiguration>();

        public DocumentDatabase(SqliteDocumentDatabaseProvider provider, SqliteSequence sequence)
        {
            this.provider = provider;
            this.sequence = sequence;
        }

        public void Configure<T>(DocumentConfiguration<T> configuration)
        {
            configurations[typeof(T)] = configuration;
        }

        public void Configure<T>(Func<DocumentConfiguration<T>, DocumentConfiguration<T>> configure)
        {
            Configure(configure(DocumentConfiguration.Create<T>()));
        }

        public async Task<T> CreateAsync<T>(T document, CancellationToken cancellationToken)
        {
            using (var transaction = provider.BeginTransaction())
            {
                var result = await CreateAsync(transaction, document, cancellationToken).ConfigureAwait(false);
                transaction.Commit();
                return result;
            }
        }

        public async Task<T> UpdateAsync<T>(T document, CancellationToken cancellationToken)
        {
            using (var transaction = provider.BeginTransaction())
            {
                var result = await UpdateAsync(transaction, document, cancellationToken).ConfigureAwait(false);
                transaction.Commit();
                return result;
            }
        }

        public async Task<T> CreateAsync<T>(IDatabaseTransaction transaction, T document, CancellationToken cancellationToken)
        {
            var configuration = GetConfiguration<T>();
            var id = await sequence.NextAsync(transaction, configuration.Name, cancellationToken).ConfigureAwait(false);
            return await SaveAsync(transaction, configuration, id, document, cancellationToken).ConfigureAwait(false);
        }

        public Task<T> UpdateAsync<T>(IDatabaseTransaction transaction, T document, CancellationToken cancellationToken)
        {
            var configuration = GetConfiguration<T>();
            var id = configuration.IdSelector == null ? 0 : Convert.ToInt32(configuration.IdSelector(document));
            return SaveAsync(transaction, configuration, id, document, cancellationToken);
        }

        public Task<T[]> GetAsync<T>(IDatabaseTransaction transaction, DocumentQuery query, CancellationToken cancellationToken)
        {
            var configuration = GetConfiguration<T>();
            var result = new List<T>();
            using (var command = ((SqliteDatabaseTransaction)transaction).CreateCommand(
                "SELECT Id, Key, Json, Timestamp, UpdatedUtcTime FROM Documents WHERE Type = @Type",
                new[] { DbQueryParameter.Create("Type", configuration.Name) }))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var key = reader.IsDBNull(1) ? null : reader.GetString(1);
                    if (query.Keys != null && !query.Keys.Contains(key))
                        continue;
                    var metadata = new DocumentMetadata
                    {
                        Id = reader.GetInt64(0).ToString(),
                        Key = key,
                        Timestamp = reader.GetString(3),
                        UpdatedUtcTime = DateTime.Parse(reader.GetString(4)).ToUniversalTime()
                    };
                    var document = JsonConvert.DeserializeObject<T>(reader.GetString(2));
                    result.Add(configuration.Refresh == null ? document : (T)configuration.Refresh(document, metadata));
                }
            }
            cancellationToken.ThrowIfCancellationRequested();
            return Task.FromResult(result.ToArray());
        }

        private async Task<T> SaveAsync<T>(IDatabaseTransaction transaction, DocumentConfiguration configuration, int id, T document, CancellationToken cancellationToken)
        {
            var metadata = new DocumentMetadata
            {
                Id = id.ToString(),
                Key = configuration.KeySelector?.Invoke(document) ?? id.ToString(),
                Timestamp = Guid.NewGuid().ToString("N"),
                UpdatedUtcTime = DateTime.UtcNow
            };
            var saved = configuration.Refresh == null ? document : (T)configuration.Refresh(document, metadata);
            await transaction.ExecuteNonQueryAsync(
                "INSERT OR REPLACE INTO Documents (Type, Id, Key, Json, Timestamp, UpdatedUtcTime) VALUES (@Type, @Id, @Key, @Json, @Timestamp, @UpdatedUtcTime)",
                new[]
                {
                    DbQueryParameter.Create("Type", configuration.Name),
                    DbQueryParameter.Create("Id", id),
                    DbQueryParameter.Create("Key", metadata.Key),
                    DbQueryParameter.Create("Json", JsonConvert.SerializeObject(saved)),
                    DbQueryParameter.Create("Timestamp", metadata.Timestamp),
                    DbQueryParameter.Create("UpdatedUtcTime", metadata.UpdatedUtcTime.ToString("o"))
                },
                cancellationToken).ConfigureAwait(false);
            return saved;
        }

        private DocumentConfiguration GetConfiguration<T>()
        {
            if (!configurations.TryGetValue(typeof(T), out var configuration))
                configurations[typeof(T)] = configuration = DocumentConfiguration.Create<T>();
            return configuration;
        }
    }

    public class SqlDocumentDatabase : DocumentDatabase
    {
        public SqlDocumentDatabase(SqliteDocumentDatabaseProvider provider, SqliteSequence sequence)
            : base(provider, sequence)
        {
        }
    }
}

namespace Shared.Storage.Sqlite.DocumentDb
{
    using Finkit.ManicTime.Shared.AppSettings;

    /// <summary>Opens the target database named by the ManicTimeDbFilePath setting.</summary>
    public class SqliteDocumentDatabaseProvider
    {
        private readonly GlobalAppSettings settings;
        private readonly ISqliteDatabaseProvider databaseProvider;

        public SqliteDocumentDatabaseProvider(GlobalAppSettings settings, ISqliteDatabaseProvider databaseProvider)
        {
            this.settings = settings;
            this.databaseProvider = databaseProvider;
        }

        public IDatabaseTransaction BeginTransaction()
        {
            var path = settings.Snapshot.Get<string>("ManicTimeDbFilePath");
            return new SqliteDatabaseTransaction(databaseProvider.Open(new SqliteDatabaseSettings(path, null, null)));
        }
    }
}

namespace Shared.Storage.Sqlite.Sequences
{
    /// <summary>Named counters in the Sequences table.</summary>
    public class SqliteSequence
    {
        public async Task<int> NextAsync(IDatabaseTransaction transaction, string name, CancellationToken cancellationToken)
        {
            var parameters = new[] { DbQueryParameter.Create("Name", name) };
            await transaction.ExecuteNonQueryAsync("INSERT OR IGNORE INTO Sequences (Name, Value) VALUES (@Name, 0)", parameters, cancellationToken).ConfigureAwait(false);
            await transaction.ExecuteNonQueryAsync("UPDATE Sequences SET Value = Value + 1 WHERE Name = @Name", parameters, cancellationToken).ConfigureAwait(false);
            using (var command = ((SqliteDatabaseTransaction)transaction).CreateCommand("SELECT Value FROM Sequences WHERE Name = @Name", parameters))
                return Convert.ToInt32(command.ExecuteScalar());
        }
    }
}

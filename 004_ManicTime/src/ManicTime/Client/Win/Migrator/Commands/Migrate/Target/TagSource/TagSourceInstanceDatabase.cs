/*
 * Stores tag source instance documents in the document database. The constructor registers the
 * document layout before anything is saved. That layout covers the id, the indexes, and how a
 * stored item is rebuilt from its metadata. SaveAsync then creates each document through that
 * configuration.
 */
using Shared.Storage.DocumentDb;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource
{
    public class TagSourceInstanceDatabase
    {
        private readonly DocumentDatabase documentDatabase;

        public TagSourceInstanceDatabase(DocumentDatabase documentDatabase)
        {
            this.documentDatabase = documentDatabase;

            // ServiceProviderId keys are lowercased and trimmed, so ids differing only in case or
            // surrounding spaces share one index key. NeedRefresh rebuilds the document with the
            // id, update time and timestamp taken from the storage metadata.
            documentDatabase.Configure(DocumentConfiguration.Create<TagSourceInstanceDocument>()
                .WithId(item => item.TagSourceInstanceId)
                .WithIndex(item => item.ServiceProviderId, key => key.ToLowerInvariant().Trim())
                .WithIndex(item => item.Timestamp)
                .WithIndex(item => item.UpdatedUtcTime, isUnique: false)
                .NeedRefresh((item, metadata) => new TagSourceInstanceDocument(Convert.ToInt32(metadata.Id), item.ServiceProviderId, item.Name, item.StartingTags, item.IsApprovedTagSource, item.Settings, metadata.UpdatedUtcTime, metadata.Timestamp)));
        }

        public async Task<TagSourceInstanceDocument> SaveAsync(TagSourceInstanceDocument tagSourceInstance,
            CancellationToken cancellationToken)
        {
            // Returns the document that CreateAsync hands back, which can carry database-assigned
            // values the input lacked.
            return await this.documentDatabase.CreateAsync(tagSourceInstance, cancellationToken).ConfigureAwait(false);
        }
    }
}

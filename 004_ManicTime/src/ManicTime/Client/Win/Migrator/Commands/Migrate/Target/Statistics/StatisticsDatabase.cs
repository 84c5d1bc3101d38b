/*
 * Stores migrated statistics groups in a document database. The constructor must run before any
 * save, because it registers how a StatisticsGroupDto maps to the database: its id is the primary
 * key and is written as a string key, and UpdatedUtcTime and Timestamp are its time and version
 * fields. When an entity comes back, its key is parsed into an int and passed with the time and
 * version to StatisticsGroupDto.SetMetadata. SaveAsync then creates or updates, depending on the
 * id.
 */
using Shared.Storage.DocumentDb;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Statistics
{
    /// <summary>
    /// Holds the DocumentDatabase it was given and configures it once, in the constructor.
    /// </summary>
    public class StatisticsDatabase
    {
        private readonly DocumentDatabase documentDatabase;

        public StatisticsDatabase(DocumentDatabase documentDatabase)
        {
            this.documentDatabase = documentDatabase;

            this.documentDatabase.Configure<StatisticsGroupDto>(configurator => configurator
                .IsPrimaryKey(x => x.StatisticsGroupId)
                .HasKey(x => x.StatisticsGroupId.ToString(), x => x.DecodeKey())
                .IsTimestamped(x => x.UpdatedUtcTime)
                .IsVersioned(x => x.Timestamp)
                .ConfigureEntity((entity, metadata) => entity.SetMetadata(
                    int.Parse(metadata.Key),
                    metadata.Timestamp,
                    metadata.UpdatedUtcTime))
            );
        }

        public async Task<StatisticsGroupDto> SaveAsync(StatisticsGroupDto statisticsGroup, CancellationToken cancellationToken)
        {
            // An id of 0 marks a group built with the id-less StatisticsGroupDto constructor. For
            // example, a new group with id 0 goes to CreateAsync, while a group loaded with id 5
            // goes to UpdateAsync.
            if (statisticsGroup.StatisticsGroupId == 0)
            {
                // The returned instance is the one that carries the database's metadata, so
                // callers should keep it instead of their input.
                return await this.documentDatabase.CreateAsync(statisticsGroup, cancellationToken).ConfigureAwait(false);
            }

            return await this.documentDatabase.UpdateAsync(statisticsGroup, cancellationToken).ConfigureAwait(false);
        }
    }
}

/*
 * Turns tag source instances and their cached tag combinations, read through a
 * SourceDatabaseReader, into target documents for migration. CreateTagSourceInstanceDocuments
 * reads every instance, runs it through a type-specific migration step that may rewrite or drop
 * it, and pairs each result with its source id. CreateTagSourceInstanceCacheDocuments takes a map
 * from source instance ids to new ids and re-keys each matching cache document to its new id.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using Newtonsoft.Json;

#endregion

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource
{
	public static class TagSourceHelper
    {
        public static Tuple<int, TagSourceInstanceDocument>[] CreateTagSourceInstanceDocuments(SourceDatabaseReader sourceDatabaseReader, MigrationInfo migrationInfo, CancellationToken cancellationToken)
        {
            IEnumerable<SourceTagSourceInstanceDocument> sourceTagSourceInstanceDocuments = sourceDatabaseReader
                .GetTagSourceInstanceDocuments(cancellationToken)
                .GetValidSourceTagSourceInstanceDocuments(sourceDatabaseReader, migrationInfo, cancellationToken);

            // Keeping SourceId in the tuple lets a caller pair old ids with new ones. ToArray runs
            // the lazy filter once, so the helper migrations happen during this call.
            return sourceTagSourceInstanceDocuments.Select(i => new Tuple<int, TagSourceInstanceDocument>(i.SourceId, CreateTagSourceInstanceDocument(i))).ToArray();
        }

        public static TagCombinationListDto[] CreateTagSourceInstanceCacheDocuments(
	        SourceDatabaseReader sourceDatabaseReader,
	        Dictionary<int, int> migratedTagSourceInstanceIdMap,
	        CancellationToken cancellationToken)
        {
			// Materialized once so each map entry searches memory instead of re-reading the
			// database; the search is linear, and on duplicate ids the first match wins.
			SourceTagSourceInstanceCacheDocument[] cacheDocuments = sourceDatabaseReader
                .GetTagSourceInstanceCacheDocuments(cancellationToken)
                .ToArray();

	        // A map key with no cache document yields null and is dropped, so the result can be
	        // shorter than the map.
	        return migratedTagSourceInstanceIdMap
				.Select(kvp => CreateTagSourceInstanceCacheDocument(cacheDocuments.FirstOrDefault(o => o.SourceTagSourceInstanceId == kvp.Key), kvp.Value))
		        .Where(document => document != null)
		        .ToArray();
        }

        /// <summary>
        /// Lazy iterator: documents with a null or unrecognized SourceType pass through unchanged,
        /// and the two handled types are replaced by their helper's result.
        /// </summary>
        private static IEnumerable<SourceTagSourceInstanceDocument> GetValidSourceTagSourceInstanceDocuments(
            this IEnumerable<SourceTagSourceInstanceDocument> sourceInstances, 
            SourceDatabaseReader sourceDatabaseReader, 
            MigrationInfo migrationInfo, 
            CancellationToken cancellationToken)
        {
            foreach (SourceTagSourceInstanceDocument sourceInstanceDocument in sourceInstances)
            {
                string tagSourceDocumentType = sourceInstanceDocument.SourceType;

                SourceTagSourceInstanceDocument processedInstanceDocument = sourceInstanceDocument;
                if (tagSourceDocumentType != null)
                {
                    // Equals here is an ordinal, case-sensitive string comparison.
                    if (tagSourceDocumentType.Equals(ManicTimeTagSource.ClientId))
                    {
                        processedInstanceDocument = ServerTags.ServerTagsHelper.MigrateDocument(sourceInstanceDocument, migrationInfo);
                    }
                    else if (tagSourceDocumentType.Equals(SimpleFolderTagSource.SourceType))
                    {
                        // This helper also gets the reader and token, so it can read more source
                        // data for each document.
                        processedInstanceDocument = FreshBooks.FreshBooksHelper.MigrateDocument(sourceInstanceDocument, sourceDatabaseReader, cancellationToken);
                    }
                }

                // A null from a helper means the document is skipped, not migrated.
                if (processedInstanceDocument != null)
                {
                    yield return processedInstanceDocument;
                }
            }
        }

        private static TagSourceInstanceDocument CreateTagSourceInstanceDocument(SourceTagSourceInstanceDocument sourceInstance)
        {
            return new TagSourceInstanceDocument
            {
                SourceType = sourceInstance.SourceType,
                SourceVersion = sourceInstance.SourceVersion,
                ParentSourceId = sourceInstance.ParentSourceId,
                Path = sourceInstance.Path,
                SourceData = JsonConvert.DeserializeObject<ExpandoObject>(sourceInstance.SourceData ?? string.Empty)
            };
        }

        private static TagCombinationListDto CreateTagSourceInstanceCacheDocument(SourceTagSourceInstanceCacheDocument sourceTagSourceInstanceCacheDocument, int mappedId)
        {
            if (sourceTagSourceInstanceCacheDocument == null)
            {
                return null;
            }

            return new TagCombinationListDto
            {
                TagSourceInstanceId = mappedId,
                CachedTagCombinations = sourceTagSourceInstanceCacheDocument.CachedTagCombinations
                    .Select(o => new TagCombinationDto(o.Tags, o.Notes))
                    .ToArray(),
                IsServerSource = sourceTagSourceInstanceCacheDocument.IsServerSource,
            };
        }
    }
}

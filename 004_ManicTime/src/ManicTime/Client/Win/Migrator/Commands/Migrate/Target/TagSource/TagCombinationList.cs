/*
 * Defines a tag-combination list record and its entries, and registers that record with a document
 * database so it can be stored. The TagCombinationListDatabase constructor must run before any
 * save, since it sets the store's name, unique key, attachment support and caching for
 * TagCombinationListDto. SaveTagCombinationListAsync then hands the record straight to the
 * database's create call. Entries expose their tags and notes only through getters after
 * construction, while every field of the list record stays settable.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.DocumentDb;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource
{
    public partial class TagCombinationListDto
    {
        private int _tagCombinationListId;
        private string _timestamp;
        private string _cacheTimestamp;
        private TagCombinationDto[] _tagCombinations;

        public int TagCombinationListId
        {
            get { return _tagCombinationListId; }
            set { _tagCombinationListId = value; }
        }

        public string Timestamp
        {
            get { return _timestamp; }
            set { _timestamp = value; }
        }

        public string CacheTimestamp
        {
            get { return _cacheTimestamp; }
            set { _cacheTimestamp = value; }
        }

        public TagCombinationDto[] TagCombinations
        {
            get { return _tagCombinations; }
            set { _tagCombinations = value; }
        }
    }

    public class TagCombinationDto
    {
        private readonly string[] _tags;
        private readonly string _notes;

        public string[] Tags
        {
            get { return _tags; }
        }

        public string Notes
        {
            get { return _notes; }
        }

        public TagCombinationDto(string[] tags, string notes)
        {
            _tags = tags;
            _notes = notes;
        }
    }

    public class TagCombinationListDatabase
    {
        private readonly DocumentDatabase _documentDatabase;

        public TagCombinationListDatabase(DocumentDatabase documentDatabase)
        {
            _documentDatabase = documentDatabase;

            // The list id becomes the document's unique key as a string, so id 42 gives key "42",
            // and Timestamp is the value the cache is tied to.
            _documentDatabase.Configure(DocumentConfiguration.Create<TagCombinationListDto>()
                .ForName("TagCombinations")
                .HasAnyAttachments()
                .WithUniqueKey(x => x.TagCombinationListId, x => x.ToString())
                .IsCachedBy(x => x.Timestamp, x => FileServerCacheManager.CalculateRevision(x))
                .NormalizeCacheValues((x, y) =>
                {
                    // When y is null, the null-conditional access sets CacheTimestamp to null
                    // instead of throwing.
                    x.CacheTimestamp = y?.RevisionId;
                    return x;
                }));
        }
        
        public async Task<TagCombinationListDto> SaveTagCombinationListAsync(TagCombinationListDto tagCombinationListDto, CancellationToken cancellationToken)
        {
            // ConfigureAwait(false) lets the continuation resume off the caller's synchronization
            // context, and the returned record is whatever the database's create call yields.
            return await _documentDatabase.CreateAsync(tagCombinationListDto, cancellationToken).ConfigureAwait(false);
        }
    }
}

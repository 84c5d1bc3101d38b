using System.Dynamic;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource
{
    public partial class TagSourceInstanceDocument
    {
        public string SourceType { get; set; }
        public string SourceVersion { get; set; }
        public int? ParentSourceId { get; set; }
        public string Path { get; set; }
        public ExpandoObject SourceData { get; set; }
    }

    public partial class TagCombinationListDto
    {
        public int TagSourceInstanceId { get; set; }
        public TagCombinationDto[] CachedTagCombinations { get; set; }
        public bool IsServerSource { get; set; }
    }

    /// <summary>The tag source that reads the tags of another client.</summary>
    public static class ManicTimeTagSource
    {
        public const string ClientId = "ManicTime";
    }

    /// <summary>The tag source that reads tags from the files of a folder.</summary>
    public static class SimpleFolderTagSource
    {
        public const string SourceType = "SimpleFolder";
    }

    public class CacheRevision
    {
        public string RevisionId { get; set; }
    }

    public static class FileServerCacheManager
    {
        /// <summary>The cache revision of a document is its timestamp.</summary>
        public static CacheRevision CalculateRevision(string timestamp)
        {
            return timestamp == null ? null : new CacheRevision { RevisionId = timestamp };
        }
    }
}

// Stand-in for the host's document type names.
namespace Finkit.ManicTime.Shared.DocumentTracking
{
    public static class DocumentTypes
    {
        public const string File = "File";

        public const string WebSite = "WebSite";
    }
}

/*
 * Maps the web-site and file document types between their full key, an abbreviated name and a hash
 * of that abbreviated name, in the same way as the computer-usage key tables. Static field
 * initializers set WebSites and Files before the static constructor body runs, so the tables built
 * there can use them. The public methods only read those tables or hash their argument.
 */
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Shared.DocumentTracking;
using Finkit.ManicTime.Shared.Helpers;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public class DocumentFolderKeys
    {
        private static readonly string WebSitesKey = DocumentTypes.WebSite;
        private static readonly string FilesKey = DocumentTypes.File;
        public static readonly string WebSites = WebSitesKey.AbbreviatedDocumentName();
        public static readonly string Files = FilesKey.AbbreviatedDocumentName();
        private static readonly Dictionary<string, string> unmappedKeyToDisplayKey;
        private static readonly Dictionary<string, string> displayKeyToUnmappedKey;
        /// <summary>
        /// Keyed by the hash of each abbreviated name, with the full document type as value.
        /// </summary>
        private static readonly Dictionary<string, string> hashMappedKeyToDisplayKey;

        public static string GetDisplayKeyFromKeyHash(string keyHash)
        {
            string key;
            // Returns null when the hash was not built from WebSites or Files.
            return hashMappedKeyToDisplayKey.TryGetValue(keyHash, out key) ? key : null;
        }

        public static string GetDisplayNameFromKeyHash(string keyHash)
        {
            var key = GetDisplayKeyFromKeyHash(keyHash);
            return key != null ? displayKeyToUnmappedKey.GetValueOrDefault(key) : null;
        }

        public static string GetKeyHashFromKey(string key)
        {
            return key.GetComputerUsageHash();
        }

        /// <summary>The number under which the source database keys the entity of this display key.</summary>
        public static int GetKeyHashFromDisplayKey(string displayKey)
        {
            // Only the first seven hex digits count, so the value fits an int and is never
            // negative; a hash shorter than seven characters throws.
            return System.Convert.ToInt32(displayKey.GetComputerUsageHash().Substring(0, 7), 16);
        }

        #region Static constructor

        static DocumentFolderKeys()
        {
            unmappedKeyToDisplayKey = new Dictionary<string, string>
                                      {
                                          { WebSites, WebSitesKey },
                                          { Files, FilesKey },
                                      };
            displayKeyToUnmappedKey = new Dictionary<string, string>
                                      {
                                          { WebSitesKey, WebSites },
                                          { FilesKey, Files },
                                      };
            hashMappedKeyToDisplayKey = unmappedKeyToDisplayKey.ToDictionary(h => h.Key.GetComputerUsageHash(), h => h.Value);
        }

        #endregion
    }
}

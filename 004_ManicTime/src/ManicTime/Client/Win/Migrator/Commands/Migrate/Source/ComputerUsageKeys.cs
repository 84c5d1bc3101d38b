/*
 * Maps four fixed computer-usage keys between their full form, an abbreviated form and a hash of
 * that abbreviated form. The static constructor derives the abbreviated names first and then
 * builds three lookup tables from them; the public methods only read those tables or hash their
 * argument.
 */
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Shared.Helpers;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public static class ComputerUsageKeys
    {
        private const string KeyPrefix = "ManicTime/";
        private const string ActiveKey = "ManicTime/Active";
        private const string AwayKey = "ManicTime/Away";
        private const string SessionLockedKey = "ManicTime/SessionLocked";
        private const string PowerOffKey = "ManicTime/PowerOff";
        public static readonly string Active;
        public static readonly string Away;
        public static readonly string SessionLocked;
        public static readonly string PowerOff;
        private static readonly Dictionary<string, string> unmappedKeyToDisplayKey;
        private static readonly Dictionary<string, string> displayKeyToUnmappedKey;
        /// <summary>
        /// Keyed by the hash of each abbreviated name, not of the full key, with the full key as
        /// value.
        /// </summary>
        private static readonly Dictionary<string, string> hashMappedKeyToDisplayKey;

        public static string GetDisplayKeyFromKeyHash(string keyHash)
        {
            string key;
            // On a miss TryGetValue leaves key null, so an unknown hash returns null.
            hashMappedKeyToDisplayKey.TryGetValue(keyHash, out key);
            return key;
        }

        public static string GetDisplayNameFromKeyHash(string keyHash)
        {
            var key = GetDisplayKeyFromKeyHash(keyHash);
            // Goes from hash to full key, then from full key back to its abbreviated name.
            return key != null ? displayKeyToUnmappedKey.GetValueOrDefault(key) : null;
        }

        public static string GetKeyHashFromKey(string key)
        {
            return key.GetComputerUsageHash();
        }

        /// <summary>The number under which the source database keys the entity of this display key.</summary>
        public static int GetKeyHashFromDisplayKey(string displayKey)
        {
            // Reads the first seven hash characters as hexadecimal, so the result stays between 0
            // and 268435455 and is never negative; e.g. a hash starting "00001a3" gives 419.
            return System.Convert.ToInt32(displayKey.GetComputerUsageHash().Substring(0, 7), 16);
        }

        #region Static constructor

        static ComputerUsageKeys()
        {
            // Must run before the dictionaries below, which use these names as keys and values.
            Active = ActiveKey.AbbreviatedName();
            Away = AwayKey.AbbreviatedName();
            SessionLocked = SessionLockedKey.AbbreviatedName();
            PowerOff = PowerOffKey.AbbreviatedName();
            // Collection initializers call Add, so two keys abbreviating to the same string would
            // throw from this constructor.
            unmappedKeyToDisplayKey = new Dictionary<string, string>
                                      {
                                          { Active, ActiveKey },
                                          { Away, AwayKey },
                                          { SessionLocked, SessionLockedKey },
                                          { PowerOff, PowerOffKey }
                                      };
            displayKeyToUnmappedKey = new Dictionary<string, string>
                                      {
                                          { ActiveKey, Active },
                                          { AwayKey, Away },
                                          { SessionLockedKey, SessionLocked },
                                          { PowerOffKey, PowerOff }
                                      };
            hashMappedKeyToDisplayKey = unmappedKeyToDisplayKey.ToDictionary(h => h.Key.GetComputerUsageHash(), h => h.Value);
        }

        #endregion
    }
}

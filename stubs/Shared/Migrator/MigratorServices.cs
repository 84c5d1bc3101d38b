// Stand-in for the host's shared pieces that the migrator names: device information, the timesheet
// option types, the two-way dictionary and the log.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Finkit.ManicTime.Shared.DeviceInformation
{
    public interface IDeviceInfoReader
    {
    }

    public class DeviceInfoReader : IDeviceInfoReader
    {
    }
}

namespace Finkit.ManicTime.Shared.TimeSheet
{
    public enum TotalType
    {
        None,
        Day,
        Week,
        Month
    }

    public enum RoundingOption
    {
        Nearest,
        Up,
        Down
    }
}

namespace Finkit.ManicTime.Shared
{
    public static class DictionaryExtensions
    {
        public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IDictionary<TKey, TValue> items)
        {
            foreach (var item in items)
                dictionary.Add(item.Key, item.Value);
        }
    }

    /// <summary>A dictionary that also finds the key of a value.</summary>
    public class BiDictionary<TFirst, TSecond> : IEnumerable<KeyValuePair<TFirst, TSecond>>
    {
        private readonly Dictionary<TFirst, TSecond> forward = new Dictionary<TFirst, TSecond>();
        private readonly Dictionary<TSecond, TFirst> reverse = new Dictionary<TSecond, TFirst>();

        public void Add(TFirst first, TSecond second)
        {
            forward.Add(first, second);
            reverse.Add(second, first);
        }

        public TSecond this[TFirst first] => forward[first];

        public TFirst GetByValue(TSecond second) => reverse[second];

        public IEnumerator<KeyValuePair<TFirst, TSecond>> GetEnumerator() => forward.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Finkit.ManicTime.Shared.Logging
{
    /// <summary>Stand-in for the host's log: writes to the standard error stream.</summary>
    public static class Log
    {
        public static void Error(string message)
        {
            Console.Error.WriteLine("ERROR " + message);
        }

        public static void Error(Exception exception)
        {
            Console.Error.WriteLine("ERROR " + exception);
        }
    }
}

namespace Finkit.ManicTime.Shared.Helpers
{
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>Stand-in for the host's string and enumerable helpers.</summary>
    public static class MigratorHelpers
    {
        /// <summary>The last part of a "Prefix/Name" key.</summary>
        public static string AbbreviatedName(this string key) => key.Substring(key.LastIndexOf('/') + 1);

        public static string AbbreviatedDocumentName(this string key) => key.AbbreviatedName();

        public static string GetComputerUsageHash(this string key)
        {
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(key))).Replace("-", "");
        }

        public static IEnumerable<T[]> Batch<T>(this IEnumerable<T> items, int size)
        {
            var batch = new List<T>(size);
            foreach (var item in items)
            {
                batch.Add(item);
                if (batch.Count == size)
                {
                    yield return batch.ToArray();
                    batch.Clear();
                }
            }
            if (batch.Count > 0)
                yield return batch.ToArray();
        }
    }
}

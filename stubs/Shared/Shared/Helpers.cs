// Stand-in for the host's helpers.
using System;
using System.Collections.Generic;

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class CollectionExtensions
    {
        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            return dictionary.TryGetValue(key, out var value) ? value : default(TValue);
        }

        public static void Each<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }

    public static class UrlHelper
    {
        /// <summary>The address in a browser's url text; one without a scheme is taken as http.</summary>
        public static Uri ExtractUrl(string url)
        {
            url = url.Trim();
            return new Uri(url.Contains("://") ? url : "http://" + url);
        }
    }
}

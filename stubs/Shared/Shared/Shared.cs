// Stand-in for the host's shared helpers: paths, logging extensions and a small LRU cache.
using System;
using System.Collections.Generic;
using System.IO;
using Finkit.ManicTime.Shared.Logging;

namespace Finkit.ManicTime.Shared
{
    public static class PathValidator
    {
        public static bool FileExists(string path)
        {
            return !string.IsNullOrWhiteSpace(path) && File.Exists(path);
        }
    }

    public static class TitleParser
    {
        /// <summary>The folder of a file path, or null when it has none.</summary>
        public static string GetDirectory(string path)
        {
            var directory = Path.GetDirectoryName(path);
            return string.IsNullOrEmpty(directory) ? null : directory;
        }
    }

    public static class ExceptionLoggingExtensions
    {
        public static void LogForDebug(this Exception exception)
        {
            ApplicationLog.WriteError(exception);
        }
    }

    /// <summary>Keeps at most capacity values, each for at most timeToLive; the least recently used goes first.</summary>
    public class LruCache<TKey, TValue>
    {
        private readonly int _capacity;
        private readonly TimeSpan _timeToLive;
        private readonly Dictionary<TKey, LinkedListNode<(TKey key, TValue value, DateTime added)>> _nodes;
        private readonly LinkedList<(TKey key, TValue value, DateTime added)> _order = new LinkedList<(TKey key, TValue value, DateTime added)>();

        public LruCache(int capacity, TimeSpan timeToLive, IEqualityComparer<TKey> comparer, Action<TKey, TValue> onRemoved)
        {
            _capacity = capacity;
            _timeToLive = timeToLive;
            _nodes = new Dictionary<TKey, LinkedListNode<(TKey key, TValue value, DateTime added)>>(comparer ?? EqualityComparer<TKey>.Default);
        }

        public TValue Get(TKey key)
        {
            if (!_nodes.TryGetValue(key, out var node))
                return default(TValue);
            _order.Remove(node);
            if (DateTime.UtcNow - node.Value.added > _timeToLive)
            {
                _nodes.Remove(key);
                return default(TValue);
            }
            _order.AddFirst(node);
            return node.Value.value;
        }
    }
}

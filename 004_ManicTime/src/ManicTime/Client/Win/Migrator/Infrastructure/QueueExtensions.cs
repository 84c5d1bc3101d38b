/*
 * Lazily removes up to count items from the front of a queue, and stops early once the queue is
 * empty. Nothing is dequeued until the result is enumerated.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace ManicTime.Client.Win.Migrator.Infrastructure
{
    public static class QueueExtensions
    {
        public static IEnumerable<T> DequeueRange<T>(this Queue<T> queue, int count)
        {
            for (var i = 0; i < count && queue.Count > 0; ++i)
                yield return queue.Dequeue();
        }

        public static IEnumerable<T> DequeueRange<T>(this ConcurrentQueue<T> queue, int count)
        {
            for (var i = 0; i < count; ++i)
            {
                // A failed TryDequeue ends the enumeration, so fewer than count items come back if
                // the queue empties.
                if (queue.TryDequeue(out var result))
                    yield return result;
                else
                    yield break;
            }
        }
    }
}

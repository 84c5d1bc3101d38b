/*
 * Copies a file asynchronously, reporting progress and honouring cancellation. CopyAsync opens the
 * source and destination files and passes the two streams to the CopyToAsync extension. That
 * extension moves the data in 4096-byte chunks and reports the running byte total after each
 * write.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace ManicTime.Client.Win.Migrator.Infrastructure
{
    public static class FileHelper
    {
        public static async Task CopyAsync(string sourceFileName, string destinationFileName, bool overwrite, Action<long> progress, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // FileShare.ReadWrite lets the source open even while another handle has it open for
            // reading or writing.
            using (var source = File.Open(sourceFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Without overwrite, FileMode.CreateNew throws if the destination already exists.
                using (var destination = File.Open(destinationFileName, overwrite ? FileMode.Create : FileMode.CreateNew))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    await source.CopyToAsync(destination, progress, cancellationToken);
                }
            }
        }

        public static async Task CopyToAsync(this Stream source, Stream destination, Action<long> progress, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var buffer = new byte[0x1000];
            int count;
            long total = 0;
            while ((count = await source.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false)) > 0)
            {
                await destination.WriteAsync(buffer, 0, count, cancellationToken).ConfigureAwait(false);

                total += count;
                // The reported value is cumulative, not per chunk: a 5000-byte file reports 4096
                // and then 5000.
                progress?.Invoke(total);
            }
        }
    }
}

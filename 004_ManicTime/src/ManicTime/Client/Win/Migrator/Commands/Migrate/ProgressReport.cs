/*
 * Merges the progress of several steps into one percentage that is written to the console. Each
 * GetReporter call adds a segment worth up to totalPct and returns a callback. Each call to that
 * callback updates the segment's share, sums every segment's share, rounds the sum with
 * Convert.ToInt32, and prints it only if it differs from the last printed value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate
{
    public class ProgressReport
    {
        public Action<long> GetReporter(long totalValue,
                                        double totalPct)
        {
            var progressSegment = new ProgressSegment();
            progressSegments.Add(progressSegment);

            return currentValue =>
                   {
                       // The current value is clamped to 0..totalValue and scaled to totalPct, so
                       // totalValue 200, totalPct 40 and currentValue 50 give a share of 10. A
                       // zero total counts the segment as fully done.
                       progressSegment.Share = totalValue == 0 ? totalPct : Math.Max(Math.Min(currentValue, totalValue), 0) * totalPct / totalValue;
                       RaiseProgressChanged(Convert.ToInt32(progressSegments.Sum(x => x.Share)));
                   };
        }

        public void ReportCompleted()
        {
            RaiseProgressChanged(100);
        }

        private int valueReported;

        private void RaiseProgressChanged(int percent)
        {
            if (valueReported == percent)
            {
                return;
            }

            valueReported = percent;
            Console.WriteLine(percent.ToInvariantString());
        }

        private readonly List<ProgressSegment> progressSegments = new List<ProgressSegment>();

        internal class ProgressSegment
        {
            public double Share { get; set; }
        }
    }
}

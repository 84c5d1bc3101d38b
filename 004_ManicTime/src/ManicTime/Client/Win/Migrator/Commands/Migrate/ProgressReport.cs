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
            var progressTransferDouble = new ProgressSegment();
            progressTransferValues.Add(progressTransferDouble);

            return currentValue =>
                   {
                       progressTransferDouble.Share = totalValue == 0 ? totalPct : Math.Max(Math.Min(currentValue, totalValue), 0) * totalPct / totalValue;
                       RaiseProgressChanged(Convert.ToInt32(progressTransferValues.Sum(x => x.Share)));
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

        private readonly List<ProgressSegment> progressTransferValues = new List<ProgressSegment>();

        internal class ProgressSegment
        {
            public double Share { get; set; }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Finkit.ManicTime.Shared.Logging;

namespace ManicTime.Client.Win.Migrator
{
    /// <summary>A named part of the run: logged with its properties when it ends, with the time it took.</summary>
    public sealed class OperationScope : IDisposable
    {
        private readonly string name;
        private readonly IDictionary<string, object> properties;
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();

        private OperationScope(string name, IDictionary<string, object> properties)
        {
            this.name = name;
            this.properties = properties;
        }

        public static OperationScope Start(string name, IDictionary<string, object> properties)
        {
            return new OperationScope(name, properties);
        }

        public void Dispose()
        {
            var values = properties == null ? "" : " " + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value));
            ApplicationLog.WriteInfo($"{name}{values}: {stopwatch.ElapsedMilliseconds} ms");
        }
    }
}

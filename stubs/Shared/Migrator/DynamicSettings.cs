// Stand-in for the host's dynamic settings: an immutable set of named values, and the sources that hold them.
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Finkit.ManicTime.Shared
{
    public sealed class DynamicSettings
    {
        private readonly Dictionary<string, object> _values;

        public DynamicSettings()
            : this(new Dictionary<string, object>())
        {
        }

        private DynamicSettings(Dictionary<string, object> values)
        {
            _values = values;
        }

        public IReadOnlyDictionary<string, object> Values => _values;

        public object this[string name] => _values.TryGetValue(name, out var value) ? value : null;

        /// <summary>A copy with the value set.</summary>
        public DynamicSettings Set(string name, object value)
        {
            return new DynamicSettings(new Dictionary<string, object>(_values) { [name] = value });
        }
    }

    public interface IDynamicSettingsSourceUpdater
    {
        Task UpdateAsync(DynamicSettings settings, CancellationToken cancellationToken);
    }

    public class MemorySettingsSource
    {
        public MemorySettingsSource(DynamicSettings settings)
        {
            Settings = settings;
        }

        public DynamicSettings Settings { get; protected set; }
    }
}

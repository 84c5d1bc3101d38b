/*
 * Keeps the migrator's dynamic settings in memory and lets them be replaced wholesale: the
 * constructor seeds the base MemorySettingsSource, and UpdateAsync swaps Settings at once and
 * returns a task that has already completed.
 */
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;

namespace ManicTime.Client.Win.Migrator
{
    public class MigratorSettingsSourceSource : MemorySettingsSource, IDynamicSettingsSourceUpdater
    {
        public MigratorSettingsSourceSource(DynamicSettings settings)
            : base(settings)
        {

        }

        public Task UpdateAsync(DynamicSettings settings, CancellationToken cancellationToken)
        {
            Settings = settings;
            return Task.FromResult(true);
        }
    }
}

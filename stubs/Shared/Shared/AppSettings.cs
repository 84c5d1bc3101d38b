// Stand-in for the host's global app settings: a plain key/value store with snapshots and change subscriptions.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Finkit.ManicTime.Shared.AppSettings
{
    public interface IGlobalAppSettingsSnapshot
    {
        IReadOnlyDictionary<string, object> Values { get; }

        object this[string key] { get; }
    }

    public class GlobalAppSettingsSnapshot : IGlobalAppSettingsSnapshot
    {
        public GlobalAppSettingsSnapshot(IDictionary<string, object> values)
        {
            Values = new Dictionary<string, object>(values);
        }

        public IReadOnlyDictionary<string, object> Values { get; }

        public object this[string key] => Values.TryGetValue(key, out var value) ? value : null;
    }

    public class GlobalAppSettings
    {
        private readonly Dictionary<string, object> _values;
        private event Action<IGlobalAppSettingsSnapshot> Changed;

        public GlobalAppSettings(IDictionary<string, object> values)
        {
            _values = new Dictionary<string, object>(values);
        }

        public IGlobalAppSettingsSnapshot Snapshot => new GlobalAppSettingsSnapshot(_values);

        public void Set(string key, object value)
        {
            _values[key] = value;
            Changed?.Invoke(Snapshot);
        }

        /// <summary>Collects changes; SaveAsync applies them all at once.</summary>
        public Task<Updater> GetUpdaterAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult(new Updater(this));
        }

        public sealed class Updater : IDisposable
        {
            private readonly GlobalAppSettings _settings;
            private readonly Dictionary<string, object> _changes = new Dictionary<string, object>();

            internal Updater(GlobalAppSettings settings) => _settings = settings;

            public void Set(string key, object value) => _changes[key] = value;

            public Task SaveAsync(CancellationToken cancellationToken)
            {
                foreach (var change in _changes)
                    _settings._values[change.Key] = change.Value;
                _changes.Clear();
                _settings.Changed?.Invoke(_settings.Snapshot);
                return Task.CompletedTask;
            }

            public void Dispose()
            {
            }
        }

        /// <summary>Calls the handler on each change; a handler that throws does not stop the others. Disposing ends it.</summary>
        public IDisposable SafeSubscribe(Action<IGlobalAppSettingsSnapshot> handler)
        {
            Action<IGlobalAppSettingsSnapshot> safe = snapshot =>
            {
                try { handler(snapshot); }
                catch (Exception exception) { exception.LogForDebug(); }
            };
            Changed += safe;
            return new Subscription(() => Changed -= safe);
        }

        private class Subscription : IDisposable
        {
            private readonly Action _end;

            public Subscription(Action end) => _end = end;

            public void Dispose() => _end();
        }
    }

    public static class GlobalAppSettingsSnapshotExtensions
    {
        public static string GetDataDirectory(this IGlobalAppSettingsSnapshot snapshot) => (string)snapshot["DataDirectory"];

        public static string GetTempDirectory(this IGlobalAppSettingsSnapshot snapshot) => (string)snapshot["TempDirectory"];

        public static T Get<T>(this IGlobalAppSettingsSnapshot snapshot, string key)
        {
            var value = snapshot[key];
            return value == null ? default(T) : (T)value;
        }
    }

    public static class SettingValueReader
    {
        public static string GetString(IReadOnlyDictionary<string, object> values, string key)
        {
            return values.TryGetValue(key, out var value) ? value?.ToString() : null;
        }
    }

    public static class AppSettingsKeyMap
    {
        public static class Global
        {
            public const string CustomTitleFile = "CustomTitleFile";

            public const string UseJumpListRecentFile = "UseJumpListRecentFile";
        }
    }
}

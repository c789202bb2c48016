/*
 * Declares the application's configuration state: a current config file inside a config folder,
 * the list of available configs, and events when either changes. Components register state getters
 * under string keys for either the config or the cache. They can subscribe to or load values by
 * key, check for changes, and save the whole config or single keys, to a file name or a full path.
 * The Hold overloads return disposables. Migrations are registered as MigrationDelegate callbacks,
 * which receive the version being migrated from and the config file name and return a bool.
 */
using FanControl.Domain.Interfaces;
using System.Collections.Generic;

namespace FanControl.Domain
{
    public interface IApplicationState
    {
        string CurrentConfigFileName { get; }
        string ConfigFolder { get; }

        event System.Action<IEnumerable<string>> AvailableConfigsChanged;
        event System.Action<string> CurrentConfigFileNameChanged;

        IReadOnlyCollection<string> GetAvailableConfigs();
        void Delete(string config);

        bool Load(string fileName);
        bool LoadFromPath(string filePath);
        bool Reload();
        bool HasChanged(out bool isNew);
        bool HasChanged(string key, out bool isNew);

        System.IDisposable SubscribeToCurrentConfig<T>(string key, System.Action<T> action);

        System.IDisposable RegisterToConfig(string key, System.Func<object> getState);
        System.IDisposable RegisterToCache(string key, System.Func<object> getState);

        bool TryLoadFromCurrentConfig<T>(string key, out T state);
        bool TryLoadFromCache<T>(string key, out T state);

        System.IDisposable Hold();
        System.IDisposable Hold<T, TRestore>(T item, System.Action<TRestore> restore) where T : TRestore;
        System.IDisposable Hold<TConfig>(IConfigurable<TConfig> configurable) where TConfig : class;

        void CreateNewConfig(string fileName);

        bool SaveAllConfig(string fileName = null);
        bool SaveConfigToPath(string fullPath);
        bool SavePartialConfig(string key, string fileName = null);
        bool OverrideAndSavePartialConfig(string key, object value, string fileName = null);

        bool SaveCache();
        bool SavePartialCache(string key, object value);

        bool TryLoadFromFile<T>(string fileName, string key, out T result);

        void RegisterMigration(MigrationDelegate migration);

        bool ChangeConfigFolder(string folderPath);
    }

    public delegate bool MigrationDelegate(int fromVersion, string configFileName);
}

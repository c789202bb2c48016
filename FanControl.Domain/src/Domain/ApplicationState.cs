using FanControl.Domain.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace FanControl.Domain
{
	public class ApplicationState : IApplicationState
	{
		// Legacy Flat Design, config and cache are in the root folder
		private static readonly string LEGACY_ROOT_FOLDER = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));

		// New "Tab" Design, default config folder is where JSONs and cache folder live
		private static readonly string DEFAULT_CONFIG_FOLDER = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Configurations");

		private const string CACHE_FILE = "CACHE";
		private const string CACHE_KEY = "CurrentConfigFileName";
		private const string CONFIG_FOLDER_CACHE_KEY = "CustomConfigFolder";
		private const string VERSION_KEY = "__VERSION__";

		private readonly string _cacheFolder;
		private readonly string _defaultApplicationStateFileName;
		private readonly JsonSerializerSettings _jsonSerializerSettings;
		private readonly JsonSerializer _jsonSerializer;
		private readonly ILogger _logger;

		private readonly List<(string Key, Action<Dictionary<string, object>> Action)> _applicationStateSubscriptions = new List<(string, Action<Dictionary<string, object>>)>();
		private readonly Dictionary<string, Func<object>> _saveRegistrations = new Dictionary<string, Func<object>>();
		private readonly Dictionary<string, Func<object>> _cacheRegistrations = new Dictionary<string, Func<object>>();
		private readonly List<MigrationDelegate> _migrations = new List<MigrationDelegate>();

		public ApplicationState(string defaultApplicationStateFileName, JsonSerializerSettings serializerSettings, ILogger logger, string version)
		{
			_defaultApplicationStateFileName = defaultApplicationStateFileName;
			_jsonSerializerSettings = serializerSettings;
			_jsonSerializer = JsonSerializer.Create(_jsonSerializerSettings);
			_logger = logger;

			// First, register the default folder as cache folder
			// It s because we are not sure where the CacheFolder is yet
			// nor is the ConfigFolder in which we want to search the CurrentConfigFileName
			_cacheFolder = DEFAULT_CONFIG_FOLDER;

			// The running version is written into every saved config so migrations can tell which
			// version produced a file.
			RegisterToConfig(VERSION_KEY, () => version);

			RegisterToCache(CACHE_KEY, () => CurrentConfigFileName);

			// The cached folder is stored as a full path so it still resolves when the working
			// directory changes.
			RegisterToCache(CONFIG_FOLDER_CACHE_KEY, () => Path.GetFullPath(ConfigFolder));

			// Then, we try to load the last used folder into memory
			ConfigFolder = TryLoadFromCache(CONFIG_FOLDER_CACHE_KEY, out string cachedFolder) && Directory.Exists(cachedFolder)
				? cachedFolder
				: DEFAULT_CONFIG_FOLDER;

			// We don't want to have edge cases where folder doesn't exist without even exporting a single state
			if (!Directory.Exists(ConfigFolder))
			{
				Directory.CreateDirectory(ConfigFolder);
			}

			// We try to load from Cache the last used file name into memory
			// Important: We first need to initialize a valid ConfigFolder
			// As we don't want to look for the JSON file name into the wrong folder
			CurrentConfigFileName = TryLoadFromCache(CACHE_KEY, out string cachedFileName) && File.Exists(Path.Combine(ConfigFolder, cachedFileName))
				? cachedFileName
				: _defaultApplicationStateFileName;
		}

		public string ConfigFolder { get; private set; }
		public string CurrentConfigFileName { get; private set; }

		public event Action<string> CurrentConfigFileNameChanged;
		public event Action<IEnumerable<string>> AvailableConfigsChanged;

		public IReadOnlyCollection<string> GetAvailableConfigs()
		{
			var directory = new DirectoryInfo(ConfigFolder);
			string[] systemJsonFiles = {"FanControl.deps.json", "FanControl.runtimeconfig.json", "FanControl.Service.runtimeconfig.json"};
			// Only top-level JSON files count, minus runtime files that may share the folder; the
			// list is sorted by name.
			var files = directory.GetFiles("*.json", SearchOption.TopDirectoryOnly).Select((f) => f.Name).Except(systemJsonFiles).Select(s => s).ToList();
			return files.OrderBy(s => s).ToList();
		}

		/// <summary> Given a valid state name, deletes it and triggers an event to inform others that the available configs changed.
		/// /// </summary> <param name="config">A state name.</param>
		public void Delete(string config)
		{
			string filePath = Path.Combine(ConfigFolder, config);

			if (File.Exists(filePath))
				File.Delete(filePath);

			// The event fires even when no file was deleted.
			AvailableConfigsChanged?.Invoke(GetAvailableConfigs());
		}

		/// <summary>
		/// The handler runs at once with the current file's content, if it can be read, and again
		/// on every later load of its key or of all keys; a missing or unreadable value yields the
		/// type's default.
		/// </summary>
		public IDisposable SubscribeToCurrentConfig<T>(string key, Action<T> action)
		{
			(string, Action<Dictionary<string, object>>) item = (key, (state) =>
			{
				T value = TryLoadApplicationState(state, key, out T fromState)
				? fromState
				: GetDefaultValue<T>();

				action(value);
			});

			_applicationStateSubscriptions.Add(item);

			if (TryReadStateFromCurrentFolder(CurrentConfigFileName, out Dictionary<string, object> savedConfig))
			{
				item.Item2(savedConfig);
			}

			// Disposing removes this exact tuple, so subscribing twice with the same key keeps
			// both handlers independent.
			return new Disposable(() => _applicationStateSubscriptions.Remove(item));
		}

		public IDisposable RegisterToConfig(string key, Func<object> getState)
		{
			// A key can be registered only once; a second registration throws until the first is
			// disposed.
			_saveRegistrations.Add(key, getState);
			return new Disposable(() => _saveRegistrations.Remove(key));
		}

		public IDisposable RegisterToCache(string key, Func<object> getState)
		{
			_cacheRegistrations.Add(key, getState);
			return new Disposable(() => _cacheRegistrations.Remove(key));
		}

		/// <summary> Compares the state files of our current config with the one we currently have. </summary>
		/// <param name="isNew">Set to true, if the config file was not found in the system.</param>
		/// <returns>Returns true, if the two states differ from one another.</returns>
		public bool HasChanged(out bool isNew)
		{
			string filePath = Path.Combine(ConfigFolder, CurrentConfigFileName);

			isNew = !File.Exists(filePath);

			try
			{
				Dictionary<string, object> stateDictionary = GetApplicationStateDictionary();

				// A missing file compares as an empty object, so any registered key makes the
				// state count as changed.
				string stateFile = isNew ? "{}" : File.ReadAllText(filePath);

				JObject temporaryConfig = JObject.Parse(JsonConvert.SerializeObject(stateDictionary, _jsonSerializerSettings));

				JObject savedConfig = JObject.Parse(stateFile);

				// The version key is dropped from both sides so a file written by another version
				// does not count as changed.
				temporaryConfig.Remove(VERSION_KEY);
				savedConfig.Remove(VERSION_KEY);

				return !JToken.DeepEquals(temporaryConfig, savedConfig);
			}
			catch (Exception ex)
			{
				_logger.Log(ex, $"{nameof(HasChanged)}");
				// Any read or parse failure is reported as unchanged, which keeps callers from
				// reloading or prompting on a broken file.
				return false;
			}
		}

		/// <summary> Compares the current key considering the state files </summary>
		/// <returns>Returns true, if the key is not found or is different in both states.</returns>
		public bool HasChanged(string key, out bool isNew)
		{
			string filePath = Path.Combine(ConfigFolder, CurrentConfigFileName);

			isNew = !File.Exists(filePath);

			try
			{
				Dictionary<string, object> stateDictionary = GetApplicationStateDictionary();

				string stateFile = isNew ? "{}" : File.ReadAllText(filePath);

				// An unregistered key compares as an empty object; a registered value that is not
				// a JSON object makes the parse throw, which is logged and reported as unchanged.
				JObject temporaryConfig = stateDictionary.ContainsKey(key)
				? JObject.Parse(JsonConvert.SerializeObject(stateDictionary[key], _jsonSerializerSettings))
				: new JObject();

				// A key missing from the file counts as changed even if the in-memory value is
				// empty.
				if (JObject.Parse(stateFile).TryGetValue(key, out JToken savedConfig))
				{
					return !JToken.DeepEquals(temporaryConfig, savedConfig);
				}
				else
				{
					return true;
				}
			}
			catch (Exception ex)
			{
				_logger.Log(ex, $"{nameof(HasChanged)}");
				return false;
			}
		}

		public void CreateNewConfig(string fileName)
		{
			var actualFileName = PadWithJsonExtension(fileName);
			var filePath = Path.Combine(ConfigFolder, actualFileName);
			// Every registered key starts as an empty object so the file exists and lists all keys
			// before the full save fills in values.
			var newConfigState = _saveRegistrations.ToDictionary(r => r.Key, r => new object());

			File.WriteAllText(filePath, JsonConvert.SerializeObject(newConfigState, _jsonSerializerSettings));

			// Loading first makes the new file current, so the following save writes into it.
			LoadApplicationState(actualFileName);
			SaveAllConfig();
		}

		/// <summary> Takes the current configuration state and serializes it, writes it to the state file and raises an event.
		/// /// </summary> <param name="fileName">The name of the file. (Optional)</param> <returns>Returns a boolean, to inform whether</returns>
		public bool SaveAllConfig(string fileName = null)
		{
			// A null name falls back to the current file, then the default name, and a missing
			// .json extension is appended.
			string actualFileName = PadWithJsonExtension(fileName) ?? CurrentConfigFileName ?? _defaultApplicationStateFileName;

			try
			{
				Dictionary<string, object> stateDictionary = GetApplicationStateDictionary();

				File.WriteAllText(Path.Combine(ConfigFolder, actualFileName), JsonConvert.SerializeObject(stateDictionary, _jsonSerializerSettings));

				// Reloading right after writing makes the saved file current and notifies
				// subscribers when it differs.
				if (Load(actualFileName))
				{
					AvailableConfigsChanged?.Invoke(GetAvailableConfigs());
					return true;
				}

				return false;
			}
			catch (Exception ex)
			{
				_logger.Log(ex, $"{nameof(SaveAllConfig)}");
				return false;
			}
		}

		public bool SaveConfigToPath(string fullPath)
		{
			if (string.IsNullOrEmpty(fullPath))
				return false;

			var directory = Path.GetDirectoryName(fullPath);
			var fileName = Path.GetFileName(fullPath);

			// A path into another folder switches the config folder first; if that fails nothing
			// is saved.
			if (!string.IsNullOrEmpty(directory) && !string.Equals(directory, ConfigFolder, StringComparison.OrdinalIgnoreCase))
			{
				if (!ChangeConfigFolder(directory))
					return false;
			}

			return SaveAllConfig(fileName);
		}

		/// <summary> Saves a specific key or all the keys to the configuration.
		/// </summary> <param name="key">The key to be saved.</param> <param name="value">The value to be assigned to the key at saving.</param>
		/// <param name="fileName">The name of the file. (Optional)</param> <returns>Returns a boolean, to inform whether the process was successful.</returns>
		private bool SavePartialConfigInternal(string key, object value = null, string fileName = null)
		{
			var actualFileName = PadWithJsonExtension(fileName) ?? CurrentConfigFileName ?? _defaultApplicationStateFileName;

			try
			{
				Dictionary<string, object> stateDictionary = GetApplicationStateDictionary();

				if (value != null)
				{
					// A null value means save the registered value for the key; only a non-null
					// value overrides it.
					stateDictionary[key] = value;
				}

				var filePath = Path.Combine(ConfigFolder, actualFileName);

				// The merge base is read from the current file, not the target, so saving one key
				// to another file copies the current file's other keys into it.
				if (TryReadStateFromCurrentFolder(CurrentConfigFileName ?? _defaultApplicationStateFileName, out Dictionary<string, object> savedConfig))
				{
					// All keys on disk are kept except the one being saved, which takes its
					// in-memory value; other unsaved in-memory changes are not written.
					Dictionary<string, object> newStateDictionary = savedConfig.Where(x => x.Key != key).ToDictionary(x => x.Key, x => x.Value);
					newStateDictionary[key] = stateDictionary[key];

					File.WriteAllText(filePath, JsonConvert.SerializeObject(newStateDictionary, _jsonSerializerSettings));

				}
				else
				{
					File.WriteAllText(filePath, JsonConvert.SerializeObject(stateDictionary, _jsonSerializerSettings));
				}

				// Only subscribers of this key are notified after a partial save, and only when
				// the file on disk now differs from memory or a different file became current.
				if (LoadInternal(actualFileName, key))
				{
					AvailableConfigsChanged?.Invoke(GetAvailableConfigs());
					return true;
				}

				return false;
			}
			catch (Exception ex)
			{
				_logger.Log(ex, $"{nameof(SavePartialConfigInternal)}");
				return false;
			}
		}

		public bool SavePartialConfig(string key, string fileName = null)
		{
			return SavePartialConfigInternal(key, null, fileName);
		}

		public bool OverrideAndSavePartialConfig(string key, object value, string fileName = null)
		{
			return SavePartialConfigInternal(key, value, fileName);
		}

		public bool Reload()
		{
			return LoadApplicationState();
		}

		public bool SaveCache()
		{
			try
			{
				var cacheDictionary = GetCacheStateDictionary();

				// With no cache registrations nothing is written, and false is returned.
				if (cacheDictionary.Any())
				{
					File.WriteAllText(Path.Combine(_cacheFolder, CACHE_FILE), JsonConvert.SerializeObject(cacheDictionary, _jsonSerializerSettings));
					return true;
				}
			}
			catch (Exception ex) { _logger.Log(ex, $"{nameof(SaveCache)}"); }

			return false;
		}

		public bool SavePartialCache(string key, object value)
		{
			try
			{
				var filePath = Path.Combine(_cacheFolder, CACHE_FILE);
				var cacheDictionary = new Dictionary<string, object>();

				if (File.Exists(filePath))
				{
					// Existing cache entries are kept and only the given key is replaced; a
					// missing or empty file starts a new cache.
					cacheDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(filePath), _jsonSerializerSettings)
						?? new Dictionary<string, object>();
				}

				cacheDictionary[key] = value;
				File.WriteAllText(filePath, JsonConvert.SerializeObject(cacheDictionary, _jsonSerializerSettings));
				return true;
			}
			catch (Exception ex) { _logger.Log(ex, $"{nameof(SavePartialCache)}"); }

			return false;
		}

		/// <summary> Checks if the file exists and has changed before loading it.
		/// /// </summary> <param name="fileName">The name of the file to be loaded.</param> <returns>Returns a boolean, to inform whether
		/// the load process task place successfully.</returns>
		public bool Load(string fileName)
		{
			return LoadInternal(fileName);
		}

		public bool LoadFromPath(string filePath)
		{
			var directory = Path.GetDirectoryName(filePath);
			var fileName = Path.GetFileName(filePath);

			if (!string.IsNullOrEmpty(directory))
			{
				// Switching folder persists it to the cache before the file is loaded, so a failed
				// load still leaves the folder switched.
				return ChangeConfigFolder(directory) && LoadInternal(fileName);
			}
			else
			{
				return LoadInternal(filePath);
			}
		}

		/// <summary> Checks if the file exists and has changed before loading it.
		/// /// </summary> <param name="fileName">The name of the file to be loaded.</param> <returns>Returns a boolean, to inform whether
		/// the load process task place successfully.</returns>
		private bool LoadInternal(string fileName, string key = null)
		{
			var filePath = Path.Combine(ConfigFolder, fileName);

			// A file other than the current one always loads; the current file loads again only
			// when the in-memory state differs from disk, so an unchanged save does not re-notify
			// subscribers.
			if (File.Exists(filePath) && (fileName != CurrentConfigFileName || (key != null ? HasChanged(key, out _) : HasChanged(out _))))
			{
				return LoadApplicationState(fileName, key);
			}

			// Returns true when the file exists even if nothing was loaded because it was current
			// and unchanged.
			return File.Exists(filePath);
		}

		public IDisposable Hold()
		{
			// The snapshot is taken now as JSON, so later changes to the live objects do not alter
			// what is restored.
			Dictionary<string, object> stateDictionary = GetApplicationStateDictionary();

			string serialized = JsonConvert.SerializeObject(stateDictionary, _jsonSerializerSettings);

			return new Disposable(() =>
			{
				Dictionary<string, object> state = JsonConvert.DeserializeObject<Dictionary<string, object>>(serialized, _jsonSerializerSettings)
				?? new Dictionary<string, object>();

				// Restoring pushes the snapshot to every subscriber but writes nothing to disk.
				LoadAllApplicationState(state);
			});
		}

		public IDisposable Hold<T, TSerialized>(T item, Action<TSerialized> action) where T : TSerialized
		{
			// The item is serialized at once, so restoring hands the action a fresh copy rather
			// than the original reference.
			string serialized = JsonConvert.SerializeObject(item, _jsonSerializerSettings);

			return new Disposable(() => action(JsonConvert.DeserializeObject<TSerialized>(serialized, _jsonSerializerSettings)));
		}

		public IDisposable Hold<TConfig>(IConfigurable<TConfig> configurable) where TConfig : class
		{
			string serialized = JsonConvert.SerializeObject(configurable.Config, _jsonSerializerSettings);

			return new Disposable(() =>
			{
				TConfig config = JsonConvert.DeserializeObject<TConfig>(serialized, _jsonSerializerSettings);

				configurable.UpdateConfig(config);
			});
		}

		public bool TryLoadFromFile<T>(string fileName, string key, out T result)
		{
			result = default;

			if (TryReadState(fileName, out Dictionary<string, object> stateDictionary))
			{
				if (TryLoadApplicationState(stateDictionary, key, out result))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary> Checks if the current state has the key and attempts to deserialize it's associated value.
		/// /// </summary> <typeparam name="T">The type of the value to be returned.</typeparam>
		/// <param name="key">The key to look for.</param> <param name="state">If successful, the state associated with the key.
		/// Otherwise, the default value of the given type.</param> <returns>Returns a boolean, to inform whether the process was successful.</returns>
		public bool TryLoadFromCurrentConfig<T>(string key, out T state)
		{
			state = default;

			return TryReadStateFromCurrentFolder(CurrentConfigFileName, out Dictionary<string, object> stateDictionary)
				&& TryLoadApplicationState(stateDictionary, key, out state);
		}

		/// <summary> Reads the cache file, looks for the given key and attempts to deserialize it's associated value.
		/// </summary> <typeparam name="T">The type of the value to be returned.</typeparam>
		/// <param name="key">The key to look for.</param> <param name="state">If successful, the state associated with the key.
		/// Otherwise, the default value of the given type.</param> <returns>Returns a boolean, to inform whether the process was successful.</returns>
		public bool TryLoadFromCache<T>(string key, out T state)
		{
			state = default;
			return TryReadState(Path.Combine(_cacheFolder, CACHE_FILE), out Dictionary<string, object> stateDictionary)
				&& TryLoadApplicationState(stateDictionary, key, out state);
		}

		/// <summary> Checks if the given JSON file exists and changes its content into our program state, also updates the current config file name.
		/// /// </summary> <param name="fileName">The name of the file to read the state from. Defaults to
		/// current user's state when null.</param> <returns>Return a boolean, to inform that the load process was successful.</returns>
		private bool LoadApplicationState(string fileName = null, string key = null)
		{
			// A name without extension is padded here, so the current-name comparison below sees
			// the same form as stored names.
			string actualFileName = PadWithJsonExtension(fileName ?? CurrentConfigFileName ?? _defaultApplicationStateFileName);

			if (!TryReadStateFromCurrentFolder(actualFileName, out Dictionary<string, object> stateDictionary))
			{
				return false;
			}

			// The name-changed event fires only on an actual switch, before subscribers receive
			// the new state.
			if (actualFileName != CurrentConfigFileName)
			{
				CurrentConfigFileName = actualFileName;
				CurrentConfigFileNameChanged?.Invoke(actualFileName);
			}

			if (key != null)
			{
				LoadApplicationState(key, stateDictionary);
			}
			else
			{
				LoadAllApplicationState(stateDictionary);
			}

			return true;
		}

		private bool ApplyMigration(Dictionary<string, object> state, string filePath)
		{
			try
			{
				bool appliedAtLeastOneMigration = false;

				if (_migrations.Any() && TryParseVersion(state, out int version))
				{
					foreach (var migration in _migrations)
					{
						// Every migration runs, even after one has applied, and all receive the
						// same version read before any of them ran.
						appliedAtLeastOneMigration |= migration(version, filePath);
					}

					return appliedAtLeastOneMigration;
				}

				return appliedAtLeastOneMigration;
			}
			catch (Exception ex) { _logger.Log(ex, "Migration"); }
			return false;
		}

		private static bool TryParseVersion(Dictionary<string, object> state, out int version)
		{
			version = -1;

			// No designated versionValue or empty string or null
			if (!state.TryGetValue(VERSION_KEY, out object versionValue))
			{
				return false;
			}

			// A string version that does not parse, or parses to zero, is treated as missing, so
			// no migration runs for it.
			if (versionValue is string version_string)
			{
				version = int.TryParse(version_string, out int parsed)
					? parsed
					: 0;

				// Defaulted
				return version != 0;
			}

			if (versionValue is int i)
			{
				version = i;
				return true;
			}

			// JSON integers are commonly read as long; the cast to int keeps only the low 32 bits
			// of larger values.
			if (versionValue is long l)
			{
				version = (int)l;
				return true;
			}

			return false;
		}

		public void RegisterMigration(MigrationDelegate migration)
		{
			_migrations.Add(migration);
		}

		private void LoadAllApplicationState(Dictionary<string, object> state)
		{
			foreach (Action<Dictionary<string, object>> item in _applicationStateSubscriptions.Select(x => x.Action))
			{
				item(state);
			}
		}

		private void LoadApplicationState(string key, Dictionary<string, object> state)
		{
			foreach ((_, Action<Dictionary<string, object>> item) in _applicationStateSubscriptions.Where(x => x.Key == key))
			{
				item(state);
			}
		}

		private bool TryReadStateFromCurrentFolder(string fileName, out Dictionary<string, object> state)
		{
			return TryReadState(Path.Combine(ConfigFolder, fileName), out state);
		}


		public bool ChangeConfigFolder(string folderPath)
		{
			if (string.IsNullOrEmpty(folderPath) || !Directory.Exists(folderPath))
			{
				return false;
			}

			// Case Insensitive Comparison. If Same, do nothing.
			if (string.Compare(ConfigFolder, folderPath, StringComparison.OrdinalIgnoreCase) == 0)
			{
				return true;
			}

			ConfigFolder = Path.GetFullPath(folderPath);

			// The new folder is written to the cache right away so it survives a restart.
			_ = SaveCache();
			AvailableConfigsChanged?.Invoke(GetAvailableConfigs());

			return true;
		}

		private bool TryReadState(string filePath, out Dictionary<string, object> state)
		{
			// The out dictionary is never null, even on failure.
			state = new Dictionary<string, object>();

			try
			{
				if (!File.Exists(filePath))
				{
					return false;
				}

				var stateDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(filePath), _jsonSerializerSettings);

				state = stateDictionary ?? new Dictionary<string, object>();

				// Migrations may rewrite the file at filePath, so after any of them reports a
				// change the file is read again so callers see the migrated content.
				if (ApplyMigration(state, filePath))
				{
					// Reload after changes
					stateDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(filePath), _jsonSerializerSettings);
					state = stateDictionary ?? new Dictionary<string, object>();
				}

				return true;
			}
			catch (Exception ex)
			{
				// Read errors are both shown to the user and logged in detail, and count as not
				// found.
				_logger.Log($"An error occurred while reading file {filePath}. See error log for more details.", true);
				_logger.Log(ex, $"{nameof(TryReadState)}");
				return false;
			}
		}

		/// <summary> Checks if the given state contains the key and attempts to deserialize it's associated value into a type.
		/// /// </summary> <typeparam name="T">The type to be deserialized.</typeparam>
		/// <param name="stateDictionary">The dictionary representing the architecture of a fully-loaded or real-time state.</param>
		/// <param name="key">The key to looking for.</param> <param name="state">The value to be returned, if successful.</param>
		/// <returns>Returns a boolean, to inform whether the process was successful.</returns>
		private bool TryLoadApplicationState<T>(Dictionary<string, object> stateDictionary, string key, out T state)
		{
			state = default;

			try
			{
				if (stateDictionary.TryGetValue(key, out object objectValue))
				{
					if (objectValue is string jsonString)
					{
						// A string holding quoted text, a braced object or a number is treated as
						// serialized JSON and deserialized into T; any other string is cast
						// directly, which throws for a non-string T and ends up logged and
						// returned as false.
						if (jsonString.StartsWith("\"") &&
						jsonString.EndsWith("\"") ||
						jsonString.StartsWith("{") &&
						jsonString.EndsWith("}") ||
						double.TryParse(jsonString, out _))
						{
							state = JsonConvert.DeserializeObject<T>(jsonString, _jsonSerializerSettings);
						}
						else
						{
							state = (T)objectValue;
						}

						return true;
					}
				}


				if (stateDictionary.TryGetValue(key, out objectValue))
				{
					if (objectValue is JObject jObject && jObject.HasValues)
					{
						// https://stackoverflow.com/questions/15349021/json-net-serialization-root-value-handling
						// Important! This prevents deserializing empty string into primitive types as a
						// returning true state Alternative solution is to use TryParse... But this way we
						// go with null check as defaults are also empty strings, hence a valid state.
						state = jObject.ToObject<T>(_jsonSerializer);

						// A JObject that deserializes to the same value as an empty object counts
						// as absent, so a stored value equal to the type's defaults is reported as
						// not found and callers fall back to their own default.
						if (JToken.DeepEquals(JObject.FromObject(state, _jsonSerializer), JObject.FromObject(new JObject().ToObject<T>(), _jsonSerializer)))
						{
							return false;
						}

						return true;
					}
					else if (objectValue is T objectState)
					{
						state = objectState;
						return true;
					}
					else if (objectValue != null && !(objectValue is JObject))
					{
						// Other JSON values, such as integers read as long or arrays read as
						// JArray, are converted into T.
						state = JToken.FromObject(objectValue, _jsonSerializer).ToObject<T>(_jsonSerializer);
						return true;
					}
				}
			}
			catch (Exception ex)
			{
				_logger.Log(ex, $"{nameof(TryLoadApplicationState)}");
			}

			return false;
		}

		private static T GetDefaultValue<T>()
		{
			try
			{
				// An empty object gives reference types an instance with their own defaults
				// instead of null; types that cannot be built from an object fall back to default.
				return new JObject().ToObject<T>();
			}
			catch (Exception)
			{
				return default;
			}
		}

		private Dictionary<string, object> GetApplicationStateDictionary()
		{
			return _saveRegistrations.ToDictionary(r => r.Key, r => r.Value());
		}

		private SortedDictionary<string, object> GetCacheStateDictionary()
		{
			// Cache keys are sorted so the cache file keeps a stable order between saves.
			return new SortedDictionary<string, object>(_cacheRegistrations.ToDictionary(r => r.Key, r => r.Value()));
		}

		private static string PadWithJsonExtension(string newFileName)
		{
			// The check is case sensitive, so a name ending in .JSON gets a second extension.
			if (newFileName != null && !newFileName.EndsWith(".json"))
			{
				newFileName += ".json";
			}

			return newFileName;
		}
	}
}

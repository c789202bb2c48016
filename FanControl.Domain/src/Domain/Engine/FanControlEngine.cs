/*
 * Builds live objects for hardware temperature sensors, RPM sensors and controls from the computer
 * access layer, keeps user-defined fan curves and custom sensors beside them, and updates all of
 * them on every clock tick. The constructor wraps each ordered collection in a repository,
 * subscribes to the access layer's Initialized, Closing and InternalRefresh events, loads the
 * hardware sensors and then subscribes Update to the clock. LoadConfiguration links the engine to
 * the application state under SAVE_KEY, so saved configs arrive in Restore and the current config
 * is read back through SerializeConfig. One lock object serializes collection changes, restoring,
 * serializing, teardown and the periodic update. Update gives up on a tick if it cannot get the
 * lock within 200 ms.
 */
using FanControl.Domain.CustomSensors;
using FanControl.Domain.FanCurves;
using FanControl.Domain.Interfaces;
using FanControl.Domain.Utilities;
using FanControl.Serializable;
using FanControl.Serializable.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace FanControl.Domain.Engine
{
    public partial class FanControlEngine : IFanControlEngine, IDisposable
    {
        /// <summary>
        /// LoadConfiguration uses this one key for both the config subscription and the config
        /// registration, so the engine reads and writes the same entry.
        /// </summary>
        public const string SAVE_KEY = "FanControl";

        private readonly IComputerAccessLayer _computerAccessLayer;
        private readonly IApplicationState _state;
        private readonly IApplicationClock _clock;
        private readonly ILogger _logger;

        /// <summary>
        /// Both stay null until LoadConfiguration runs. A non-null _stateRegistration is the guard
        /// that stops a second call from subscribing again, and Dispose releases both.
        /// </summary>
        private IDisposable _stateSubscription;
        private IDisposable _stateRegistration;

        /// <summary>
        /// Each repository is built over one of the ordered collections below. Curves, custom
        /// sensors and controls receive these repositories to find the items they depend on.
        /// </summary>
        private readonly SensorRepository _fanSensorRepository;
        private readonly FanCurveRepository _fanCurvesRepository;
        private readonly ControlRepository _controlsRepository;
        /// <summary>
        /// This repository combines hardware temperatures with custom sensors, so anything given it
        /// can read from either source.
        /// </summary>
        private readonly CompositeSensorRepository _allTemperatureSensorsRepository;
        private readonly CustomSensorRepository _customSensorsRepository;

        /// <summary>
        /// These collections keep a user-controlled order, changed through the Move methods.
        /// SerializeConfig writes items in this order and OrderAsState restores it.
        /// </summary>
        private readonly OrderedCollection<BaseFanCurve> _fanCurves = new OrderedCollection<BaseFanCurve>();
        private readonly OrderedCollection<BaseCustomSensor> _customSensors = new OrderedCollection<BaseCustomSensor>();
        private readonly OrderedCollection<Control> _controls = new OrderedCollection<Control>();
        private readonly OrderedCollection<Sensor> _speedSensors = new OrderedCollection<Sensor>();
        private readonly OrderedCollection<Sensor> _tempSensors = new OrderedCollection<Sensor>();

        /// <summary>
        /// This object is the single lock for every operation in the engine that changes or reads
        /// the collections as a whole.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// The repositories are created first because the fan curves, custom sensors and controls
        /// built later receive them. The clock subscription comes last, so the collections are
        /// already filled when this subscription first calls Update.
        /// </summary>
        public FanControlEngine(IComputerAccessLayer computerAccessLayer, IApplicationState state, IApplicationClock clock, ILogger logger)
        {
            _fanSensorRepository = new SensorRepository(_speedSensors);
            _fanCurvesRepository = new FanCurveRepository(_fanCurves);
            _controlsRepository = new ControlRepository(_controls);
            _customSensorsRepository = new CustomSensorRepository(_customSensors);
            _allTemperatureSensorsRepository = new CompositeSensorRepository();
            // The composite is fed the raw hardware temperature collection and the custom-sensor
            // repository. Because of this, custom sensors added later become temperature sources
            // without being re-registered.
            _allTemperatureSensorsRepository.AddCollection(_tempSensors);
            _allTemperatureSensorsRepository.AddRepository(_customSensorsRepository);

            this._computerAccessLayer = computerAccessLayer;
            this._state = state;
            this._clock = clock;
            this._logger = logger;

            this._computerAccessLayer.Initialized += ComputerAccessLayer_Initialized;
            this._computerAccessLayer.Closing += ComputerAccessLayer_Closing;
            this._computerAccessLayer.InternalRefresh += ComputerAccessLayer_InternalRefresh;
            LoadSensors();
            this._clock.Subscribe(Update);
        }

        /// <summary>
        /// This method is idempotent: once registered, later calls return immediately. The
        /// subscription routes every config pushed by the state into Restore. The registration
        /// hands the state SerializeConfig so it can pull the current config when it saves.
        /// </summary>
        public void LoadConfiguration()
        {
            lock (_lock)
            {
                if (_stateRegistration != null) return;

                _stateSubscription = this._state.SubscribeToCurrentConfig(SAVE_KEY, (SerializableFanControlConfig config) => Restore(config));
                _stateRegistration = this._state.RegisterToConfig(SAVE_KEY, SerializeConfig);
            }
        }

        /// <summary>
        /// The imported sensors are added after the existing ones without clearing them. The
        /// duplicate check in DeserializeCustomSensors looks only at the imported set. ConfigLoaded
        /// handlers run while the lock is still held.
        /// </summary>
        public void ImportCustomSensors(IReadOnlyCollection<ISensorConfig> cs)
        {
            lock (_lock)
            {
                var errors = DeserializeCustomSensors(cs);
                ConfigLoaded?.Invoke(errors);
            }
        }
        /// <summary>
        /// Like ImportCustomSensors, this appends the imported curves to the current ones and
        /// reports validation errors through ConfigLoaded inside the lock.
        /// </summary>
        public void ImportFanCurves(IReadOnlyCollection<IFanCurveId> fc)
        {
            lock (_lock)
            {
                var errors = DeserializeFanCurves(fc);
                ConfigLoaded?.Invoke(errors);
            }
        }
        public IReadOnlyOrderedCollection<IConfiguredFanCurve<IFanCurveConfig>> FanCurves => _fanCurves;

        /// <summary>
        /// The method picks a free name, then builds the curve with the dependencies its type
        /// needs. Mix curves get the fan curve repository, Sync curves get the control and fan
        /// sensor repositories, and Flat curves get nothing. An unknown type throws before anything
        /// is added.
        /// </summary>
        public IConfiguredFanCurve<IFanCurveConfig> AddFanCurve(FanCurveType type, string name)
        {
            lock (_lock)
            {
                var isUniqueName = !_fanCurves.Any(x => x.Name == name);
                var newName = name;
                if (!isUniqueName)
                {
                    // The counter starts at 1 and climbs until the name is unused. For example,
                    // with "Curve" and "Curve 1" taken, the request "Curve" becomes "Curve 2".
                    int i = 1;
                    while (!isUniqueName)
                    {
                        newName = $"{name} {i++}";
                        isUniqueName = !_fanCurves.Any(x => x.Name == newName);
                    }
                }

                BaseFanCurve fanCurve;
                switch (type)
                {
                    case FanCurveType.Linear: fanCurve = new LinearFanCurve(new SerializableLinearFanCurve() { Name = newName }, _allTemperatureSensorsRepository); break;
                    case FanCurveType.Graph: fanCurve = new GraphFanCurve(new SerializableGraphFanCurve() { Name = newName }, _allTemperatureSensorsRepository); break;
                    case FanCurveType.Trigger: fanCurve = new TriggerFanCurve(new SerializableTriggerFanCurve() { Name = newName }, _allTemperatureSensorsRepository); break;
                    case FanCurveType.Mix: fanCurve = new MixFanCurve(new SerializableMixFanCurve() { Name = newName }, _fanCurvesRepository); break;
                    case FanCurveType.Auto: fanCurve = new AutoFanCurve(new SerializableAutoFanCurve() { Name = newName }, _allTemperatureSensorsRepository); break;
                    case FanCurveType.Flat: fanCurve = new FlatFanCurve(new SerializableFlatFanCurve() { Name = newName }); break;
                    case FanCurveType.Sync: fanCurve = new SyncFanCurve(new SerializableSyncFanCurve() { Name = newName }, _controlsRepository, _fanSensorRepository); break;
                    default: throw new NotImplementedException(type.ToString());
                }

                _fanCurves.Add(fanCurve);
                return fanCurve;
            }
        }

        /// <summary>
        /// Curves are matched by Name, and only the first match is removed. No matching name leaves
        /// the collection unchanged.
        /// </summary>
        public void RemoveFanCurve(IFanCurveId id)
        {
            lock (_lock)
            {
                for (int i = 0; i < _fanCurves.Count; i++)
                {
                    if (_fanCurves[i].Name == id.Name)
                    {
                        _fanCurves.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The new position lasts, because SerializeConfig and OrderAsState both follow the
        /// collection order.
        /// </summary>
        public void MoveFanCurve(int oldIndex, int newIndex)
        {
            lock (_lock)
            {
                _fanCurves.Move(oldIndex, newIndex);
            }
        }

        public IReadOnlyOrderedCollection<IConfiguredSensor<ISensorConfig>> CustomSensors => _customSensors;

        /// <summary>
        /// The naming rule is the same as in AddFanCurve but checked against custom sensors, so a
        /// sensor and a curve may share a name. File sensors receive the logger. The other types
        /// receive the combined temperature repository, which lets them read other custom sensors.
        /// </summary>
        public IConfiguredSensor<ISensorConfig> AddCustomSensor(CustomSensorType type, string name)
        {
            lock (_lock)
            {
                var isUniqueName = !_customSensors.Any(x => x.Name == name);

                var newName = name;
                if (!isUniqueName)
                {
                    int i = 1;
                    while (!isUniqueName)
                    {
                        newName = $"{name} {i++}";
                        isUniqueName = !_customSensors.Any(x => x.Name == newName);
                    }
                }

                BaseCustomSensor customSensor;
                switch (type)
                {
                    case CustomSensorType.Mix: customSensor = new MixSensor(new SerializableMixSensor() { NickName = newName }, _allTemperatureSensorsRepository); break;
                    case CustomSensorType.TimeAverage: customSensor = new TimeAverageSensor(new SerializableTimeAverageSensor() { NickName = newName }, _allTemperatureSensorsRepository); break;
                    case CustomSensorType.File: customSensor = new FileSensor(new SerializableFileSensor() { NickName = newName }, _logger); break;
                    case CustomSensorType.Offset: customSensor = new OffsetSensor(new SerializableOffsetSensor() { NickName = newName }, _allTemperatureSensorsRepository); break;
                    default: throw new NotImplementedException(type.ToString());
                }

                _customSensors.Add(customSensor);

                return customSensor;
            }
        }

        /// <summary>
        /// Sensors are matched with IsEquivalentTo rather than by name, and the loop stops at the
        /// first match.
        /// </summary>
        public void RemoveCustomSensor(ISensorId id)
        {
            lock (_lock)
            {
                for (int i = 0; i < _customSensors.Count; i++)
                {
                    if (_customSensors[i].IsEquivalentTo(id))
                    {
                        _customSensors.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        public void MoveCustomSensor(int oldIndex, int newIndex)
        {
            lock (_lock)
            {
                _customSensors.Move(oldIndex, newIndex);
            }
        }

        public IReadOnlyOrderedCollection<IConfigurableControl> Controls => _controls;

        public void MoveControl(int oldIndex, int newIndex)
        {
            lock (_lock)
            {
                _controls.Move(oldIndex, newIndex);
            }
        }

        public IReadOnlyOrderedCollection<IConfigurableSensor<ISensorConfig>> SpeedSensors => _speedSensors;

        public void MoveSpeedSensor(int oldIndex, int newIndex)
        {
            lock (_lock)
            {
                _speedSensors.Move(oldIndex, newIndex);
            }
        }

        public IReadOnlyOrderedCollection<IConfigurableSensor<ISensorConfig>> Temperatures => _tempSensors;

        public event Action<IReadOnlyCollection<Error>> ConfigLoaded;

        /// <summary>
        /// The access layer is shutting down, so every item built from its hardware is dropped.
        /// </summary>
        private void ComputerAccessLayer_Closing()
        {
            ResetControlsAndClear();
        }

        /// <summary>
        /// Controls are disposed before they are cleared, and so are any curves or custom sensors
        /// that implement IDisposable. Everything, including user-defined curves and custom
        /// sensors, is emptied. A later Initialized event reloads the hardware items and asks the
        /// state to reload.
        /// </summary>
        private void ResetControlsAndClear()
        {
            lock (_lock)
            {
                foreach (var c in _controls)
                {
                    c.Dispose();
                }
                _controls.Clear(); //When computer gets closed, all controls hardware gets closed etc

                _speedSensors.Clear();
                _tempSensors.Clear();

                ClearFanCurves();
                ClearCustomSensors();
            }
        }

        /// <summary>
        /// This method takes no lock of its own. Its callers, ResetControlsAndClear and Restore,
        /// already hold _lock.
        /// </summary>
        private void ClearFanCurves()
        {
            foreach (IDisposable disp in _fanCurves.OfType<IDisposable>())
                disp.Dispose();
            _fanCurves.Clear();
        }

        private void ClearCustomSensors()
        {
            foreach (IDisposable disp in _customSensors.OfType<IDisposable>())
                disp.Dispose();
            _customSensors.Clear();
        }

        /// <summary>
        /// Sensors must be loaded before the state reloads. DeserializeTemperatures and the control
        /// and fan settings look up the hardware items that LoadSensors creates.
        /// </summary>
        private void ComputerAccessLayer_Initialized()
        {
            LoadSensors();
            _state.Reload();
        }

        /// <summary>
        /// Temperature sensors start with a null config, which ShouldSaveSensor treats as not
        /// configured. RPM sensors and controls start with default configs built from their backend
        /// sensor. Each query is turned into a list before AddRange.
        /// </summary>
        private void LoadSensors()
        {
            lock (_lock)
            {
                _tempSensors.AddRange(_computerAccessLayer.AllSensors.Where(s => s.Type == BackendSensorType.Temperature).Select(tempSensor => new Sensor(tempSensor, config: null)).ToList());

                _speedSensors.AddRange(_computerAccessLayer.AllSensors.Where(s => s.Type == BackendSensorType.RPM).Select(speedSensor => new Sensor(speedSensor, SerializableSensorConfig.DefaultConfig(speedSensor))).ToList());

                _controls.AddRange(_computerAccessLayer.ControlSensors.Select(controlSensor => new Control(controlSensor, SerializableControlConfig.DefaultConfig(controlSensor), _fanCurvesRepository, _fanSensorRepository)).ToList());
            }
        }

        /// <summary>
        /// If another operation holds the lock for more than 200 ms, this tick is skipped instead
        /// of blocking the clock. Within a tick, fan curves update first, then controls, then
        /// custom sensors.
        /// </summary>
        private void Update()
        {
            if (!Monitor.TryEnter(_lock, 200)) return;
            try
            {
                foreach (BaseFanCurve fc in _fanCurves)
                    fc.Update();
                foreach (Control c in _controls)
                    c.Update();
                foreach (BaseCustomSensor cs in _customSensors)
                    cs.Update();
            }
            finally
            {
                // Exit is reached only after a successful TryEnter, because a failed attempt
                // returns before the try block.
                Monitor.Exit(_lock);
            }
        }

        /// <summary>
        /// Custom sensors and fan curves are thrown away and rebuilt from the config. Hardware
        /// sensors and controls are kept and only reconfigured. Errors from every stage are
        /// gathered and raised once through ConfigLoaded, under the lock.
        /// </summary>
        private void Restore(SerializableFanControlConfig config)
        {
            lock (_lock)
            {
                var errors = new List<Error>();

                ClearCustomSensors();
                ClearFanCurves();

                // Temperature configs are applied before custom sensors and curves are rebuilt.
                errors.AddRange(DeserializeTemperatures(config.TemperatureSensors));
                errors.AddRange(DeserializeCustomSensors(config.CustomSensors)); // First Custom sensors
                errors.AddRange(DeserializeFanCurves(config.FanCurves)); // Then fancurves since we may need custom sensors for fan curves.
                errors.AddRange(DeserializeFans(config.FanSensors)); // Then fan settings as they need updated fan curves.
                errors.AddRange(DeserializeControls(config.Controls)); // Then controls as they need updated fan settings.

                ConfigLoaded?.Invoke(errors);
            }
        }

        /// <summary>
        /// Saved entries are matched to hardware sensors by Identifier. A missing sensor gives a
        /// MissingTemperatureSensor error carrying its identifier and nickname. Any hardware sensor
        /// with no saved entry is reset to a default config. For example, saved {A, B} against
        /// hardware {A, C} updates A, reports B and resets C.
        /// </summary>
        private IEnumerable<Error> DeserializeTemperatures(IReadOnlyList<ISensorConfig> temperatureSensors)
        {
            var errors = new List<Error>();

            foreach (var tempSensorConfig in temperatureSensors)
            {
                var tempSensor = _tempSensors.FirstOrDefault(s => s.Identifier == tempSensorConfig.Identifier);

                if (tempSensor == null)
                {
                    errors.Add(new Error(ErrorType.MissingTemperatureSensor, tempSensorConfig.Identifier, tempSensorConfig.NickName));
                }
                else
                {
                    tempSensor.UpdateConfig(tempSensorConfig);
                }
            }

            // For non saved sensors then set default settings
            SetOtherSensorsToDefaultConfig<Sensor, ISensorConfig, SerializableSensorConfig>(_tempSensors, temperatureSensors);

            return errors;
        }

        /// <summary>
        /// If any Identifier appears more than once, the whole set is rejected with a single error
        /// listing every duplicated identifier, and no sensor is added. Otherwise each sensor is
        /// validated and added even when validation reports errors. Config types outside the four
        /// cases are skipped without an error.
        /// </summary>
        private IReadOnlyCollection<Error> DeserializeCustomSensors(IReadOnlyCollection<ISensorConfig> config)
        {
            var errors = new List<Error>();
            var val = new ConfigValidation();

            var dupes = config.GroupBy(x => x.Identifier).Where(g => g.Count() > 1).Select(g => g.Key).ToList();
            if (dupes.Count > 0)
            {
                errors.Add(new Error(ErrorType.DuplicateCustomSensors, dupes.ToArray()));
                return errors;
            }

            // Dependency order matters because each sensor added to _customSensors becomes visible
            // through the combined repository. Later sensors are validated and built against
            // sensors already created in this pass.
            var orderedConfig = CustomSensorOrdering.OrderBySensorDependencies(config);
            foreach (var cs in orderedConfig)
            {
                switch (cs)
                {
                    case ITimeAverageSensorConfig timeAverageSensorConfig:
                        {
                            errors.AddRange(val.ValidateTimeAverage(timeAverageSensorConfig, _allTemperatureSensorsRepository));
                            _customSensors.Add(new TimeAverageSensor(timeAverageSensorConfig, _allTemperatureSensorsRepository));
                        }
                        break;
                    case IMixSensorConfig mixSensorConfig:
                        {
                            errors.AddRange(val.ValidateMixSensor(mixSensorConfig, _allTemperatureSensorsRepository));
                            _customSensors.Add(new MixSensor(mixSensorConfig, _allTemperatureSensorsRepository));
                        }
                        break;
                    case IFileSensorConfig fileSensorConfig:
                        {
                            errors.AddRange(val.ValidateFileSensor(fileSensorConfig));
                            _customSensors.Add(new FileSensor(fileSensorConfig, _logger));
                        }
                        break;
                    case IOffsetSensorConfig offsetSensorConfig:
                        {
                            errors.AddRange(val.ValidateOffsetSensor(offsetSensorConfig, _allTemperatureSensorsRepository));
                            _customSensors.Add(new OffsetSensor(offsetSensorConfig, _allTemperatureSensorsRepository));
                        }
                        break;
                }
            }

            // After dependency ordering, the collection is moved back into the order the config
            // listed.
            OrderAsState(config, _customSensors, (a, b) => a.IsEquivalentTo(b));

            return errors;
        }

        /// <summary>
        /// Curves are keyed by Name here: duplicated names reject the whole set with one error and
        /// add nothing. Legacy config shapes are converted into the current serializable types
        /// before validation. Flat curves are added without validation. Mix curves validate against
        /// the curve repository, so dependency ordering ensures the curves they reference are added
        /// first.
        /// </summary>
        private IReadOnlyCollection<Error> DeserializeFanCurves(IReadOnlyCollection<IFanCurveId> config)
        {
            var errors = new List<Error>();
            var val = new ConfigValidation();

            var dupes = config.GroupBy(x => x.Name).Where(g => g.Count() > 1).Select(g => g.Key).ToList();
            if (dupes.Count > 0)
            {
                errors.Add(new Error(ErrorType.DuplicateFanCurves, dupes.ToArray()));
                return errors;
            }

            var orderedConfig = FanCurveOrdering.OrderByFanCurveDependencies(config);
            foreach (var fc in orderedConfig)
            {
                switch (fc)
                {
                    case ILinearFanCurveConfig linearFanCurveConfig:
                        {
                            errors.AddRange(val.ValidateLinearFanCurve(linearFanCurveConfig, _allTemperatureSensorsRepository));
                            _fanCurves.Add(new LinearFanCurve(linearFanCurveConfig, _allTemperatureSensorsRepository));
                        }
                        break;
                    case ILinearFanCurveConfigLegacy LinearFanCurveV2Config:
                        {
                            // The curve is built from the converted config, not from the legacy
                            // object, and the converted config is also what gets validated.
                            var newConfig = new SerializableLinearFanCurve(LinearFanCurveV2Config);
                            errors.AddRange(val.ValidateLinearFanCurve(newConfig, _allTemperatureSensorsRepository));
                            _fanCurves.Add(new LinearFanCurve(newConfig, _allTemperatureSensorsRepository));
                        }
                        break;
                    case IGraphFanCurveConfig graphFanCurveConfig:
                        {
                            errors.AddRange(val.ValidateGraphFanCurve(graphFanCurveConfig, _allTemperatureSensorsRepository));
                            _fanCurves.Add(new GraphFanCurve(graphFanCurveConfig, _allTemperatureSensorsRepository));
                        }
                        break;
                    case IGraphFanCurveConfigLegacy graphFanCurveV2Config:
                        {
                            var newConfig = new SerializableGraphFanCurve(graphFanCurveV2Config);
                            errors.AddRange(val.ValidateGraphFanCurve(newConfig, _allTemperatureSensorsRepository));
                            _fanCurves.Add(new GraphFanCurve(newConfig, _allTemperatureSensorsRepository));
                        }
                        break;
                    case ITriggerFanCurveConfig triggerFanCurveConfig:
                        {
                            errors.AddRange(val.ValidateTriggerFanCurve(triggerFanCurveConfig, _allTemperatureSensorsRepository));
                            _fanCurves.Add(new TriggerFanCurve(triggerFanCurveConfig, _allTemperatureSensorsRepository));
                        }
                        break;
                    case ITriggerFanCurveLegacyConfig triggerFanCurveV2Config:
                        {
                            var newConfig = new SerializableTriggerFanCurve(triggerFanCurveV2Config);
                            errors.AddRange(val.ValidateTriggerFanCurve(newConfig, _allTemperatureSensorsRepository));
                            _fanCurves.Add(new TriggerFanCurve(newConfig, _allTemperatureSensorsRepository));
                        }
                        break;
                    case IMixFanCurveConfig mixFanCurveConfig:
                        {
                            errors.AddRange(val.ValidateMixFanCurve(mixFanCurveConfig, _fanCurvesRepository));
                            _fanCurves.Add(new MixFanCurve(mixFanCurveConfig, _fanCurvesRepository));
                        }
                        break;
                    case IMixFanCurveLegacy mixFanCurveV2Config:
                        {
                            var newConfig = new SerializableMixFanCurve(mixFanCurveV2Config);
                            errors.AddRange(val.ValidateMixFanCurve(newConfig, _fanCurvesRepository));
                            _fanCurves.Add(new MixFanCurve(newConfig, _fanCurvesRepository));
                        }
                        break;
                    case IAutoFanCurveConfig autoFanCurveConfig:
                        {
                            errors.AddRange(val.ValidateAutoFanCurve(autoFanCurveConfig, _allTemperatureSensorsRepository));
                            _fanCurves.Add(new AutoFanCurve(autoFanCurveConfig, _allTemperatureSensorsRepository));
                        }
                        break;
                    case IAutoFanCurveLegacy autoFanCurveV2Config:
                        {
                            var newConfig = new SerializableAutoFanCurve(autoFanCurveV2Config);
                            errors.AddRange(val.ValidateAutoFanCurve(newConfig, _allTemperatureSensorsRepository));
                            _fanCurves.Add(new AutoFanCurve(newConfig, _allTemperatureSensorsRepository));
                        }
                        break;
                    case IFlatFanCurveConfig flatFanCurveConfig: _fanCurves.Add(new FlatFanCurve(flatFanCurveConfig)); break;
                    case ISyncFanCurveConfig syncFanCurveConfig:
                        {
                            // Sync curves validate against the controls repository. Its controls
                            // exist from LoadSensors, though their settings are restored only
                            // later in Restore.
                            errors.AddRange(val.ValidateSyncFanCurve(syncFanCurveConfig, _controlsRepository));
                            _fanCurves.Add(new SyncFanCurve(syncFanCurveConfig, _controlsRepository, _fanSensorRepository));
                        }
                        break;
                }
            }

            OrderAsState(config, _fanCurves, (a, b) => a.IsEquivalentTo(b));

            return errors;

        }

        /// <summary>
        /// The method walks the saved list in order and moves each matching item to that position.
        /// The target is clamped to the last index when the saved list is longer than the
        /// collection. For example, saved [B, A] with target [A, B]: at i=0, B moves from 1 to 0,
        /// giving [B, A], and at i=1, A is already at 1. Items with no match, where the index is
        /// -1, are left where they are.
        /// </summary>
        private static void OrderAsState<TState, TTarget>(IReadOnlyCollection<TState> state, OrderedCollection<TTarget> targetCollection, Func<TState, TTarget, bool> comparer)
        {
            for (int i = 0; i < state.Count; i++)
            {
                var stateItem = state.ElementAt(i);
                var currentIndex = targetCollection.IndexOf(targetCollection.FirstOrDefault(x => comparer(stateItem, x)));
                if (currentIndex != -1)
                    targetCollection.Move(currentIndex, i.Clamp(0, targetCollection.Count - 1));
            }
        }

        /// <summary>
        /// Every item with no equivalent entry in config gets a fresh TConfigType whose NickName is
        /// its own Name and whose Identifier is its own. Because the nickname equals the name, the
        /// name test in ShouldSaveSensor does not mark it. The filter is copied to an array before
        /// any config is updated.
        /// </summary>
        private static void SetOtherSensorsToDefaultConfig<TConfigurable, TConfig, TConfigType>(IReadOnlyCollection<TConfigurable> targetCollection, IReadOnlyList<ISensorConfig> config)
            where TConfigurable : IConfigurableSensor<TConfig>
            where TConfig : ISensorConfig
            where TConfigType : SerializableSensorConfig, TConfig, new()
        {
            foreach (TConfigurable item in targetCollection.Where(s => config.All(t => !t.IsEquivalentTo(s))).ToArray())
            {
                item.UpdateConfig(new TConfigType
                {
                    NickName = item.Name,
                    Identifier = item.Identifier,
                });
            }
        }

        /// <summary>
        /// The state calls this through the registration made in LoadConfiguration. Each collection
        /// is copied into an array under the lock, so the result is a snapshot. All fan sensors are
        /// written, but only temperature sensors that pass ShouldSaveSensor.
        /// </summary>
        private SerializableFanControlConfig SerializeConfig()
        {
            lock (_lock)
            {
                return new SerializableFanControlConfig
                {
                    Controls = _controls.Select(c => c.Config).ToArray(),
                    FanCurves = _fanCurves.Select(fc => fc.Config).ToArray(),
                    CustomSensors = _customSensors.Select(cs => ((IConfigured<ISensorConfig>)cs).Config).ToArray(),
                    // Save only temp sensors that have been configured.
                    // A sensor is configured if its name have been changed or it has been hidden.
                    TemperatureSensors = _tempSensors.Where(ShouldSaveSensor).Select(x => x.Config).ToArray(),
                    FanSensors = _speedSensors.Select(x => x.Config).ToArray(),
                };
            }
        }

        /// <summary>
        /// The sensor is saved when its nickname differs from its hardware name or it is hidden.
        /// The comparison is culture-invariant and case-sensitive, so renaming "CPU Package" to
        /// "cpu package" counts as configured.
        /// </summary>
        private bool ShouldSaveSensor(Sensor x)
        {
            if (x.Config == null)  // TempSensors do not have default configs
                return false;

            return string.Compare(x.Config.NickName, x.Name, StringComparison.InvariantCulture) != 0 || x.Config.IsHidden;
        }

        /// <summary>
        /// When the state reports changes, a brand-new state is saved at once. An existing one is
        /// held until the access layer's queued task finishes. The ContinueWith has no options, so
        /// the hold is released whether that task completes, faults or is cancelled.
        /// </summary>
        private void ComputerAccessLayer_InternalRefresh((string source, System.Threading.Tasks.Task queuedTask, System.Action cancel) args)
        {
            if (_state.HasChanged(out bool isNew))
            {
                if (isNew)
                {
                    _state.SaveAllConfig(null);
                }
                else
                {
                    var holdedState = _state.Hold();
                    args.queuedTask.ContinueWith(_ =>
                    {
                        holdedState.Dispose();
                    });
                }
            }
        }
        /// <summary>
        /// The clock is unsubscribed first so no new ticks start. ResetControlsAndClear then takes
        /// the lock, so it waits for any Update already running. The state links and access-layer
        /// handlers are removed next, and the repositories are disposed last, after their
        /// collections are empty.
        /// </summary>
        public void Dispose()
        {
            _clock.Unsubscribe(Update);

            ResetControlsAndClear();
            _stateRegistration?.Dispose();
            _stateSubscription?.Dispose();

            _computerAccessLayer.Initialized -= ComputerAccessLayer_Initialized;
            _computerAccessLayer.Closing -= ComputerAccessLayer_Closing;
            _computerAccessLayer.InternalRefresh -= ComputerAccessLayer_InternalRefresh;
            _allTemperatureSensorsRepository.Dispose();
            _controlsRepository.Dispose();
            _fanCurvesRepository.Dispose();
            _fanSensorRepository.Dispose();
            _customSensorsRepository.Dispose();
        }
    }
}

/*
 * Exposes discrete GPUs found through ADLX as fan controls, fan speed sensors and temperature
 * sensors. Open initializes the wrapper, keeps only discrete GPUs, builds one metrics provider per
 * GPU and derives every sensor from those providers. Update refreshes the metrics, and Close or a
 * failed Open tears everything down through DisposeAll. A single lock guards the native handles
 * and the three sensor lists. When ADLX reports orphan objects during Update, polling stops and
 * RefreshRequested is raised so a caller can close and reopen the provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ADLXWrapper;
using ADLXWrapper.Bindings;
using FanControl.Serializable;
using FanControl.Serializable.Interfaces;

namespace FanControl.Domain.BackendProviders.ADLX
{
    public class ADLXWrapperBackendProvider : IBackendProvider, ISensorProvider
    {
        ADLXWrapper.ADLXWrapper? _wrapper;
        SystemServices? _system;
        IReadOnlyList<GPU>? _gpus;
        GPUTuningService? _tuning;
        PerformanceMonitor? _perf;
        /// <summary>
        /// Keyed by GPU UniqueId, with an entry only for GPUs whose tuning service reports manual
        /// fan support; only those GPUs get a control sensor.
        /// </summary>
        Dictionary<int, ManualFanTuning>? _fans;
        IDisposable? _tracking;
        /// <summary>
        /// One provider per discrete GPU, in the same order as the indexed GPU list; Update polls
        /// each one.
        /// </summary>
        IGPUMetricsProvider[]? _metricsProviders;
        bool _initialized = false;
        /// <summary>
        /// Result of the last IsAvailable probe; null until a probe has run.
        /// </summary>
        bool? _isAvailable;
        /// <summary>
        /// Set when Update hits ADLX_ORPHAN_OBJECTS. While it is set, Update skips polling, and the
        /// next Close passes it to DisposeAll so that only the wrapper is terminated.
        /// </summary>
        bool _requestRefresh;
        /// <summary>
        /// Selects the initialization mode used by Open; IsAvailable sets it, and a failed Open
        /// resets it to the normal mode.
        /// </summary>
        bool _incompatibleDriver = false;
        private readonly ILogger _logger;

        public SerializableAdlxWrapperSettings Settings { get; set; } = new SerializableAdlxWrapperSettings() { Enabled = true };
        public event EventHandler? RefreshRequested;
        private object _lock = new object();
        private List<IControlSensorSource> _controlSensors = new List<IControlSensorSource>();
        private List<ISensorSource> _speedSensors = new List<ISensorSource>();
        private List<ISensorSource> _tempSensors = new List<ISensorSource>();

        public ADLXWrapperBackendProvider(
            ILogger logger)
        {
            _logger = logger;
        }

        public string Name => "ADLXWrapper";

        public IEnumerable<IControlSensorSource> ControlSensors => _controlSensors;

        public IEnumerable<ISensorSource> AllSensors => _controlSensors.Concat(_speedSensors).Concat(_tempSensors);

        public void Close()
        {
            lock (_lock)
            {
                // The flag is cleared after teardown so a reopened provider polls again.
                DisposeAll(_requestRefresh);
                _requestRefresh = false;
            }
        }

        /// <summary>
        /// With terminateOnly, child objects are not disposed, and an ADLX_FAIL from Terminate is
        /// swallowed; other errors are logged. The sensor lists are cleared and _initialized is
        /// reset even when nothing was initialized, so a partial Open leaves no stale sensors.
        /// </summary>
        private void DisposeAll(bool terminateOnly = false)
        {
            if (_initialized)
            {
                if (!terminateOnly)
                {
                    _tracking?.Dispose();
                    _fans?.Values.ToList().ForEach(x => x.Dispose());
                    _perf?.Dispose();
                    _tuning?.Dispose();
                    _gpus?.ToList().ForEach(x => x.Dispose());
                    _system?.Dispose();
                }
                // References are dropped even in terminate-only mode, so nothing keeps handles
                // from the terminated wrapper.
                _fans?.Clear();
                _gpus = null;
                try
                {
                    _wrapper?.Terminate();
                    _wrapper?.Dispose();
                    _wrapper = null;
                }
                catch (ADLXResultException e) when (terminateOnly && e.ADLXResult == ADLX_RESULT.ADLX_FAIL) { }
                catch (Exception e)
                {
                    _logger.Log(e, "DisposeAll");
                }
            }

            _controlSensors.Clear();
            _tempSensors.Clear();
            _speedSensors.Clear();

            _initialized = false;
        }

        public bool Open()
        {
            lock (_lock)
            {
                if (!Settings.Enabled)
                {
                    // Thrown before the try, so it reaches the caller instead of being logged and
                    // turned into false.
                    throw new Exception("ADLXWrapper is disabled but was opened.");
                }
                try
                {
                    _wrapper = new ADLXWrapper.ADLXWrapper();
                    if (_incompatibleDriver)
                        _wrapper.InitializeWithIncompatibleDriver();
                    else
                        _wrapper.Initialize();

                    // Set right after initialization so a later failure in this method gets a full
                    // DisposeAll.
                    _initialized = true;

                    _system = _wrapper.GetSystemServices();
                    var gpus = _system.GetGPUs();
                    _gpus = gpus.Where(x => x.Type == ADLX_GPU_TYPE.GPUTYPE_DISCRETE).ToArray();
                    // GPUs that are not discrete are disposed immediately because nothing keeps
                    // them.
                    gpus.Except(_gpus).ToList().ForEach(x => x.Dispose());

                    if (!_gpus.Any())
                        return false;

                    // Item2 is later used as a position into fanSensors, so it must match each
                    // GPU's position in this sequence.
                    var gpusWithIndexes = ADLXUniqueIdIndexFactory.GetIndexes(_gpus);

                    _tuning = _system.GetGPUTuningService();
                    _perf = _system.GetPerformanceMonitor();
                    _fans = gpusWithIndexes.Select(x => x.Item1).Where(_tuning.IsManualFanTuningSupported).ToDictionary(x => x.UniqueId, x => _tuning.GetManualFanTuning(x));

                    try
                    {
                        // Samples every 1000 ms with the smallest allowed history. The flag passed
                        // below tells each provider whether tracking is running.
                        _tracking = _perf.StartTracking(1000, _perf.GetHistorySizeRange().Min);
                    }
                    catch
                    {
                        _tracking?.Dispose();
                        _tracking = null;
                    }

                    _metricsProviders = gpusWithIndexes.Select(x => new GPUMetricsProvider(_perf, x.Item1, _tracking != null)).ToArray();

                    // Every array is built by zipping the GPUs with their providers, so entry i of
                    // each array refers to the same GPU.
                    var fanSensors = gpusWithIndexes.Zip(_metricsProviders, (gpuWithI, m) => new ADLXFanSensor(gpuWithI, m)).ToArray();
                    // Controls exist only for GPUs with a manual fan tuning entry, and each
                    // control is paired with that GPU's fan sensor.
                    var controls = gpusWithIndexes.Zip(_metricsProviders, (a, b) => new {gpuWithIndexes = a, metricsProvider = b}).Where(x => _fans.ContainsKey(x.gpuWithIndexes.Item1.UniqueId)).Select(x => new ADLXControl(x.gpuWithIndexes, _fans[x.gpuWithIndexes.Item1.UniqueId], fanSensors[x.gpuWithIndexes.Item2], x.metricsProvider)).ToArray();
                    ADLXTemperatureSensor[] hotspotSensors = gpusWithIndexes.Zip(_metricsProviders, (gpuWithI, m) => new HotspotTemperatureSensor(gpuWithI, m)).ToArray();
                    ADLXTemperatureSensor[] gpuTemperatureSensors = gpusWithIndexes.Zip(_metricsProviders, (gpuWithI, m) => new GPUTemperatureSensor(gpuWithI, m)).ToArray();
                    // Memory and intake sensors are added only when the provider reports support
                    // for them.
                    var memoryTemperatureSensors = gpusWithIndexes.Zip(_metricsProviders, (a, b) => new {gpuWithIndexes = a, metricsProvider = b}).Where(x => x.metricsProvider.SupportsMemoryTemperature).Select(x => new GPUMemoryTemperatureSensor(x.gpuWithIndexes, x.metricsProvider)).ToArray();
                    var intakeTemperatureSensors = gpusWithIndexes.Zip(_metricsProviders, (a, b) => new {gpuWithIndexes = a, metricsProvider = b}).Where(x => x.metricsProvider.SupportsIntakeTemperature).Select(x => new GPUIntakeTemperatureSensor(x.gpuWithIndexes, x.metricsProvider)).ToArray();

                    foreach (var x in controls)
                        _controlSensors.Add(x);

                    foreach (var x in fanSensors)
                        _speedSensors.Add(x);
                    
                    foreach (var x in hotspotSensors.Concat(gpuTemperatureSensors).Concat(memoryTemperatureSensors).Concat(intakeTemperatureSensors))
                        _tempSensors.Add(x);

                    return true;
                }
                catch (Exception e)
                {
                    _logger.Log(e, "Open");
                    // A failure with orphan objects tears down in terminate-only mode, without
                    // disposing the child objects.
                    DisposeAll(e is ADLXResultException aDLXEx && aDLXEx.ADLXResult == ADLX_RESULT.ADLX_ORPHAN_OBJECTS);
                    _incompatibleDriver = false;
                    return false;
                }
            }
        }

        public void Update()
        {
            lock (_lock)
            {
                if (!_initialized || _requestRefresh)
                    return;

                try
                {
                    // This is non-null whenever _initialized is true and the flag is unset,
                    // because Open reached this point or returned false before any sensors
                    // existed.
                    foreach (var metricsProvider in _metricsProviders!)
                        metricsProvider.UpdateMetrics();
                }
                catch (ADLXResultException e) when (e.ADLXResult == ADLX_RESULT.ADLX_ORPHAN_OBJECTS)
                {
                    _requestRefresh = true;
                }
            }

            // Raised after the lock is released, so handlers don't run while holding it.
            if (_requestRefresh)
                RefreshRequested?.Invoke(this, EventArgs.Empty);
        }

        internal bool IsAvailable(bool incompatibleDriver = false)
        {
            // A probe runs when the provider is not open and has no positive cached answer, or
            // when the driver mode differs from the last one. For example, repeated calls with the
            // same mode after a false result probe again every time, while a true result is
            // reused.
            if (!(_initialized || _isAvailable == true) || incompatibleDriver != _incompatibleDriver)
            {
                bool supported = false;
                bool initialized = false;
                var wrapper = new ADLXWrapper.ADLXWrapper();
                try
                {
                    // Declared inside the try, so the child objects are disposed before the
                    // finally block terminates the wrapper.
                    using var disposable = new CompositeDisposable();
                    if (incompatibleDriver)
                        wrapper.InitializeWithIncompatibleDriver();
                    else
                        wrapper.Initialize();
                        
                    initialized = true;
                    var system = wrapper.GetSystemServices().DisposeWith(disposable);
                    var perf = system.GetPerformanceMonitor().DisposeWith(disposable);

                    foreach (var gpu in system.GetGPUs().Select(x => x.DisposeWith(disposable)).ToList())
                    {
                        if (gpu.Type == ADLX_GPU_TYPE.GPUTYPE_DISCRETE)
                        {
                            var support = perf.GetSupportedGPUMetrics(gpu).DisposeWith(disposable);
                            // The answer is true as soon as one discrete GPU supports both
                            // temperature and fan speed metrics.
                            supported = support.IsSupportedGPUTemperature() && support.IsSupportedFanSpeed();
                            if (supported)
                                break;
                        }
                    }

                    return supported;
                }
                catch
                {
                    supported = false;
                    return false;
                }
                finally
                {
                    // The result and the mode are recorded even when an exception is thrown; Open
                    // later uses this mode.
                    _isAvailable = supported;
                    _incompatibleDriver = incompatibleDriver;
                    if (initialized)
                        wrapper.Terminate();
                    wrapper.Dispose();
                }
            }

            // While open, this returns true without probing.
            return _initialized || _isAvailable.GetValueOrDefault();
        }
    }
}

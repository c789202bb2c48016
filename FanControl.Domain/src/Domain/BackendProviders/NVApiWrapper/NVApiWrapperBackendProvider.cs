/*
 * Discovers NVIDIA GPUs through NvAPIWrapper and exposes their temperature, fan RPM and fan
 * control sensors as one backend. Open initializes the library and builds sensors for standard and
 * TCC GPUs. It pairs each control with the fan at the same GPU and cooler indexes. On any failure
 * it records and logs the error and empties the lists. Update reads every sensor while the shared
 * state is Opened and raises RefreshRequested while it is Failed. Close resets the controls and
 * unloads the library. Open, Close, Update and IsAvailable all run under one lock.
 */
using FanControl.Serializable;
using NvAPIWrapper;
using NvAPIWrapper.GPU;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using FanControl.Serializable.Interfaces;
using NvAPIWrapper.Native.Exceptions;
using NvAPIWrapper.Native.General;

namespace FanControl.Domain.BackendProviders.NVApiWrapper
{
    public class NVApiWrapperBackendProvider : IBackendProvider
    {
        private readonly ILogger _logger;

        public event EventHandler RefreshRequested;

        private readonly List<NVApiControlSensor> _controlSensors = new List<NVApiControlSensor>();
        /// <summary>
        /// Filled in the order temperatures, fans, controls; Update reads the sensors in that
        /// order.
        /// </summary>
        private readonly List<INvAPISensorSource> _allSensors = new List<INvAPISensorSource>();

        private readonly object _lock = new object();
        /// <summary>
        /// Passed to every sensor, so their exception handling can move the whole backend to
        /// Failed.
        /// </summary>
        private readonly NvAPIWrapperStateController _state = new NvAPIWrapperStateController();
        public SerializableNvApiWrapperSettings Settings { get; set; } = new SerializableNvApiWrapperSettings() { Enabled = true };

        public NVApiWrapperBackendProvider(ILogger logger)
        {
            _logger = logger;
        }

        public IEnumerable<IControlSensorSource> ControlSensors => _controlSensors;
        public IEnumerable<ISensorSource> AllSensors => _allSensors;

        public string Name => "NVApi";

        public bool IsAvailable()
        {
            lock (_lock)
            {
                return _state.IsAvailable();
            }
        }

        [SuppressMessage("ReSharper", "AccessToModifiedClosure")]
        public bool Open()
        {
            if (!Settings.Enabled)
            {
                // Thrown before the try, so a disabled Open is an exception to the caller, not a
                // false result.
                throw new Exception("NvAPIWrapper is disabled but was opened.");
            }

            lock (_lock)
            {
                try
                {
                    _state.Initialize();

                    // Either list is empty when the API reports no NVIDIA device.
                    PhysicalGPU[] physicalGPUs = GetPhysicalGPUs().Concat(GetTCCPhysicalGPUs()).ToArray();
                    PhysicalGPU[] coolerGPUs = physicalGPUs.Where(gpu =>
                    {
                        try
                        {
                            // GPUs whose cooler query reports NotSupported get no fan or control
                            // sensors but still get temperature sensors. Other exceptions reach
                            // the catch below.
                            return gpu.CoolerInformation.Coolers.Count() > 0;
                        }
                        catch (NVIDIAApiException ex) when (ex.Status == Status.NotSupported)
                        {
                            return false;
                        }
                    }).ToArray();

                    // gpuIndex counts only GPUs with coolers, while temperature sensors count all
                    // GPUs. With a cooler-less GPU first, the second GPU's fans use index 0 but
                    // its temperatures use 1.
                    var fans = coolerGPUs
                        .SelectMany((g, gpuIndex) => g.CoolerInformation.Coolers
                            .Select((_, i) => new NVApiFanSensor(g.CoolerInformation, gpuIndex, i, _state)))
                        .ToArray();
                    var controls = coolerGPUs
                        .SelectMany((g, gpuIndex) => g.CoolerInformation.Coolers.Select((_, coolerIndex) =>
                            new NVApiControlSensor(g.CoolerInformation, fans
                                    .FirstOrDefault(x =>
                                    {
                                        (int gpuIndex, int coolerIndex) t = x.Indexes;
                                        // Both indexes must match; with no match the control gets
                                        // a null paired fan.
                                        return t.gpuIndex == gpuIndex && t.coolerIndex == coolerIndex;
                                    }),
                            gpuIndex, coolerIndex, Settings.ZeroRPMOverride, _state)))
                        .ToArray();
                    var tempSensors = physicalGPUs.SelectMany((g, gpuIndex) =>
                        g.ThermalInformation.ThermalSensors.Select(ts =>
                            new NVApiTempSensor(ts, gpuIndex, g, _state)))
                        .ToArray();

                    _controlSensors.AddRange(controls);
                    _allSensors.AddRange(tempSensors);
                    _allSensors.AddRange(fans);
                    _allSensors.AddRange(controls);
                    // Refreshes every sensor once more before Open returns; the sensor
                    // constructors have already read once.
                    Update();
                }
                catch (Exception ex)
                {
                    // Leaves the state Failed with this exception. The lists are cleared so a
                    // failed Open exposes no partial set of sensors.
                    _state.HandleException(ex);
                    _logger.Log(ex, nameof(Open));
                    _controlSensors.Clear();
                    _allSensors.Clear();
                    return false;
                }
            }

            return true;
        }

        public void Close()
        {
            lock (_lock)
            {
                try
                {
                    // Controls are reset before the lists are dropped. The finally unloads the
                    // library and sets Closed even if a Reset throws.
                    _controlSensors.ForEach(c => c.Reset());
                    _controlSensors.Clear();
                    _allSensors.Clear();
                }
                finally
                {
                    _state.Unload();
                }
            }
        }

        public void Update()
        {
            lock (_lock)
            {
                switch (_state.State)
                {
                    case NvAPIWrapperState.Closed:
                        return;
                    case NvAPIWrapperState.Failed:
                        // In the Failed state no sensor is read, and RefreshRequested is raised
                        // again on every Update call until the state changes.
                        _logger.Log(_state.Exception, "NVAPIWrapper is in failed state, requesting refresh");
                        RefreshRequested?.Invoke(this, EventArgs.Empty);
                        return;
                    case NvAPIWrapperState.Opened:
                    // Any state other than Closed or Failed reads all sensors.
                    default:
                        try
                        {
                            foreach (INvAPISensorSource sensor in _allSensors)
                            {
                                sensor.Update();
                            }
                        }
                        catch (NVIDIAApiException ex)
                        {
                            // A sensor that rethrows stops the loop, so sensors later in the list
                            // keep their old values for this cycle.
                            _state.HandleNVIDIAApiException(ex);
                            _logger.Log(ex, nameof(Update));
                        }
                        break;
                }
            }
        }

        private PhysicalGPU[] GetPhysicalGPUs()
        {
            try
            {
                return PhysicalGPU.GetPhysicalGPUs().ToArray();
            }
            catch (NVIDIAApiException ex) when (ex.Status == Status.NvidiaDeviceNotFound)
            {
                // No device means an empty list, not an error; other statuses reach Open's catch.
                return Array.Empty<PhysicalGPU>();
            }
        }

        private PhysicalGPU[] GetTCCPhysicalGPUs()
        {
            try
            {
                return PhysicalGPU.GetTCCPhysicalGPUs().ToArray();
            }
            catch (NVIDIAApiException ex) when (ex.Status == Status.NvidiaDeviceNotFound)
            {
                return Array.Empty<PhysicalGPU>();
            }
        }
    }
}

/*
 * Wraps a LibreHardwareMonitor Computer as a sensor and fan-control backend. Open builds the
 * Computer from Settings and uses reflection to switch off or strip parts of the library (NVML,
 * NVIDIA or AMD GPU groups, selected NVIDIA sensors, the CPU time stamp counter, an embedded
 * controller). It then reads every sensor once, splits them into plain and control sensors, and
 * subscribes to hardware and sensor add/remove events. The event handlers only queue sensors;
 * Update applies those queues under _lock, raising SensorChanged or RefreshRequested, and
 * otherwise visits the computer to refresh values. LHMControlSensor pairs a control with its fan
 * RPM sensor and nudges its value on the first write.
 */
using FanControl.Serializable;
using FanControl.Serializable.Interfaces;
using LibreHardwareMonitor.Hardware;
using LibreHardwareMonitor.Hardware.Cpu;
using LibreHardwareMonitor.Hardware.Motherboard.Lpc.EC;
using LibreHardwareMonitor.Hardware.Storage;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace FanControl.Domain.BackendProviders.LHM
{
    /// <summary>
    /// Open must succeed before Update does any work, and Close can run at any point, including
    /// from Open's own failure paths. _lock guards the Computer and the sensor lists between Open,
    /// Update and Close.
    /// </summary>
    public class LHMBackendProvider : IBackendProvider, ISensorProvider
    {
        public SerializableLibreHardwareMonitorSettings Settings { get; set; } = new SerializableLibreHardwareMonitorSettings();
        /// <summary>
        /// Created in Open. Update returns early while it is null.
        /// </summary>
        private IVisitor? _visitor;
        private readonly ILogger _logger;
        private Computer? _computer;
        /// <summary>
        /// Set when NVIDIA GPU hardware appears after Open. The next Update clears it and raises
        /// RefreshRequested instead of reading values.
        /// </summary>
        private bool _requestRefresh = false;

        public event EventHandler? RefreshRequested;
        public event Action? SensorChanged;
        private readonly object _lock = new object();
        private readonly List<LHMControlSensor> _controlSensors = new List<LHMControlSensor>();
        private readonly List<LHMSensor> _allSensors = new List<LHMSensor>();
        /// <summary>
        /// Resolved once for the class by finding the library type named "Sensor" and its private
        /// "_values" field. DisableSensorHistory overwrites that field with an empty list.
        /// </summary>
        private static FieldInfo _sensorValuesField = Assembly.GetAssembly(typeof(Computer)).GetTypes().FirstOrDefault(x => x.Name.Equals("Sensor")).GetField("_values", BindingFlags.Instance | BindingFlags.NonPublic);
        /// <summary>
        /// Filled by the hardware and sensor event handlers and drained only inside Update under
        /// _lock, so changes are applied on the next Update call rather than when the event fires.
        /// </summary>
        private List<ISensor> _sensorsAdded = new List<ISensor>();
        private List<ISensor> _sensorsRemoved = new List<ISensor>();

        public LHMBackendProvider(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Read both while opening (group removal) and by every sensor filter, so changing them
        /// after Open only affects sensors that are added later.
        /// </summary>
        public bool ExcludeNvidiaGPU { get; set; }
        public bool ExcludeAmdGPU { get; set; }

        public IEnumerable<IControlSensorSource> ControlSensors => _controlSensors;

        public IEnumerable<ISensorSource> AllSensors => _allSensors;

        public string Name => "LibreHardwareMonitor";

        /// <summary>
        /// Runs in two phases: building and trimming the Computer happens under _lock, then the
        /// first read and the sensor lists are set up outside it. In either phase an exception
        /// closes everything, is logged and makes Open return false.
        /// </summary>
        public bool Open()
        {
            lock (_lock)
            {
                try
                {
                    _computer = new Computer()
                    {
                        IsMotherboardEnabled = Settings.Motherboard,
                        IsGpuEnabled = Settings.GPU,
                        IsCpuEnabled = Settings.CPU,
                        IsMemoryEnabled = Settings.Memory,
                        IsControllerEnabled = Settings.Controller,
                        IsStorageEnabled = Settings.Storage,
                        IsPsuEnabled = Settings.PSU,
                        IsPowerMonitorEnabled = Settings.PowerMonitor
                    };

                    // A null interval becomes one minute, so the count is 60. A 90-second setting
                    // gives 90. The cast to uint drops fractions, so 1.5 seconds gives 1.
                    StorageDevice.SmartUpdateCycleCount = (uint)(Settings.StorageUpdateInterval ?? TimeSpan.FromMinutes(1)).TotalSeconds;
                    StorageDevice.ExcludeUsbDevices = Settings.ExcludeUsbStorage;

                    _visitor = new UpdateVisitor();

                    // Runs before _computer.Open, so the static IsAvailable flag is already false
                    // while hardware is opened.
                    DeactivateNvidiaML();
                    _computer.Open();

                    // Group removal acts on the groups that exist once the Computer is open, so it
                    // has to come after _computer.Open.
                    if (ExcludeNvidiaGPU)
                        RemoveNvidiaGroup();

                    if (ExcludeAmdGPU)
                        RemoveAmdGroup();

                    // Both calls walk _computer.Hardware, so they also depend on the Computer
                    // already being open.
                    AmputateNvApi();
                    DeactivateTimeStampCounter();

                    if (!Settings.EmbeddedEC)
                    {
                        RemoveAsusEmbeddedEC();
                    }
                }
                catch (Exception ex)
                {
                    Close();
                    _logger.Log(ex, nameof(Open));
                    return false;
                }
            }
            try
            {
                // Waits for the ISA bus to be free before the first Update touches hardware.
                WaitForIsaMutex();
                Update();

                // History is cleared on the sensors present now. Sensors that arrive later get the
                // same treatment in Hardware_SensorAdded.
                DisableSensorHistory(GetAllSensors(_computer.Hardware));

                SubscribeToHardwareAndSensor();
                var allSensors = GetAllSensors(_computer.Hardware);
                // Plain sensors are built first so that the fan RPM sensors exist for pairing. The
                // control sensors are then appended to _allSensors too, so _allSensors ends up
                // holding both kinds.
                _allSensors.AddRange(GetNonControlSensors(allSensors));
                var fanSensors = _allSensors.Where(x => x.Type == BackendSensorType.RPM).ToList();
                _controlSensors.AddRange(GetControlSensors(allSensors, fanSensors));
                _allSensors.AddRange(_controlSensors);
            }
            catch (Exception ex)
            {
                Close();
                _logger.Log(ex, nameof(Open));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs on a library event. NVIDIA hardware is not queued here; it only flags a full
        /// refresh on the next Update.
        /// </summary>
        private void Computer_HardwareAdded(IHardware hardware)
        {
            //Nvidia sensors are added after hardware is added for some reason.
            if (!ExcludeNvidiaGPU && hardware.HardwareType == HardwareType.GpuNvidia)
            {
                lock (_lock)
                {
                    _requestRefresh = true;
                }
                return;
            }

            SubscribeToSensor(hardware);

            // Queues every sensor of this hardware and its subhardware, of any type. The
            // subscription above also routes that hardware's later sensor events into the same
            // queues.
            _sensorsAdded.AddRange(GetAllSensors(new[] { hardware }));
        }

        private void Computer_HardwareRemoved(IHardware hardware)
        {
            UnsubscribeFromSensor(hardware);

            _sensorsRemoved.AddRange(GetAllSensors(new[] { hardware }));
        }

        /// <summary>
        /// Keeps everything except Control sensors and drops excluded GPU vendors. For example,
        /// with ExcludeAmdGPU true an AMD GPU temperature sensor is dropped while a CPU temperature
        /// sensor is kept. The result is lazy and creates new wrappers each time it is enumerated.
        /// </summary>
        private IEnumerable<LHMSensor> GetNonControlSensors(IEnumerable<ISensor> allSensors)
        {
            return allSensors.Where(x => x.SensorType != SensorType.Control)
                .Where(s => !this.ExcludeNvidiaGPU || s.Hardware.HardwareType != HardwareType.GpuNvidia)
                .Where(s => !this.ExcludeAmdGPU || s.Hardware.HardwareType != HardwareType.GpuAmd)
                .Select(s => new LHMSensor(s));
        }

        /// <summary>
        /// Control sensors with a null Control object are skipped, so every wrapper has an object
        /// to write to. Pairing uses only the fan sensors passed in.
        /// </summary>
        private IEnumerable<LHMControlSensor> GetControlSensors(IEnumerable<ISensor> allSensors, IReadOnlyCollection<LHMSensor> fanSensors)
        {
            return allSensors
                .Where(x => x.SensorType == SensorType.Control)
                .Where(x => x.Control != null)
                .Where(s => !this.ExcludeNvidiaGPU || s.Hardware.HardwareType != HardwareType.GpuNvidia)
                .Where(s => !this.ExcludeAmdGPU || s.Hardware.HardwareType != HardwareType.GpuAmd)
                .Select(c => GetControlSensor(c, fanSensors));
        }

        /// <summary>
        /// Recurses, so every level of subhardware reports its sensor changes.
        /// </summary>
        private void SubscribeToSensor(IHardware hardware)
        {
            hardware.SensorAdded += Hardware_SensorAdded;
            hardware.SensorRemoved += Hardware_SensorRemoved;

            foreach (IHardware subhardware in hardware.SubHardware)
                SubscribeToSensor(subhardware);
        }

        private void UnsubscribeFromSensor(IHardware hardware)
        {
            hardware.SensorAdded -= Hardware_SensorAdded;
            hardware.SensorRemoved -= Hardware_SensorRemoved;

            foreach (IHardware subhardware in hardware.SubHardware)
                UnsubscribeFromSensor(subhardware);
        }

        private void Hardware_SensorAdded(ISensor sensor)
        {
            DisableSensorHistory(sensor);

            // Only control, temperature and fan sensors are queued. Other types, such as loads or
            // clocks, still have their history disabled but are not tracked.
            if (sensor.SensorType == SensorType.Control || sensor.SensorType == SensorType.Temperature || sensor.SensorType == SensorType.Fan)
            {
                _sensorsAdded.Add(sensor);
            }
        }

        private void Hardware_SensorRemoved(ISensor sensor)
        {
            if (sensor.SensorType == SensorType.Control || sensor.SensorType == SensorType.Temperature || sensor.SensorType == SensorType.Fan)
            {
                _sensorsRemoved.Add(sensor);
            }
        }

        private void SubscribeToHardwareAndSensor()
        {
            _computer.HardwareAdded += Computer_HardwareAdded;
            _computer.HardwareRemoved += Computer_HardwareRemoved;

            foreach (var hardware in _computer.Hardware)
                SubscribeToSensor(hardware);
        }

        /// <summary>
        /// Guards against a second Close, since Close sets _computer to null.
        /// </summary>
        private void UnsubscribeFromHardwareAndSensors()
        {
            if (_computer == null)
                return;

            _computer.HardwareAdded -= Computer_HardwareAdded;
            _computer.HardwareRemoved -= Computer_HardwareRemoved;

            foreach (var hardware in _computer.Hardware)
                UnsubscribeFromSensor(hardware);
        }

        /// <summary>
        /// Finds the library's "Mutexes" type and calls WaitIsaBus with 1000. If it reports
        /// success, the mutex is released at once, so the call only waits for the bus to be free
        /// and holds nothing afterwards. If the type or either method is missing, it returns
        /// silently.
        /// </summary>
        private static void WaitForIsaMutex()
        {
            var mutexType = Assembly.GetAssembly(typeof(Computer))?.GetTypes().FirstOrDefault(t => t.Name == "Mutexes");
            if (mutexType == null)
                return;

            var isaMethod = mutexType.GetMethod("WaitIsaBus", BindingFlags.Public | BindingFlags.Static);
            var releaseMutex = mutexType.GetMethod("ReleaseIsaBus", BindingFlags.Public | BindingFlags.Static);
            if (isaMethod == null || releaseMutex == null)
                return;

            if (isaMethod.Invoke(null, new object[] { 1000 }) is bool result && result)
            {
                releaseMutex.Invoke(null, Array.Empty<object>());
            }
        }

        /// <summary>
        /// Acts only when the last subhardware of the first motherboard is an EmbeddedController.
        /// It then writes an array without that controller into the SubHardware property's hidden
        /// field, so later enumeration no longer sees it.
        /// </summary>
        private void RemoveAsusEmbeddedEC()
        {
            var motherboard = _computer.Hardware.FirstOrDefault(x => x.HardwareType == HardwareType.Motherboard);
            if (motherboard == null)
                return;

            var embeddedController = motherboard.SubHardware.LastOrDefault() as EmbeddedController;
            if (embeddedController == null)
                return;

            var fieldInfoHardware = motherboard.GetType().GetField(GetBackingFieldName(nameof(IHardware.SubHardware)), BindingFlags.Instance | BindingFlags.NonPublic);
            fieldInfoHardware.SetValue(motherboard, motherboard.SubHardware.Except(new[] { embeddedController }).ToArray());
        }

        /// <summary>
        /// NVIDIA controls get the NvidiaLHMControlSensor subtype, which also receives
        /// Settings.ZeroRPMOverride. All other hardware uses the base wrapper.
        /// </summary>
        private LHMControlSensor GetControlSensor(ISensor sensor, IReadOnlyCollection<LHMSensor> fanSensors)
        {
            if (sensor.Hardware.HardwareType == HardwareType.GpuNvidia)
                return new NvidiaLHMControlSensor(sensor, Settings.ZeroRPMOverride, fanSensors);

            return new LHMControlSensor(sensor, fanSensors);
        }

        private void DisableSensorHistory(IEnumerable<ISensor> sensors)
        {
            foreach (ISensor sensor in sensors)
                DisableSensorHistory(sensor);
        }
        private void DisableSensorHistory(ISensor sensor)
        {
            // Sets a zero time window and replaces the stored values with an empty list, so the
            // sensor keeps no history.
            sensor.ValuesTimeWindow = TimeSpan.Zero;
            _sensorValuesField.SetValue(sensor, new List<SensorValue>());
        }

        /// <summary>
        /// Removes the first group whose runtime type is named "NvidiaGroup" through Computer's
        /// private Remove method. The loop stops right after the removal, so it does not keep
        /// enumerating a list that was just changed.
        /// </summary>
        private void RemoveNvidiaGroup()
        {
            var type = typeof(Computer);
            var groups = type.GetField("_groups", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_computer) as IList;
            var removeMethod = type.GetMethod("Remove", BindingFlags.Instance | BindingFlags.NonPublic);

            foreach (var nvidiaGroup in groups)
            {
                if (nvidiaGroup.GetType().Name != "NvidiaGroup") continue;

                removeMethod.Invoke(_computer, new[] { nvidiaGroup });
                break;
            }
        }

        /// <summary>
        /// Same approach as RemoveNvidiaGroup, matching the type name "AmdGpuGroup" instead.
        /// </summary>
        private void RemoveAmdGroup()
        {
            var type = typeof(Computer);
            var groups = type.GetField("_groups", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_computer) as IList;
            var removeMethod = type.GetMethod("Remove", BindingFlags.Instance | BindingFlags.NonPublic);

            foreach (var amdGroup in groups)
            {
                if (amdGroup.GetType().Name != "AmdGpuGroup") continue;

                removeMethod.Invoke(_computer, new[] { amdGroup });
                break;
            }
        }

        public void Close()
        {
            lock (_lock)
            {
                // Reset has to run before Clear, because after Clear there would be nothing left
                // to return to default control.
                _controlSensors.ForEach(c => c.Reset()); //Restore Fan to defaults
                _controlSensors.Clear();
                _allSensors.Clear();
                UnsubscribeFromHardwareAndSensors();
                _computer?.Close();
                _computer = null;
            }
        }

        /// <summary>
        /// Processing order: a pending refresh request wins, then removals, then additions. A pass
        /// that adds sensors returns without visiting, so values are refreshed on the following
        /// call.
        /// </summary>
        public void Update()
        {
            // Checked outside and again inside the lock. After Close sets _computer to null, Update does nothing.
            if (_computer == null || _visitor == null)
                return;
            
            lock (_lock)
            {
                if (_computer == null || _visitor == null)
                    return;

                try
                {
                    if (_requestRefresh)
                    {
                        _requestRefresh = false;
                        _logger.Log("LHM is in failed state, requesting refresh");
                        RefreshRequested?.Invoke(this, EventArgs.Empty);
                        return;
                    }

                    if (_sensorsRemoved.Count > 0)
                    {
                        // Removed sensors are wrapped in LHMSensor so that their Identifier has
                        // the same form as the tracked entries. A removed control sensor can match
                        // in both lists, which gives removedCount 2.
                        var removedIds = new HashSet<string>(_sensorsRemoved.Select(x => new LHMSensor(x).Identifier));
                        _sensorsRemoved.Clear();
                        var removedCount = _controlSensors.RemoveAll(x => removedIds.Contains(x.Identifier));
                        removedCount += _allSensors.RemoveAll(x => removedIds.Contains(x.Identifier));
                        if (removedCount > 0)
                        {
                            SensorChanged?.Invoke();
                        }
                    }

                    if (_sensorsAdded.Count > 0)
                    {
                        // RPM sensors from this same batch are used for pairing the new controls.
                        var sensors = GetNonControlSensors(_sensorsAdded).ToArray();
                        var controls = GetControlSensors(_sensorsAdded, sensors.Where(s => s.Type == BackendSensorType.RPM).ToArray()).ToArray();
                        _sensorsAdded.Clear();
                        // If filtering leaves nothing, for example when every new sensor belongs
                        // to an excluded GPU, the queue is still cleared and this call returns
                        // without reading values.
                        if (!controls.Any() && !sensors.Any())
                        {
                            return;
                        }

                        var newIdentifiers = string.Join(Environment.NewLine, controls.Concat(sensors).Select(x => x.Identifier));
                        _logger.Log($"LHM detected new sensors and asked for a refresh: {newIdentifiers}");
                        _controlSensors.AddRange(controls);
                        _allSensors.AddRange(sensors);
                        SensorChanged?.Invoke();
                        return;
                    }
                    // Refreshes sensor values. A TimeoutException from this try block is
                    // swallowed, so a call that times out simply skips this cycle.
                    _visitor.VisitComputer(_computer);
                }
                catch (TimeoutException)
                {
                }
                return;
            }
        }

        /// <summary>
        /// Sets the hidden field of HasTimeStampCounter to false on each GenericCpu found in the
        /// open hardware.
        /// </summary>
        private void DeactivateTimeStampCounter()
        {
            var cpus = _computer.Hardware.OfType<GenericCpu>();
            var hasTimeStampCounterField = typeof(GenericCpu).GetField(GetBackingFieldName(nameof(GenericCpu.HasTimeStampCounter)), BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (var cpu in cpus)
            {
                hasTimeStampCounterField.SetValue(cpu, false);
            }
        }

        /// <summary>
        /// Finds the library type named "NvidiaML" and sets its static IsAvailable property to
        /// false.
        /// </summary>
        private static void DeactivateNvidiaML()
        {
            var type = Assembly.GetAssembly(typeof(Computer)).GetTypes().FirstOrDefault(t => t.Name == "NvidiaML");
            var isAvailableProperty = type.GetProperty("IsAvailable", BindingFlags.Static | BindingFlags.Public);

            isAvailableProperty.SetValue(null, false);
        }

        /// <summary>
        /// For each listed field name that exists on the library's NvidiaGpu type, this deactivates
        /// the sensors that field holds on every NVIDIA GPU. Field names the type lacks are
        /// skipped.
        /// </summary>
        private void AmputateNvApi()
        {
            var type = Assembly.GetAssembly(typeof(Computer)).GetTypes().FirstOrDefault(t => t.Name == "NvidiaGpu");

            // Fields that causes all of the manual updates of GPU sensors, disabling them means less interactions with nvapi.dll
            var fieldNames = new[] {
                "_clocks","_gpuDedicatedMemoryUsage","_gpuNodeUsage","_gpuSharedMemoryUsage","_loads","_memoryFree","_memoryTotal",
                "_memoryUsed","_memoryLoad","_pcieThroughputRx","_pcieThroughputTx","_powers","_powerUsage"
            };
            
            var gpus = _computer.Hardware.Where(x => x.HardwareType == HardwareType.GpuNvidia).ToList();
            var deactivate = typeof(global::LibreHardwareMonitor.Hardware.Hardware).GetMethod("DeactivateSensor", BindingFlags.Instance | BindingFlags.NonPublic);

            foreach (var fieldName in fieldNames)
            {
                var fieldInfo = type.GetField(fieldName, BindingFlags.NonPublic | BindingFlags.Instance);
                if (fieldInfo == null) continue;

                gpus.ForEach(gpu =>
                {
                    var fieldValue = fieldInfo.GetValue(gpu);
                    // A field can hold a single sensor or a collection of them, so both forms are
                    // handled. A null value matches neither branch and is ignored.
                    if (fieldValue is IEnumerable sensors)
                    {
                        foreach (ISensor sensor in sensors)
                        {
                            deactivate.Invoke(gpu, new[] {sensor});
                        }
                    }
                    else if (fieldValue is ISensor sensor)
                        deactivate.Invoke(gpu, new[] { sensor });
                });
            }
        }

        /// <summary>
        /// Follows Parent links up to the root hardware. A null input returns null.
        /// </summary>
        private IHardware GetOldestParent(IHardware? hardware)
        {
            if (hardware == null)
                return null;
            if (hardware.Parent == null)
                return hardware;
            return GetOldestParent(hardware.Parent);
        }

        /// <summary>
        /// Collects sensors level by level. For example, a board with no sensors of its own and one
        /// subhardware with 3 sensors gives 0 sensors at the first level and 3 at the next, then
        /// stops on the empty third level. Null sensors are filtered out.
        /// </summary>
        private static IReadOnlyCollection<ISensor> GetAllSensors(IList<IHardware> hardware)
        {
            if (hardware.Count == 0)
                return new List<ISensor>();

            var subHardwareSensors = GetAllSensors(hardware.SelectMany(x => x.SubHardware).ToList());
            return hardware.SelectMany(x => x.Sensors).Concat(subHardwareSensors).Where(x => x != null).ToArray();
        }

        /// <summary>
        /// Builds the hidden field name C# uses for an auto-property, for example "SubHardware"
        /// becomes "&lt;SubHardware&gt;k__BackingField".
        /// </summary>
        private static string GetBackingFieldName(string propertyName)
        {
            return $"<{propertyName}>k__BackingField";
        }

        /// <summary>
        /// Uses _computer directly, so it is only meaningful while the provider is open.
        /// </summary>
        internal string GetReport()
        {
            return _computer.GetReport();
        }
    }
    /// <summary>
    /// Wraps one controllable sensor. Its writes go through the library Control object, and it
    /// keeps a pairing with a fan speed sensor.
    /// </summary>
    public class LHMControlSensor : LHMSensor, IControlSensorSource
    {
        private bool _wasSet;
        public LHMControlSensor(ISensor sensor, IReadOnlyCollection<LHMSensor> fanSensors) : base(sensor)
        {
            switch (sensor.Hardware.HardwareType)
            {
                case HardwareType.GpuNvidia:
                case HardwareType.GpuAmd:
                case HardwareType.Cooler:
                    // Builds the expected fan identifier by replacing every "control" with "fan",
                    // so "x/control/1" becomes "x/fan/1".
                    string fanSensorIdentifier = sensor.Identifier.ToString().Replace(SensorType.Control.ToString().ToLowerInvariant(), SensorType.Fan.ToString().ToLowerInvariant());
                    foreach (LHMSensor fanSensor in fanSensors)
                    {
                        if (fanSensor.Identifier.ToString() == fanSensorIdentifier && fanSensor.Type == BackendSensorType.RPM)
                        {
                            // Takes the first matching RPM sensor. Hardware types not listed in
                            // the switch leave PairedFanSensor null.
                            PairedFanSensor = fanSensor;
                            return;
                        }
                    }
                    break;
            }
        }

        public ISensorId? PairedFanSensor { get; internal set; }

        /// <summary>
        /// In software mode it first writes a shifted value and then returns the control to its
        /// default.
        /// </summary>
        public void Reset()
        {
            if (_sensor.Control?.ControlMode == ControlMode.Software)
                ForceValueChange(_sensor.Control.SoftwareValue);

            _sensor.Control.SetDefault();
        }

        /// <summary>
        /// Only on the first call, if the current reading and the target truncate to the same
        /// integer, a shifted value is written first. For example, a reading of 40.7 and val 40.2
        /// both give 40, so 41.2 is written and then 40.2. A null reading counts as 0.
        /// </summary>
        public virtual void Set(float val)
        {
            if (!_wasSet)
            {
                if ((int)(_sensor.Value ?? 0) == (int)val)
                {
                    ForceValueChange(val);
                }
                _wasSet = true;
            }
            _sensor.Control.SetSoftware(val);
        }

        private void ForceValueChange(float value)
        {
            // The result always differs from the input. For example, 50 becomes 51, 98.5 becomes
            // 99.5, and 99 or 100 become 98.
            var shiftedValue = value >= 99 ? 98 : value + 1;
            _sensor.Control.SetSoftware(shiftedValue);
        }
    }
}

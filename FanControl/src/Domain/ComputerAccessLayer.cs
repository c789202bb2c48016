/*
 * Wraps LibreHardwareMonitor, and NvAPIWrapper when an NVIDIA GPU is present, into lists of
 * control, temperature and fan sensors. Initialize opens the hardware, switches off two library
 * internals by reflection, loads .sensor files from the working directory and fills the lists.
 * Close empties them, and Refresh runs Close then Initialize. Update reads every source under the
 * shared lock, compares each value with a snapshot and raises OnUpdate with the identifiers that
 * changed. A resume from sleep resets every control sensor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using LibreHardwareMonitor.Hardware;
using LibreHardwareMonitor.Hardware.Storage;
using Microsoft.Win32;
using NvAPIWrapper;
using NvAPIWrapper.GPU;
using HardwareType = LibreHardwareMonitor.Hardware.HardwareType;

namespace FanControl.Domain;

public class ComputerAccessLayer : IComputerAccessLayer, IDisposable
{
    private readonly List<Models.FileSensor> _fileSensors = new();
    private readonly ILogger _logger;
    /// <summary>
    /// Guards _computer and the sensor lists; Initialize, Close and Update all take it, so a
    /// refresh cannot interleave with a poll.
    /// </summary>
    private readonly object _lock = new();
    private readonly List<Models.ISensor> _tempSensors = new();
    private readonly IVisitor _visitor = new UpdateVisitor();
    private readonly List<Models.ISensor> _fanSensors = new();
    private readonly List<Models.IControlSensor> _controlSensors = new();
    private Computer? _computer = null!;
    private bool _disposed;
    /// <summary>
    /// NVAPI sensors that need explicit polling; UpdateSensors calls Update on each after the
    /// LibreHardwareMonitor traversal.
    /// </summary>
    private Models.IUpdate[] _updates = [];
    /// <summary>
    /// Read by Initialize when it builds the Computer; SetDisableStorageSensors changes only this
    /// flag.
    /// </summary>
    private bool _isStorageEnabled = true;

    public ComputerAccessLayer(ILogger logger)
    {
        _logger = logger;

        // Stays subscribed across refreshes until Dispose removes it.
        SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
    }

    public void Refresh()
    {
        // Close must come first: Initialize only appends to the lists, so without the clear every
        // sensor would appear twice.
        Close();
        Initialize();
    }

    /// <summary>
    /// Returns false only when opening the hardware fails; each later step logs its exception and
    /// continues, so the lists may be partly filled while the result is still true. A null argument
    /// keeps the previous storage setting.
    /// </summary>
    public bool Initialize(bool? disableStorage = null)
    {
        lock (_lock)
        {
            try
            {
                if (disableStorage.HasValue)
                    _isStorageEnabled = !disableStorage.Value;

                _computer = new Computer
                {
                    IsMotherboardEnabled = true,
                    IsGpuEnabled = true,
                    IsCpuEnabled = true,
                    IsControllerEnabled = true,
                    IsStorageEnabled = _isStorageEnabled
                };
                _computer.Open();
            }
            catch (Exception ex)
            {
                _logger.Log(ex);
                return false;
            }

            try
            {
                // Both calls share one try, so an exception from the first skips the second;
                // DeactivateWMI needs Open to have filled _computer.Hardware.
                DeactivateNvidiaML();
                DeactivateWMI();
            }
            catch (Exception ex)
            {
                _logger.Log(ex);
            }

            try
            {
                _fileSensors.AddRange(GetFileSensors());
            }
            catch (Exception ex)
            {
                _logger.Log(ex);
            }


            // Set when NVAPI setup throws, which lets LibreHardwareMonitor's NVIDIA control
            // sensors into the list instead.
            var nvapiFailed = false;
            try
            {
                if (HasNvidia())
                {
                    NVIDIA.Initialize();
                    var gpu = PhysicalGPU.GetPhysicalGPUs();
                    // Coolers are addressed by index within each GPU, so a GPU with two coolers
                    // yields control and RPM sensors for indexes 0 and 1.
                    var fans = gpu.SelectMany(g => g.CoolerInformation.Coolers.Select((_, i) => new Models.NVApiControlSensor(g.CoolerInformation, i))).ToArray();
                    var temps = gpu.SelectMany(g => g.ThermalInformation.ThermalSensors.Select(ts => new Models.NVApiTempSensor(ts, g))).ToArray();
                    var rpms = gpu.SelectMany(g => g.CoolerInformation.Coolers.Select((_, i) => new Models.NVApiFanSensor(g.CoolerInformation, i))).ToArray();

                    _controlSensors.AddRange(fans);
                    _tempSensors.AddRange(temps);
                    _fanSensors.AddRange(rpms);

                    // Replaces the polled set rather than adding to it; file sensors are polled
                    // separately and LibreHardwareMonitor sensors by the traversal.
                    _updates = fans.Cast<Models.IUpdate>().Concat(temps).Concat(rpms).ToArray();
                }
            }
            catch (Exception ex)
            {
                nvapiFailed = true;
                _logger.Log(ex);
            }

            try
            {
                // Takes one reading from all sources before the LibreHardwareMonitor sensors are
                // wrapped.
                UpdateSensors();

                // Only sensors with a non-null Control can be driven; NVIDIA GPU controls are
                // skipped unless NVAPI failed, so each GPU fan appears once.
                _controlSensors.AddRange(GetAllSensorsOfType(SensorType.Control, _computer.Hardware)
                    .Where(s => s.Control != null)
                    .Where(s => nvapiFailed || s.Hardware.HardwareType != HardwareType.GpuNvidia)
                    .Select(s => new Models.LHMControlSensor(s))
                    .ToArray());

                // NVIDIA GPU temperatures and fans come only from NVAPI, even when NVAPI failed;
                // file sensors are appended after the hardware temperatures.
                _tempSensors.AddRange(GetAllSensorsOfType(SensorType.Temperature, _computer.Hardware)
                    .Where(s => s.Hardware.HardwareType != HardwareType.GpuNvidia)
                    .Select(s => new Models.LHMSensor(s))
                    .Concat(_fileSensors.Cast<Models.ISensor>()));

                _fanSensors.AddRange(GetAllSensorsOfType(SensorType.Fan, _computer.Hardware)
                    .Where(s => s.Hardware.HardwareType != HardwareType.GpuNvidia)
                    .Select(s => new Models.LHMSensor(s)));
            }
            catch (Exception ex)
            {
                _logger.Log(ex);
            }
        }

        return true;
    }
    
    public bool SetDisableStorageSensors(bool disable)
    {
        var enable = !disable;
        // Returns true only when the setting actually changes, telling the caller a Refresh is
        // needed for it to take effect.
        if (enable != _isStorageEnabled)
        {
            _isStorageEnabled = enable;
            return true;
        }
        return false;
    }

    public IReadOnlyCollection<Models.IControlSensor> ControlSensors => _controlSensors;
    public IReadOnlyCollection<Models.ISensor> TempSensors => _tempSensors;
    public IReadOnlyCollection<Models.ISensor> FanSensors => _fanSensors;

    public event Action<IReadOnlyCollection<string>>? OnUpdate;

    /// <summary>
    /// Joins the report of the first hardware found for each of six types; a missing type adds an
    /// empty string, so there are always six sections separated by five newlines.
    /// </summary>
    public string GetReport()
    {
        return (GetAllHardwareOfType(HardwareType.Motherboard, _computer.Hardware).FirstOrDefault()?.GetReport() ?? string.Empty) +
               Environment.NewLine +
               (GetAllHardwareOfType(HardwareType.Cpu, _computer.Hardware).FirstOrDefault()?.GetReport() ?? string.Empty) +
               Environment.NewLine +
               (GetAllHardwareOfType(HardwareType.GpuNvidia, _computer.Hardware).FirstOrDefault()?.GetReport() ?? string.Empty) +
               Environment.NewLine +
               (GetAllHardwareOfType(HardwareType.GpuAmd, _computer.Hardware).FirstOrDefault()?.GetReport() ?? string.Empty) +
               Environment.NewLine +
               (GetAllHardwareOfType(HardwareType.SuperIO, _computer.Hardware).FirstOrDefault()?.GetReport() ?? string.Empty) +
               Environment.NewLine +
               (GetAllHardwareOfType(HardwareType.Storage, _computer.Hardware).FirstOrDefault()?.GetReport() ?? string.Empty);
    }


    public void Update()
    {
        // Dispose sets _disposed before closing, so later polls return here instead of reading a
        // closed Computer.
        if (_disposed || _visitor == null) return;

        string[] changedIdentifiers;
        lock (_lock)
        {
            var sensors = TempSensors.Concat(FanSensors).Concat(ControlSensors).ToArray();
            // Identifiers must be unique across all three lists, or ToDictionary throws. Nullable
            // Equals treats two nulls as equal, so a sensor that stays unread is never reported.
            var oldValueMap = sensors.ToDictionary(s => s.Identifier, s => s.Value);
            UpdateSensors();
            // Holds the identifiers whose values changed; the event fires only
            // when at least one changed.
            changedIdentifiers = sensors.Where(s => !s.Value.Equals(oldValueMap[s.Identifier])).Select(s => s.Identifier)
                .ToArray();
        }

        // Raised after the lock is released, so handlers run without holding it.
        if (changedIdentifiers.Length > 0)
            OnUpdate?.Invoke(changedIdentifiers);
    }

    public void Dispose()
    {
        _disposed = true;
        Close();
        SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;
    }

    private void Close()
    {
        lock (_lock)
        {
            // Checked before _computer.Close, while the hardware list still contains the NVIDIA
            // GPU.
            if (HasNvidia())
                NVIDIA.Unload();
            _computer?.Close();
            _fileSensors.Clear();
            _tempSensors.Clear();
            _fanSensors.Clear();
            _controlSensors.Clear();
        }
    }

    private void UpdateSensors()
    {
        // Order: LibreHardwareMonitor values first, then file sensors, then the NVAPI sensors in
        // _updates.
        _computer.Traverse(_visitor);

        foreach (var sensor in _fileSensors)
            sensor.Update();

        foreach (var updatableSensor in _updates)
            updatableSensor.Update();
    }

    private Models.FileSensor[] GetFileSensors()
    {
        // Each *.sensor file in the current working directory becomes a sensor named by its file
        // name, extension included.
        return new DirectoryInfo(".")
            .GetFiles("*.sensor")
            .Select(f => new Models.FileSensor(f.Name, _logger))
            .ToArray();
    }

    /// <summary>
    /// Uses reflection to set the non-public _canUpdateWmi field to false on each top-level storage
    /// device.
    /// </summary>
    private void DeactivateWMI()
    {
        var getAbstractStorageInstances = _computer.Hardware.OfType<AbstractStorage>();
        var canUpdateWmiField = typeof(AbstractStorage).GetRuntimeFields().FirstOrDefault(f => f.Name == "_canUpdateWmi");

        foreach (var instance in getAbstractStorageInstances)
            canUpdateWmiField.SetValue(instance, false);
    }

    private bool HasNvidia()
    {
        return _computer.Hardware.Any(h => h.HardwareType == HardwareType.GpuNvidia);
    }

    private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
    {
        // On resume from sleep every control sensor is reset.
        if (e.Mode == PowerModes.Resume)
        {
            foreach (var sensor in ControlSensors)
            {
                sensor.Reset();
            }
        }
    }

    /// <summary>
    /// Uses reflection to set the non-public static IsAvailable property of the library's NvidiaML
    /// type to false; if the type or property is not found this throws, and Initialize logs it.
    /// </summary>
    private static void DeactivateNvidiaML()
    {
        var asm = Assembly.GetAssembly(typeof(Computer));
        var type = asm.GetTypes().FirstOrDefault(t => t.Name == "NvidiaML");
        var property = type!.GetProperty("IsAvailable", BindingFlags.Static | BindingFlags.NonPublic)!;
        property.SetValue(null, false);
    }

    /// <summary>
    /// Walks the hardware tree one level at a time: a level's matching sensors come first, then the
    /// recursion over all its sub-hardware, stopping at an empty level. Example: a motherboard with
    /// one SuperIO sub-hardware yields motherboard sensors, then SuperIO sensors, then stops at the
    /// empty third level.
    /// </summary>
    private static IEnumerable<ISensor> GetAllSensorsOfType(SensorType sensorType, ICollection<IHardware> hardware)
    {
        if (hardware.Count == 0)
            return new List<ISensor>();

        var enumerable = GetAllSensorsOfType(sensorType, hardware.SelectMany(x => x.SubHardware).ToArray());

        return hardware.SelectMany(x => x.Sensors).Where(x => x.SensorType == sensorType).Concat(enumerable).Where(x => x is not null);
    }

    /// <summary>
    /// Same level-by-level walk as GetAllSensorsOfType, matching hardware instead of sensors, so
    /// top-level matches come before nested ones.
    /// </summary>
    private static IEnumerable<IHardware> GetAllHardwareOfType(HardwareType hardwareType, ICollection<IHardware> hardware)
    {
        if (hardware.Count == 0)
            return new List<IHardware>();

        var enumerable = GetAllHardwareOfType(hardwareType, hardware.SelectMany(x => x.SubHardware).ToArray());

        return hardware.Where(x => x.HardwareType == hardwareType).Concat(enumerable).Where(x => x is not null);
    }
}

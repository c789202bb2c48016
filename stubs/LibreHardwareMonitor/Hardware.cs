// Stand-in for LibreHardwareMonitorLib (namespace LibreHardwareMonitor.Hardware), which no registry serves here.
// It opens a simulated machine instead of real hardware: an Intel CPU, a motherboard with a Super I/O chip, an
// NVIDIA GPU (and an empty AMD GPU group), memory, storage, network and a cooler. A fan's RPM follows the duty
// of its control (software value, or its default duty after SetDefault). Only the members the project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LibreHardwareMonitor.Hardware
{
    public enum HardwareType { Motherboard, SuperIO, Cpu, Memory, GpuNvidia, GpuAmd, Storage, Network, Cooler }

    public enum SensorType { Voltage, Power, Clock, Temperature, Load, Fan, Control, Level }

    public enum ControlMode { Undefined, Software, Default }

    public delegate void HardwareEventHandler(IHardware hardware);

    public delegate void SensorEventHandler(ISensor sensor);

    public interface IVisitor
    {
        void VisitComputer(IComputer computer);
        void VisitHardware(IHardware hardware);
        void VisitSensor(ISensor sensor);
        void VisitParameter(IParameter parameter);
    }

    public interface IParameter { }

    public interface IComputer
    {
        void Traverse(IVisitor visitor);
    }

    public interface IHardware
    {
        HardwareType HardwareType { get; }
        string Name { get; }
        Identifier Identifier { get; }
        IHardware Parent { get; }
        IHardware[] SubHardware { get; }
        ISensor[] Sensors { get; }
        event SensorEventHandler SensorAdded;
        event SensorEventHandler SensorRemoved;
        void Update();
        void Accept(IVisitor visitor);
    }

    public interface ISensor
    {
        SensorType SensorType { get; }
        string Name { get; }
        Identifier Identifier { get; }
        IHardware Hardware { get; }
        float? Value { get; }
        float? Max { get; }
        IControl Control { get; }
        TimeSpan ValuesTimeWindow { get; set; }
    }

    public interface IControl
    {
        ControlMode ControlMode { get; }
        float SoftwareValue { get; }
        void SetDefault();
        void SetSoftware(float value);
    }

    public readonly struct SensorValue
    {
        public SensorValue(float value, DateTime time)
        {
            Value = value;
            Time = time;
        }

        public float Value { get; }
        public DateTime Time { get; }
    }

    public class Identifier
    {
        private readonly string[] _parts;

        public Identifier(params string[] parts) => _parts = parts;

        public Identifier(Identifier parent, params string[] parts) => _parts = parent._parts.Concat(parts).ToArray();

        public override string ToString() => "/" + string.Join("/", _parts);
    }

    /// <summary>A fan duty output: the software value while in software mode, its default duty otherwise.</summary>
    internal class Control : IControl
    {
        private readonly float _defaultDuty;

        public Control(float defaultDuty) => _defaultDuty = defaultDuty;

        public ControlMode ControlMode { get; private set; } = ControlMode.Default;
        public float SoftwareValue { get; private set; }
        public float Duty => ControlMode == ControlMode.Software ? SoftwareValue : _defaultDuty;

        public void SetDefault() => ControlMode = ControlMode.Default;

        public void SetSoftware(float value)
        {
            ControlMode = ControlMode.Software;
            SoftwareValue = Math.Max(0, Math.Min(100, value));
        }
    }

    internal class Sensor : ISensor
    {
        private readonly Func<float?> _read;
        private List<SensorValue> _values = new List<SensorValue>();

        public Sensor(string name, int index, SensorType type, Hardware hardware, Func<float?> read, IControl control)
        {
            Name = name;
            SensorType = type;
            Hardware = hardware;
            Control = control;
            Identifier = new Identifier(hardware.Identifier, type.ToString().ToLowerInvariant(), index.ToString());
            _read = read;
        }

        public SensorType SensorType { get; }
        public string Name { get; }
        public Identifier Identifier { get; }
        public IHardware Hardware { get; }
        public IControl Control { get; }
        public float? Value { get; private set; }
        public float? Max { get; private set; }
        public TimeSpan ValuesTimeWindow { get; set; } = TimeSpan.FromDays(1);

        internal void Read()
        {
            Value = _read();
            if (Value is float value)
            {
                Max = Math.Max(Max ?? value, value);
                DateTime now = DateTime.UtcNow;
                _values.Add(new SensorValue(value, now));
                _values.RemoveAll(v => now - v.Time > ValuesTimeWindow);
            }
        }
    }

    public abstract class Hardware : IHardware
    {
        private readonly List<ISensor> _active = new List<ISensor>();

        internal Hardware(string name, Identifier identifier, HardwareType type, params Hardware[] subHardware)
        {
            Name = name;
            Identifier = identifier;
            HardwareType = type;
            SubHardware = subHardware;
            foreach (Hardware sub in subHardware)
                sub.Parent = this;
        }

        public HardwareType HardwareType { get; }
        public string Name { get; }
        public Identifier Identifier { get; }
        public IHardware Parent { get; private set; }
        public IHardware[] SubHardware { get; }
        public ISensor[] Sensors => _active.ToArray();

        public event SensorEventHandler SensorAdded;
        public event SensorEventHandler SensorRemoved;

        internal ISensor Add(string name, int index, SensorType type, Func<float?> read, IControl control = null)
        {
            var sensor = new Sensor(name, index, type, this, read, control);
            ActivateSensor(sensor);
            return sensor;
        }

        /// <summary>A fan and its control under one name; the fan turns at duty percent of its maximum speed.</summary>
        internal void AddFan(string name, int index, float maxRpm, float defaultDuty)
        {
            var control = new Control(defaultDuty);
            Add(name, index, SensorType.Fan, () => control.Duty * maxRpm / 100);
            Add(name, index, SensorType.Control, () => control.Duty, control);
        }

        private void ActivateSensor(ISensor sensor)
        {
            _active.Add(sensor);
            SensorAdded?.Invoke(sensor);
        }

        private void DeactivateSensor(ISensor sensor)
        {
            if (_active.Remove(sensor))
                SensorRemoved?.Invoke(sensor);
        }

        /// <summary>
        /// Each sensor reruns its fixed reading function here, so every value except fan speeds and
        /// duties stays constant. The real library reads the devices at this point.
        /// </summary>
        public virtual void Update()
        {
            foreach (Sensor sensor in _active.OfType<Sensor>())
                sensor.Read();
        }

        public void Accept(IVisitor visitor) => visitor.VisitHardware(this);

        /// <summary>Hands every fan back to its default duty, as closing the library does.</summary>
        internal void Close()
        {
            foreach (ISensor sensor in _active.Where(s => s.Control != null))
                sensor.Control.SetDefault();
            foreach (Hardware sub in SubHardware.OfType<Hardware>())
                sub.Close();
        }
    }

    internal class SimpleHardware : Hardware
    {
        public SimpleHardware(string name, Identifier identifier, HardwareType type, params Hardware[] subHardware)
            : base(name, identifier, type, subHardware) { }
    }

    /// <summary>Whether the NVIDIA management library may be used; it adds the GPU's power reading.</summary>
    internal static class NvidiaML
    {
        public static bool IsAvailable { get; set; } = true;
    }

    internal class NvidiaGpu : Hardware
    {
        private readonly ISensor[] _loads;

        public NvidiaGpu() : base("NVIDIA GeForce RTX 3070", new Identifier("gpu-nvidia", "0"), HardwareType.GpuNvidia)
        {
            Add("GPU Core", 0, SensorType.Temperature, () => 52f);
            AddFan("GPU Fan", 1, 3000, 30);
            _loads = new[] { Add("GPU Core", 0, SensorType.Load, () => 12f) };
            if (NvidiaML.IsAvailable)
                Add("GPU Package", 0, SensorType.Power, () => 85f);
        }
    }

    internal class Group
    {
        public Group(params Hardware[] hardware) => Hardware = hardware.ToList();

        public List<Hardware> Hardware { get; }
    }

    internal class NvidiaGroup : Group
    {
        public NvidiaGroup() : base(new NvidiaGpu()) { }
    }

    internal class AmdGpuGroup : Group { }

    public class Computer : IComputer
    {
        private readonly List<Group> _groups = new List<Group>();

        /// <summary>
        /// Only Open reads these flags, so changing one afterwards adds or removes nothing. The
        /// real Computer opens or closes that hardware group at once when a flag changes after
        /// Open.
        /// </summary>
        public bool IsCpuEnabled { get; set; }
        public bool IsGpuEnabled { get; set; }
        public bool IsMemoryEnabled { get; set; }
        public bool IsMotherboardEnabled { get; set; }
        public bool IsControllerEnabled { get; set; }
        public bool IsNetworkEnabled { get; set; }
        public bool IsStorageEnabled { get; set; }
        /// <summary>
        /// Open never reads this flag or the next one, so no power supply appears, unlike the real
        /// library, which adds supported power supplies when IsPsuEnabled is set.
        /// </summary>
        public bool IsPsuEnabled { get; set; }
        public bool IsPowerMonitorEnabled { get; set; }

        public IList<IHardware> Hardware => _groups.SelectMany(g => g.Hardware).Cast<IHardware>().ToList();

        public event HardwareEventHandler HardwareAdded;
        public event HardwareEventHandler HardwareRemoved;

        /// <summary>
        /// A second call adds every enabled group again, because nothing records that the computer
        /// is open; the real Open returns at once when it is already open. This stub also builds
        /// fixed simulated devices instead of loading a driver and probing the machine.
        /// </summary>
        public void Open()
        {
            if (IsMotherboardEnabled)
            {
                var superIO = new SimpleHardware("Nuvoton NCT6798D", new Identifier("lpc", "nct6798d", "0"), HardwareType.SuperIO);
                superIO.Add("CPU Core", 0, SensorType.Temperature, () => 44f);
                superIO.Add("System", 1, SensorType.Temperature, () => 33f);
                superIO.AddFan("CPU Fan", 0, 2000, 40);
                superIO.AddFan("System Fan #1", 1, 1500, 40);
                AddGroup(new Group(new SimpleHardware("Simulated Z690 Motherboard", new Identifier("motherboard"), HardwareType.Motherboard, superIO)));
            }
            if (IsCpuEnabled)
            {
                var cpu = new Cpu.GenericCpu("Intel Core i7-12700K", new Identifier("intelcpu", "0"));
                cpu.Add("CPU Package", 0, SensorType.Temperature, () => 48f);
                cpu.Add("CPU Core #1", 1, SensorType.Temperature, () => 46f);
                cpu.Add("CPU Core #2", 2, SensorType.Temperature, () => 52f);
                cpu.Add("CPU Package", 0, SensorType.Power, () => 35.5f);
                cpu.Add("CPU Total", 0, SensorType.Load, () => 20f);
                AddGroup(new Group(cpu));
            }
            if (IsMemoryEnabled)
            {
                var memory = new SimpleHardware("Generic Memory", new Identifier("ram"), HardwareType.Memory);
                memory.Add("Memory", 0, SensorType.Load, () => 35f);
                AddGroup(new Group(memory));
            }
            if (IsGpuEnabled)
            {
                AddGroup(new NvidiaGroup());
                AddGroup(new AmdGpuGroup());
            }
            if (IsStorageEnabled)
            {
                var disk = new Storage.StorageDevice("Simulated SSD", new Identifier("hdd", "0"));
                disk.Add("Temperature", 0, SensorType.Temperature, () => disk.SmartTemperature);
                disk.Add("Used Space", 0, SensorType.Load, () => 61f);
                AddGroup(new Group(disk));
            }
            if (IsNetworkEnabled)
            {
                var network = new SimpleHardware("Ethernet", new Identifier("nic", "0"), HardwareType.Network);
                network.Add("Network Utilization", 1, SensorType.Load, () => 1f);
                AddGroup(new Group(network));
            }
            if (IsControllerEnabled)
            {
                var cooler = new SimpleHardware("Simulated AIO Cooler", new Identifier("cooler", "0"), HardwareType.Cooler);
                cooler.Add("Liquid", 0, SensorType.Temperature, () => 31f);
                cooler.AddFan("Pump", 0, 2800, 60);
                AddGroup(new Group(cooler));
            }
        }

        private void AddGroup(Group group)
        {
            _groups.Add(group);
            foreach (Hardware hardware in group.Hardware)
                HardwareAdded?.Invoke(hardware);
        }

        private void Remove(Group group)
        {
            if (!_groups.Remove(group))
                return;
            foreach (Hardware hardware in group.Hardware)
            {
                HardwareRemoved?.Invoke(hardware);
                hardware.Close();
            }
        }

        public void Close()
        {
            foreach (Group group in _groups.ToArray())
                Remove(group);
        }

        public void Accept(IVisitor visitor) => visitor.VisitComputer(this);

        public void Traverse(IVisitor visitor)
        {
            foreach (IHardware hardware in Hardware)
                hardware.Accept(visitor);
        }

        /// <summary>
        /// The report holds only the hardware tree with sensor values and maxima, unlike the real
        /// report, which also lists system and chip details.
        /// </summary>
        public string GetReport()
        {
            var report = new StringBuilder("LibreHardwareMonitor Report (simulated hardware)").AppendLine();
            foreach (IHardware hardware in Hardware)
                AppendHardware(report, hardware, "");
            return report.ToString();
        }

        private static void AppendHardware(StringBuilder report, IHardware hardware, string indent)
        {
            report.AppendLine($"{indent}+- {hardware.Name} ({hardware.Identifier})");
            foreach (ISensor sensor in hardware.Sensors)
                report.AppendLine($"{indent}|  +- {sensor.Name,-20} : {sensor.Value,8} : {sensor.Max,8} ({sensor.Identifier})");
            foreach (IHardware sub in hardware.SubHardware)
                AppendHardware(report, sub, indent + "|  ");
        }
    }
}

namespace LibreHardwareMonitor.Hardware.Cpu
{
    public class GenericCpu : Hardware
    {
        internal GenericCpu(string name, Identifier identifier) : base(name, identifier, HardwareType.Cpu) => HasTimeStampCounter = true;

        public bool HasTimeStampCounter { get; }
    }
}

namespace LibreHardwareMonitor.Hardware.Motherboard.Lpc.EC
{
    public abstract class EmbeddedController : Hardware
    {
        internal EmbeddedController(string name, Identifier identifier) : base(name, identifier, HardwareType.SuperIO) { }
    }
}

namespace LibreHardwareMonitor.Hardware.Storage
{
    public class StorageDevice : Hardware
    {
        private uint _updates;

        internal StorageDevice(string name, Identifier identifier) : base(name, identifier, HardwareType.Storage) { }

        /// <summary>How many updates pass between two reads of the drive's SMART data.</summary>
        public static uint SmartUpdateCycleCount { get; set; } = 60;
        public static bool ExcludeUsbDevices { get; set; }

        internal float? SmartTemperature { get; private set; }

        public override void Update()
        {
            // The drive temperature is a constant here, not a SMART read, set on update 0 and
            // every SmartUpdateCycleCount-th update after it.
            if (_updates++ % Math.Max(1, SmartUpdateCycleCount) == 0)
                SmartTemperature = 38f;
            base.Update();
        }
    }
}

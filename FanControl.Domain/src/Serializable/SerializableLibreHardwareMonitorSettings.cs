/*
 * Flags that choose which hardware groups are monitored. Motherboard, CPU, GPU and embedded EC are
 * on by default, along with the zero-RPM override. Storage is refreshed every minute by default.
 * IsEquivalentTo compares all twelve settings, and Enabled reports whether any group is on.
 */
using System;

namespace FanControl.Serializable;

public class SerializableLibreHardwareMonitorSettings
{
    public bool Motherboard { get; set; } = true;

    public bool CPU { get; set; } = true;

    public bool Memory { get; set; }

    public bool GPU { get; set; } = true;

    public bool Storage { get; set; }

    public bool Controller { get; set; }

    public bool PSU { get; set; }

    public bool EmbeddedEC { get; set; } = true;

    public bool ZeroRPMOverride { get; set; } = true;

    /// <summary>
    /// Nullable, so IsEquivalentTo treats two null intervals as equal and a null and a set interval
    /// as different.
    /// </summary>
    public TimeSpan? StorageUpdateInterval { get; set; } = TimeSpan.FromMinutes(1);

    public bool PowerMonitor { get; set; }

    public bool ExcludeUsbStorage { get; set; }

    /// <summary>
    /// The argument must not be null, because its members are read without a check.
    /// </summary>
    public bool IsEquivalentTo(SerializableLibreHardwareMonitorSettings other)
        => Motherboard == other.Motherboard
           && CPU == other.CPU
           && Memory == other.Memory
           && GPU == other.GPU
           && Storage == other.Storage
           && Controller == other.Controller
           && PSU == other.PSU
           && ZeroRPMOverride == other.ZeroRPMOverride
           && EmbeddedEC == other.EmbeddedEC
           && StorageUpdateInterval == other.StorageUpdateInterval
           && PowerMonitor == other.PowerMonitor
           && ExcludeUsbStorage == other.ExcludeUsbStorage;

    /// <summary>
    /// Only the nine group flags count; ZeroRPMOverride, ExcludeUsbStorage and the interval do not,
    /// so with all groups off and ZeroRPMOverride on this is false.
    /// </summary>
    public bool Enabled => Motherboard
                           || CPU
                           || Memory
                           || GPU
                           || Storage
                           || Controller
                           || PSU
                           || EmbeddedEC
                           || PowerMonitor;
}

/*
 * A sensor that also exposes the control used to set its output.
 */
using LibreHardwareMonitor.Hardware;

namespace FanControl.Models
{
    public interface ILHMControlSensor : ISensor
    {
        IControl Control { get; }
    }
}

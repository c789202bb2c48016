/*
 * Adds control to a Libre Hardware Monitor sensor: Set writes a software value, and Reset, in
 * software mode, first shifts the value by one (100 or more becomes 99) before restoring the
 * default.
 */
using LibreHardwareMonitor.Hardware;

namespace FanControl.Models
{
    public class LHMControlSensor : LHMSensor, IControlSensor
    {
        public LHMControlSensor(LibreHardwareMonitor.Hardware.ISensor sensor) : base(sensor) { }

        public void Reset()
        {
            var oldVal = _sensor.Control.SoftwareValue;
            
            if (_sensor.Control?.ControlMode == ControlMode.Software)
                _sensor.Control.SetSoftware(oldVal>=100f ? 99f : oldVal + 1f);

            _sensor.Control.SetDefault();
        }

        public void Set(float val)
        {
            _sensor.Control.SetSoftware(val);
        }
    }
}

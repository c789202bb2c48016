/*
 * Specializes the LHM control so that, with the zero RPM override enabled, a request for exactly 0
 * is not passed on as a duty.
 */
using System.Collections.Generic;
using LibreHardwareMonitor.Hardware;

namespace FanControl.Domain.BackendProviders.LHM
{
    public class NvidiaLHMControlSensor : LHMControlSensor
    {
        private readonly bool _zeroRPMOverride;

        public NvidiaLHMControlSensor(ISensor sensor, bool zeroRPMOverride, IReadOnlyCollection<LHMSensor> fanSensors) : base(sensor, fanSensors)
        {
            _zeroRPMOverride = zeroRPMOverride;
        }

        public override void Set(float val)
        {
            if (_zeroRPMOverride && val == 0)
            {
                // Reset is called only if the control has left ControlMode.Default; either way the
                // method returns without calling the base Set.
                if (_sensor.Control.ControlMode != ControlMode.Default)
                {
                    Reset();
                }

                return;
            }

            base.Set(val);
        }
    }
}

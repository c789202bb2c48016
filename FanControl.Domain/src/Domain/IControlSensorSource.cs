/*
 * A sensor source that accepts commands through Set and Reset and names a paired fan sensor.
 */
using System;

namespace FanControl.Domain
{
    public interface IControlSensorSource : Serializable.Interfaces.ISensorSource, Serializable.Interfaces.ISensorId
    {
        void Set(float val);
        void Reset();
        Serializable.Interfaces.ISensorId PairedFanSensor { get; }
    }
}

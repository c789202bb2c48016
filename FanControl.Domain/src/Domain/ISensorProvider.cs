/*
 * A source of sensors: every sensor, plus the control sensors that accept commands.
 */
using FanControl.Plugins;
using FanControl.Serializable.Interfaces;
using System.Collections.Generic;

namespace FanControl.Domain
{
    public interface ISensorProvider
    {
        IEnumerable<IControlSensorSource> ControlSensors { get; }
        IEnumerable<ISensorSource> AllSensors { get; }
    }
}

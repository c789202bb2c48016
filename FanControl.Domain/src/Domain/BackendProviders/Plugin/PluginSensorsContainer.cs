/*
 * Collects the control, fan and temperature sensors a plugin registers during Load, one list per
 * kind, for the plugin provider to wrap.
 */
using System.Collections.Generic;
using FanControl.Plugins;

namespace FanControl.Domain.BackendProviders.Plugin
{
    public class PluginSensorsContainer : IPluginSensorsContainer
    {
        public List<IPluginControlSensor> ControlSensors { get; } = new List<IPluginControlSensor>();
        public List<IPluginSensor> FanSensors { get; } = new List<IPluginSensor>();
        public List<IPluginSensor> TempSensors { get; } = new List<IPluginSensor>();
    }
}

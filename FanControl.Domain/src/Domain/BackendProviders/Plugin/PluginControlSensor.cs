using FanControl.Plugins;
using FanControl.Serializable;
using FanControl.Serializable.Interfaces;

namespace FanControl.Domain.BackendProviders.Plugin
{
    /// <summary>
    /// A control sensor is also a readable sensor. Its Value is the plugin's reported current
    /// level.
    /// </summary>
    public class PluginControlSensor : PluginSensor, IControlSensorSource
    {
        private readonly IPluginControlSensor _pluginControlSensor;

        public PluginControlSensor(IPluginControlSensor pluginControlSensor, string origin) : base(pluginControlSensor, origin,
            BackendSensorType.Control)
        {
            _pluginControlSensor = pluginControlSensor;
            // A fan is paired only through IPluginControlSensor2 with a non-empty id, which gets the
            // same plugin-name prefix as the fan sensor's Identifier. Otherwise PairedFanSensor stays null.
            if (_pluginControlSensor is IPluginControlSensor2 controlSensor2 && !string.IsNullOrEmpty(controlSensor2.PairedFanSensorId))
            {
                PairedFanSensor = new SerializableSensorId
                {
                    Identifier = origin + "/" + controlSensor2.PairedFanSensorId
                };
            }
        }

        public ISensorId PairedFanSensor { get; }

        public void Reset()
        {
            _pluginControlSensor.Reset();
        }

        public void Set(float val)
        {
            _pluginControlSensor.Set(val);
        }
    }
}

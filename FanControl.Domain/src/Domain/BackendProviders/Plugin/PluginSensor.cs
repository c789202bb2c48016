/*
 * Wraps a plugin sensor, forwarding Value, Name and Update to it on each access. Identifier is the
 * origin, a slash and the plugin id, so origin "P" and id "t1" give "P/t1".
 */
using FanControl.Models;
using FanControl.Plugins;
using FanControl.Serializable.Interfaces;

namespace FanControl.Domain.BackendProviders.Plugin
{
    public class PluginSensor : ISensorSource
    {
        private readonly IPluginSensor _pluginSensor;
        private readonly string _origin;

        public PluginSensor(IPluginSensor pluginSensor, string origin, BackendSensorType type)
        {
            _pluginSensor = pluginSensor;
            _origin = origin;
            Type = type;
        }

        public string Identifier => _origin + "/" + _pluginSensor.Id;
        public float? Value => _pluginSensor.Value;
        public string Name => _pluginSensor.Name;
        public string Origin => _origin;
        public BackendSensorType Type { get; }

        public void Update()
        {
            _pluginSensor.Update();
        }
    }
}

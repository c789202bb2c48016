/*
 * Wraps a backend sensor source, passing its name, type, value, origin and identifier straight
 * through, and adds a configuration that can be replaced. The config may start as null.
 * UpdateConfig swaps it and raises ConfigChanged so listeners can react.
 */
using FanControl.Domain.Interfaces;
using FanControl.Serializable.Interfaces;
using System;

namespace FanControl.Domain
{
    public class Sensor : IConfigurableSensor<ISensorConfig>, IConfiguredSensor<ISensorConfig>
    {
        private readonly ISensorSource _backendSensor;
        private ISensorConfig _config;

        public Sensor(ISensorSource backendSensor, ISensorConfig config = null)
        {
            _backendSensor = backendSensor;
            _config = config;
        }

        public string Name => _backendSensor.Name;

        public BackendSensorType Type => _backendSensor.Type;

        /// <summary>
        /// Read from the source on each access rather than cached.
        /// </summary>
        public float? Value => _backendSensor.Value;

        public string Origin => _backendSensor.Origin;

        public string Identifier => _backendSensor.Identifier;

        public ISensorConfig Config => _config;

        public event Action ConfigChanged;

        public void UpdateConfig(ISensorConfig value)
        {
            _config = value;
            ConfigChanged?.Invoke();
        }
    }
}

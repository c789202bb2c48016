/*
 * Gives the host one temperature sensor: Load adds it to the container's temperature list, and
 * each Update sets its reading to a fixed 42.
 */
using System.Collections.Generic;
using FanControl.Plugins;

namespace FanControl.TestPlugin
{
    /// <summary>A plugin with one temperature sensor, for the service's plugin tests.</summary>
    public class TestPlugin : IPlugin2
    {
        private readonly TemperatureSensor _sensor = new TemperatureSensor();

        public string Name => "TestPlugin";

        public void Initialize() { }

        public void Load(IPluginSensorsContainer container) => container.TempSensors.Add(_sensor);

        public void Update() => _sensor.Update();

        public void Close() { }

        private class TemperatureSensor : IPluginSensor
        {
            public string Id => "Temperature";
            public string Name => "Plugin temperature";
            /// <summary>
            /// Stays null until the first Update, so a read made right after Load gets no value.
            /// </summary>
            public float? Value { get; private set; }
            public void Update() => Value = 42;
        }
    }
}

/*
 * Test doubles for the domain tests: settable sensors, a sensor list exposed through the engine's
 * SensorRepository, a clock ticked by hand, a logger that drops everything and a plugin service
 * with no plugins. Tests add FakeSensors through Temperatures, hand its Repository to the curves
 * and custom sensors they build, then change a FakeSensor's Value to drive the next Update.
 */
using System;
using System.Collections.Generic;
using FanControl.Domain;
using FanControl.Domain.Engine;
using FanControl.Domain.Interfaces;
using FanControl.Models;
using FanControl.Plugins;
using FanControl.Serializable.Interfaces;

namespace FanControl.Tests.Domain
{
    /// <summary>A temperature whose reading the test sets.</summary>
    internal class FakeSensor : ISensorSource
    {
        public FakeSensor(string identifier, float? value)
        {
            Identifier = identifier;
            Value = value;
        }

        public string Identifier { get; }
        public string Name => Identifier;
        public string Origin => "Test";
        public BackendSensorType Type => BackendSensorType.Temperature;
        /// <summary>
        /// Settable, so a test can change the reading between updates; null stands for a sensor
        /// with no reading.
        /// </summary>
        public float? Value { get; set; }
    }

    /// <summary>The temperatures curves and custom sensors read, through the engine's repository.</summary>
    internal class Temperatures
    {
        /// <summary>
        /// The repository is built over this collection, and the tests find sensors added after
        /// that through it.
        /// </summary>
        private readonly OrderedCollection<IConfiguredSensor<ISensorConfig>> _sensors = new OrderedCollection<IConfiguredSensor<ISensorConfig>>();

        public Temperatures() => Repository = new SensorRepository(_sensors);

        public SensorRepository Repository { get; }

        public FakeSensor Add(string identifier, float? value)
        {
            var sensor = new FakeSensor(identifier, value);
            // Wrapped in Sensor to fit the collection's IConfiguredSensor element type.
            _sensors.Add(new Sensor(sensor));
            return sensor;
        }
    }

    /// <summary>A clock the test ticks by hand.</summary>
    internal class ManualClock : IApplicationClock
    {
        private readonly List<Action> _actions = new List<Action>();

        public bool Enabled => true;
        public event Action EnabledChanged { add { } remove { } }
        /// <summary>
        /// Holding has no effect and Enabled stays true, so only Tick drives subscribers.
        /// </summary>
        public IDisposable Hold() => new Disposable(() => { });
        public void Subscribe(Action action) => _actions.Add(action);
        public void Unsubscribe(Action action) => _actions.Remove(action);

        /// <summary>
        /// Runs every subscribed action once per tick, count times. It iterates a copy so an action
        /// may subscribe or unsubscribe mid-tick, which would otherwise throw while the list is
        /// enumerated.
        /// </summary>
        public void Tick(int count = 1)
        {
            for (int i = 0; i < count; i++)
                foreach (var action in _actions.ToArray())
                    action();
        }
    }

    internal class NullLogger : ILogger
    {
        public bool HasLog => false;
        public void Log(string message, bool showUser = false) { }
        public void Log(Exception exception, string context = null) { }
        public void OpenLog() { }
        public event Action<string> OnLog { add { } remove { } }
        public event Action<string> OnLogForUser { add { } remove { } }
    }

    internal class NoPlugins : IPluginService
    {
        public IEnumerable<T> LoadPlugins<T>() where T : class, IPlugin => Array.Empty<T>();
        /// <summary>
        /// Installing is not supported, so any call throws.
        /// </summary>
        public IResult<string> InstallPlugin(string zipFilePath) => throw new NotSupportedException();
    }
}

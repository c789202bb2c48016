/*
 * Adapts a loaded plugin to the backend provider interface, using IPlugin2 and IPlugin3 features
 * when the plugin has them. Open initializes the plugin and lets it fill a sensor container. It
 * wraps the fan, temperature and control sensors with the plugin name as origin and subscribes to
 * IPlugin3 refresh requests. Update runs only after a successful Open: it calls the plugin's own
 * update, then each wrapped sensor. Close unsubscribes, resets the controls, empties the lists and
 * closes the plugin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FanControl.Plugins;
using FanControl.Serializable.Interfaces;

namespace FanControl.Domain.BackendProviders.Plugin
{
    public class PluginBackendProvider : IBackendProvider
    {
        private readonly IPlugin3 _plugin3;
        private readonly IPlugin2 _plugin2;
        private readonly IPlugin _plugin;
        private readonly ILogger _logger;
        private bool _initialized;

        /// <summary>
        /// The constructors chain downward. The IPlugin3 overload sets all three plugin fields,
        /// IPlugin2 sets two and IPlugin sets one. The richer fields stay null when a lower
        /// overload is used.
        /// </summary>
        public PluginBackendProvider(IPlugin3 plugin, ILogger logger) : this((IPlugin2)plugin, logger)
        {
            _plugin3 = plugin;
        }

        public PluginBackendProvider(IPlugin2 plugin, ILogger logger) : this((IPlugin)plugin, logger)
        {
            _plugin2 = plugin;
        }

        public PluginBackendProvider(IPlugin plugin, ILogger logger)
        {
            _plugin = plugin;
            _logger = logger;
        }

        private readonly List<PluginControlSensor> _controlSensors = new List<PluginControlSensor>();
        public IEnumerable<IControlSensorSource> ControlSensors => _controlSensors;

        private readonly List<PluginSensor> _allSensors = new List<PluginSensor>();
        public IEnumerable<ISensorSource> AllSensors => _allSensors;

        public string Name => _plugin.Name;
        public event EventHandler RefreshRequested;

        public void Close()
        {
            if (_plugin3 != null)
            {
                _plugin3.RefreshRequested -= Plugin3_RefreshRequested;
            }
            _controlSensors.ForEach(x => x.Reset());
            _controlSensors.Clear();
            _allSensors.Clear();
            _plugin.Close();
            _initialized = false;
        }

        public bool Open()
        {
            try
            {
                _plugin.Initialize();

                var channel = new PluginSensorsContainer();
                _plugin.Load(channel);
                // Runs while _initialized is still false unless the provider is already open, in
                // which case it returns at once.
                Update();

                _allSensors.AddRange(channel.FanSensors.Select(x =>
                    new PluginSensor(x, _plugin.Name, BackendSensorType.RPM)));
                _allSensors.AddRange(channel.TempSensors.Select(x =>
                    new PluginSensor(x, _plugin.Name, BackendSensorType.Temperature)));
                _controlSensors.AddRange(channel.ControlSensors.Select(x => new PluginControlSensor(x, _plugin.Name)));
                // Controls are in both lists, so Update refreshes them along with the other
                // sensors.
                _allSensors.AddRange(_controlSensors);
                _initialized = true;
                if (_plugin3 != null)
                {
                    _plugin3.RefreshRequested += Plugin3_RefreshRequested;
                }
            }
            catch (Exception ex)
            {
                // A failed Open leaves _initialized false, so Update does nothing until a later
                // Open succeeds.
                _initialized = false;
                _logger.Log(ex, nameof(Open));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Forwards the plugin's parameterless event as this provider's RefreshRequested, with the
        /// provider as sender.
        /// </summary>
        private void Plugin3_RefreshRequested()
        {
            RefreshRequested?.Invoke(this, EventArgs.Empty);
        }

        public void Update()
        {
            if (!_initialized)
            {
                return;
            }
            _plugin2?.Update();
            foreach (var sensor in _allSensors)
            {
                sensor.Update();
            }
        }
    }
}

/*
 * Exercises ComputerAccessLayer on the simulated machine, with a ManualClock and a PluginList that
 * hands out test plugins. xUnit builds a new instance of the class for each test, so each test
 * gets its own layer, clock and FlakyPlugin, and Dispose closes the layer afterwards. Tests call
 * Initialize first. They then drive the layer through the plugin's Failing switch, clock ticks,
 * the Initialized and InternalRefresh events, or TryRefresh and TryGetRetryTaskIfRequired, and
 * check the outcome through the sensor lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FanControl.Domain;
using FanControl.Domain.Utilities;
using FanControl.Models;
using FanControl.Plugins;
using FanControl.Serializable;
using FanControl.Serializable.Interfaces;
using FanControl.Service;
using Newtonsoft.Json;
using Xunit;

namespace FanControl.Tests.Domain
{
    /// <summary>
    /// The hardware access layer over the simulated machine of the LibreHardwareMonitor stand-in, on a machine
    /// without NVIDIA or AMD driver; plugins are loaded from Plugins/ by the service's tests.
    /// </summary>
    public class ComputerAccessLayerTests : IDisposable
    {
        /// <summary>
        /// These are sensor identifiers that Has looks up; the storage one appears only when the
        /// storage group is opened.
        /// </summary>
        private const string CpuPackage = "/intelcpu/0/temperature/0";
        private const string Storage = "/hdd/0/temperature/0";

        /// <summary>
        /// It is passed to the layer so tests advance time by hand; the fifth-failure test treats
        /// each Tick as one update pass.
        /// </summary>
        private readonly ManualClock _clock = new ManualClock();
        /// <summary>
        /// It is shared with the layer through PluginList, so a test can switch Failing, raise a
        /// refresh request or read Closed after the layer has used it.
        /// </summary>
        private readonly FlakyPlugin _plugin = new FlakyPlugin();
        private readonly ComputerAccessLayer _computer;

        public ComputerAccessLayerTests() => _computer = new ComputerAccessLayer(new NullLogger(), new PluginList(_plugin), _clock);

        public void Dispose() => _computer.Dispose();

        /// <summary>
        /// It compares identifiers exactly against AllSensors as it stands at the call, so it shows
        /// sensors that later updates have removed.
        /// </summary>
        private bool Has(string identifier) => _computer.AllSensors.Any(s => s.Identifier == identifier);

        /// <summary>
        /// It wraps a single expected identifier, and TryRefresh counts as successful only when
        /// that identifier is present.
        /// </summary>
        private static ISensorValidation Expecting(string identifier) => new SensorValidation(new[] { new SerializableSensorId { Identifier = identifier } });

        [Fact]
        public void Initialize_OpensTheHardwareAndPluginsWithoutTheMissingGpuLibraries()
        {
            var result = _computer.Initialize();

            Assert.True(result.IsSuccess());
            // Assert.Equal on arrays checks order, so the plugin provider must be listed before
            // the hardware library.
            Assert.Equal(new[] { "Flaky", "LibreHardwareMonitor" }, result.Content.OpenedProviders);
            Assert.True(Has(CpuPackage) && Has("Flaky/Temperature"));
            Assert.True(Has("/gpu-nvidia/0/temperature/0")); // without NvAPI the GPU is read through LibreHardwareMonitor
            Assert.Contains(_computer.ControlSensors, c => c.Identifier == "/lpc/nct6798d/control/0");
        }

        [Theory]
        [InlineData("{ 'LibreHardwareMonitorSettings': { 'Storage': true } }", true)]
        [InlineData("{ 'LibreHardwareMonitorSettings': { 'Storage': false } }", false)]
        [InlineData("{ 'DisableStorageSensors': false }", true)] // the older key
        public void Initialize_OpensTheGroupsOfTheSensorSettings(string sensors, bool storage)
        {
            // The JSON is parsed with the service's own serializer settings. The third row has
            // only the older DisableStorageSensors key, and false there must open storage just as
            // Storage true does.
            var settings = JsonConvert.DeserializeObject<SerializableStartupSettings>(sensors, FanControlServiceExtension.GetSerializerSettings());
            // The settings are set before Initialize, because Initialize opens the sensor groups
            // they select.
            _computer.SetLHMSettings(settings.LibreHardwareMonitorSettings);

            _computer.Initialize();

            Assert.Equal(storage, Has(Storage));
            Assert.True(Has(CpuPackage));
        }

        [Theory]
        [InlineData(CpuPackage, true, 1)]
        [InlineData("/never/there", false, 3)]
        public async Task TryRefresh_RetriesUntilTheExpectedSensorsAreThere(string expected, bool success, int attempts)
        {
            _computer.Initialize();
            int initializations = 0;
            // The handler is added after the first Initialize, so only refresh attempts are
            // counted: one when the CPU package is expected, and all three when the identifier
            // never appears.
            _computer.Initialized += () => initializations++;

            var result = await _computer.TryRefresh(3, TimeSpan.Zero, null, Expecting(expected));

            Assert.Equal(success, result.IsSuccess());
            Assert.Equal(attempts, initializations);
            Assert.True(Has(CpuPackage));
        }

        [Theory]
        [InlineData(CpuPackage, false, true, false, "")]
        [InlineData("/never/there", false, true, true, "The following sensors are missing:")]
        [InlineData(CpuPackage, false, false, true, "There was an unexpected exception.")]
        [InlineData(CpuPackage, true, true, true, "The following sensor provider(s) failed: Flaky...")]
        public void TryGetRetryTask_RetriesWhenSensorsAreMissingOrTheStartFailed(string expected, bool pluginFails, bool started, bool retry, string reason)
        {
            _plugin.Failing = pluginFails;
            var result = _computer.Initialize();
            // When started is false, the real result is replaced by a failed one, so the retry
            // decision must come from the start failure alone.
            var initial = started ? result : Result.Fail<InitializationResult>(new Exception("start failed"));

            Assert.Equal(retry, _computer.TryGetRetryTaskIfRequired(new[] { new SerializableSensorId { Identifier = expected } }, initial, out var task));
            // Only the start of the reason is compared, since the missing-sensor and
            // failed-provider messages go on with details.
            Assert.StartsWith(reason, task.reason);
        }

        [Fact]
        public void Update_StopsABackendAfterItsFifthFailure()
        {
            _computer.Initialize();
            // Failing turns on only after Initialize, so the start succeeds and only the updates
            // throw.
            _plugin.Failing = true;

            // Four failed passes keep the plugin's sensor. The fifth removes it and closes the
            // plugin, while the hardware sensors stay.
            _clock.Tick(4);
            Assert.True(Has("Flaky/Temperature"));

            _clock.Tick();
            Assert.False(Has("Flaky/Temperature"));
            Assert.True(_plugin.Closed);
            Assert.True(Has(CpuPackage));
        }

        [Fact]
        public async Task PluginRefreshRequest_ReopensTheHardwareThroughTheRefreshQueue()
        {
            _computer.Initialize();
            var refreshes = new List<(string Source, Task RunningTask, Action Cancel)>();
            // This collects each refresh the layer queues, with its source, its running task and
            // its cancel action.
            _computer.InternalRefresh += refreshes.Add;
            int initializations = 0;
            _computer.Initialized += () => initializations++;

            // RequestRefresh raises RefreshRequested, and the test then waits for the single
            // queued refresh to finish before checking the reopen.
            _plugin.RequestRefresh();
            await refreshes.Single().RunningTask;

            Assert.Equal("Flaky", refreshes.Single().Source);
            Assert.Equal(1, initializations);
            Assert.True(Has("Flaky/Temperature"));
        }

        [Fact]
        public void Initialize_PairsAPluginControlWithItsPluginFanSensor()
        {
            // This is a separate layer around PairedPlugin, disposed at the end of the test,
            // because the class's Dispose closes only the field.
            var computer = new ComputerAccessLayer(new NullLogger(), new PluginList(new PairedPlugin()), _clock);
            computer.Initialize();

            // Identifiers combine the plugin name and the sensor id, as in Paired/Control. The
            // paired sensor must then be found in AllSensors as an RPM sensor.
            var paired = computer.ControlSensors.Single(c => c.Identifier == "Paired/Control").PairedFanSensor;

            Assert.Contains(computer.AllSensors, s => s.Type == BackendSensorType.RPM && s.Identifier == paired.Identifier);
            computer.Dispose();
        }

        /// <summary>A plugin with one fan and one control that names that fan by the plugin's own id.</summary>
        private class PairedPlugin : IPlugin, IPluginControlSensor2
        {
            private readonly FanSensor _fan = new FanSensor();
            public string Name => "Paired";
            public string Id => "Control";
            public float? Value => 50;
            public string PairedFanSensorId => _fan.Id;

            public void Initialize() { }
            public void Load(IPluginSensorsContainer container)
            {
                container.FanSensors.Add(_fan);
                container.ControlSensors.Add(this);
            }
            public void Close() { }
            public void Update() { }
            public void Set(float val) { }
            public void Reset() { }

            private class FanSensor : IPluginSensor
            {
                public string Id => "Fan";
                public string Name => "Fan";
                public float? Value => 1000;
                public void Update() { }
            }
        }

        /// <summary>A plugin with one temperature, whose start and updates fail on demand and which can ask for a refresh.</summary>
        private class FlakyPlugin : IPlugin3, IPluginSensor
        {
            public bool Failing { get; set; }
            public bool Closed { get; private set; }
            public string Name => "Flaky";
            public string Id => "Temperature";
            public float? Value => 40;
            public event Action RefreshRequested;

            public void RequestRefresh() => RefreshRequested?.Invoke();
            /// <summary>
            /// Starting runs Update, so with Failing set the start throws too; the failing-plugin
            /// row of the retry test depends on this.
            /// </summary>
            public void Initialize() => Update();
            public void Load(IPluginSensorsContainer container) => container.TempSensors.Add(this);
            public void Close() => Closed = true;

            public void Update()
            {
                if (Failing)
                    throw new InvalidOperationException("The device stopped answering.");
            }
        }

        private class PluginList : IPluginService
        {
            private readonly IPlugin[] _plugins;

            public PluginList(params IPlugin[] plugins) => _plugins = plugins;

            /// <summary>
            /// OfType filters by interface, so FlakyPlugin is returned whether the layer asks for
            /// IPlugin or IPlugin3. These tests never call InstallPlugin.
            /// </summary>
            public IEnumerable<T> LoadPlugins<T>() where T : class, IPlugin => _plugins.OfType<T>();
            public IResult<string> InstallPlugin(string zipFilePath) => throw new NotSupportedException();
        }
    }
}

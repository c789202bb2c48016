/*
 * Drives the whole service through its RPC clients on the simulated hardware. The tests check that
 * a configured curve reaches the fan, that sensor reads and config commands answer as expected,
 * that takeover and exit stop the host, and that power events and disabled plugins change the
 * sensor list. Each test writes its configs, starts a host and disposes it at the end of its using
 * block. Reads that depend on the service's background updates go through WaitForAsync.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading.Tasks;
using FanControl.IPC;
using FanControl.Serializable;
using FanControl.Service;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace FanControl.Tests.Service
{
    /// <summary>
    /// Tests in this collection run one after another, because each rewrites the shared config
    /// folder and temperature file, and the IPC clients are made without any address.
    /// </summary>
    [Collection("Service")]
    public class ServiceTests
    {
        private const string CpuFanControl = "/lpc/nct6798d/control/0";
        private const string CpuFan = "/lpc/nct6798d/fan/0";
        private static readonly string TemperatureFile = Path.Combine(Path.GetTempPath(), "fancontrol-service-test.txt");

        /// <summary>
        /// Recomputed on every read, so each call gets five seconds from when it is made.
        /// </summary>
        private static DateTime Deadline => DateTime.UtcNow.AddSeconds(5);

        /// <summary>A file sensor driving a linear curve (20 °C → 0 %, 80 °C → 100 %) on the simulated CPU fan.</summary>
        private static Dictionary<string, object> FileSensorConfig() => new Dictionary<string, object>
        {
            ["FanControl"] = new SerializableFanControlConfig
            {
                CustomSensors = new[] { new SerializableFileSensor { NickName = "Room", FileName = TemperatureFile } },
                FanCurves = new[]
                {
                    new SerializableLinearFanCurve
                    {
                        // 50 °C in the file gives (50 − 20) / (80 − 20) × 100 = 50 %. The curve
                        // names the file sensor "File/Room", its NickName after "File/".
                        Name = "Linear", MinimumTemperature = 20, MaximumTemperature = 80, MinimumFanSpeed = 0, MaximumFanSpeed = 100,
                        SelectedTempSource = new SerializableSensorId { Identifier = "File/Room" }
                    }
                },
                Controls = new[]
                {
                    new SerializableControlConfig { Identifier = CpuFanControl, Enable = true, SelectedFanCurve = new SerializableFanCurve { Name = "Linear" } }
                }
            }
        };

        /// <summary>
        /// Pairs of file name and content; a repeated name makes ToDictionary throw.
        /// </summary>
        private static Task<ServiceHost> StartAsync(params (string Name, Dictionary<string, object> Content)[] configs)
            => ServiceHost.StartAsync(configs.ToDictionary(c => c.Name, c => c.Content));

        private static async Task<Dictionary<string, float?>> ReadAsync(params string[] ids)
        {
            var reply = await IPCFactory.GetSensorsClient().ReadSensorValuesAsync(new ReadSensorValuesRequest { Ids = { ids } }, deadline: Deadline);
            // An entry with no value becomes null rather than zero, which tells a sensor without a
            // reading apart.
            return reply.Values.ToDictionary(v => v.Key, v => v.Value.HasValue ? v.Value.Value : (float?)null);
        }

        private static async Task<List<SensorMessage>> GetAllSensorsAsync()
            => (await IPCFactory.GetSensorsClient().GetAllSensorsAsync(new GetAllSensorsRequest(), deadline: Deadline)).Sensors.ToList();

        [Fact]
        public async Task Start_RunsTheConfiguredCurveOnTheHardware()
        {
            File.WriteAllText(TemperatureFile, "50");
            await using (await StartAsync(("userConfig.json", FileSensorConfig())))
            {
                // Waits until the curve reaches the control. "unknown" matches no sensor and is
                // left out of the reply rather than returned empty.
                var values = await ServiceHost.WaitForAsync(() => ReadAsync(CpuFanControl, CpuFan, "File/Room", "unknown"), v => v[CpuFanControl] == 50);

                Assert.Equal(50, values[CpuFanControl]);
                Assert.Equal(1000, values[CpuFan]);   // 50 % of the simulated fan's 2000 RPM
                Assert.Equal(50, values["File/Room"]);
                Assert.False(values.ContainsKey("unknown"));
            }
        }

        [Fact]
        public async Task ReadSensorValues_SensorWithoutReading_GivesAnEmptyValue()
        {
            // An empty file gives the file sensor no reading.
            File.WriteAllText(TemperatureFile, "");
            await using (await StartAsync(("userConfig.json", FileSensorConfig())))
            {
                // Waits until the id appears, then expects its value to be empty rather than
                // missing.
                var values = await ServiceHost.WaitForAsync(() => ReadAsync("File/Room"), v => v.ContainsKey("File/Room"));

                Assert.Null(values["File/Room"]);
            }
        }

        [Fact]
        public async Task CommandRpcs_AnswerFromTheServiceState()
        {
            // The service starts on userConfig.json even with other.json present.
            await using (await StartAsync(("userConfig.json", FileSensorConfig()), ("other.json", FileSensorConfig())))
            {
                var client = IPCFactory.GetFanControlClient();

                var info = await client.GetProcessInfoAsync(new ProcessInfoRequest(), deadline: Deadline);
                Assert.Equal(ProcessType.Service, info.Process);
                // The host runs inside the test process, so its user is the one running the tests.
                Assert.Equal(Environment.UserName, info.User);

                var configs = await client.ListAvailableConfigsAsync(new ListAvailableConfigsRequest(), deadline: Deadline);
                // Listed in name order.
                Assert.Equal(new[] { "other.json", "userConfig.json" }, configs.Configs);
                Assert.Equal("userConfig.json", configs.CurrentConfig);
                Assert.Equal(Path.GetFullPath(ServiceHost.ConfigFolder), Path.GetFullPath(configs.ConfigFolder));

                Assert.Equal(CommandStatus.Success, (await client.LoadConfigAsync(new LoadConfigRequest { Path = "other.json" }, deadline: Deadline)).Status);
                Assert.Equal("other.json", (await client.ListAvailableConfigsAsync(new ListAvailableConfigsRequest(), deadline: Deadline)).CurrentConfig);
                // A file that does not exist fails the load.
                Assert.Equal(CommandStatus.Error, (await client.LoadConfigAsync(new LoadConfigRequest { Path = "missing.json" }, deadline: Deadline)).Status);

                Assert.Equal(CommandStatus.Success, (await client.RefreshAsync(new RefreshRequest(), deadline: Deadline)).Status);
                Assert.Equal(CommandStatus.NoOp, (await client.ShowWindowAsync(new ShowWindowRequest(), deadline: Deadline)).Status);
            }
        }

        [Fact]
        public async Task GetAllSensors_ListsHardwareCustomSensorsAndControls()
        {
            File.WriteAllText(TemperatureFile, "30");
            await using (await StartAsync(("userConfig.json", FileSensorConfig())))
            {
                // Waits until the custom sensor is listed; the hardware sensors are then checked
                // in that same listing.
                var sensors = await ServiceHost.WaitForAsync(GetAllSensorsAsync, all => all.Any(x => x.Identifier == "File/Room"));

                SensorMessage cpuPackage = sensors.Single(s => s.Identifier == "/intelcpu/0/temperature/0");
                Assert.Equal("CPU Package", cpuPackage.Name);
                // "Celcius" is the enum member's own spelling.
                Assert.Equal(SensorMessageType.Celcius, cpuPackage.Type);
                Assert.Equal(48, cpuPackage.Value.Value);
                Assert.Equal(SensorMessageType.Fan, sensors.Single(s => s.Identifier == CpuFan).Type);
                Assert.Equal(SensorMessageType.Control, sensors.Single(s => s.Identifier == CpuFanControl).Type);
                Assert.Equal("Room", sensors.Single(s => s.Identifier == "File/Room").Name);
            }
        }

        [Theory]
        [InlineData(ProcessType.Tray, CommandStatus.Accepted, true)]
        [InlineData(ProcessType.Service, CommandStatus.Error, false)]
        public async Task RequestTakeover_StopsTheServiceOnlyForTheTray(ProcessType requester, CommandStatus expected, bool stops)
        {
            // Starts with no config files at all.
            await using (ServiceHost service = await StartAsync())
            {
                var reply = await IPCFactory.GetFanControlClient().RequestTakeoverAsync(new TakeoverRequest { Requester = requester }, deadline: Deadline);

                Assert.Equal(expected, reply.Status);
                // Read from ApplicationStopping: a tray takeover starts the host's shutdown, while
                // a service requester is refused and the host keeps running.
                Assert.Equal(stops, service.Host.Services.GetRequiredService<Microsoft.Extensions.Hosting.IHostApplicationLifetime>().ApplicationStopping.IsCancellationRequested);
            }
        }

        [Fact]
        public async Task Exit_StopsTheService()
        {
            await using (ServiceHost service = await StartAsync())
            {
                var reply = await IPCFactory.GetFanControlClient().ExitAsync(new ExitRequest(), deadline: Deadline);

                Assert.Equal(CommandStatus.Success, reply.Status);
                // Exit answers Success once shutdown is requested, and disposing the host finishes
                // it.
                Assert.True(service.Host.Services.GetRequiredService<Microsoft.Extensions.Hosting.IHostApplicationLifetime>().ApplicationStopping.IsCancellationRequested);
            }
        }

        [Fact]
        public async Task PowerEvents_SuspendClosesTheHardwareAndResumeReopensIt()
        {
            await using (ServiceHost service = await StartAsync())
            {
                var handler = service.Host.Services.GetRequiredService<IUserEventsHandler>();

                // The very next listing is already empty, with no wait in between.
                handler.OnPowerEvent(PowerBroadcastStatus.Suspend);
                Assert.Empty(await GetAllSensorsAsync());

                handler.OnPowerEvent(PowerBroadcastStatus.ResumeSuspend);
                // Resume may take a while, so the listing is polled until sensors return.
                var sensors = await ServiceHost.WaitForAsync(GetAllSensorsAsync, s => s.Count > 0);
                Assert.Contains(sensors, s => s.Identifier == CpuFan);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task Plugins_JoinTheSensorsUnlessDisabled(bool disabled)
        {
            // The startup settings sit under "Sensors" in the same userConfig.json.
            var config = new Dictionary<string, object>
            {
                ["Sensors"] = new SerializableStartupSettings { DisabledPlugins = disabled ? new[] { "TestPlugin" } : new string[0] }
            };
            await using (await StartAsync(("userConfig.json", config)))
            {
                // When the plugin is disabled the condition holds at once, so the first listing
                // shows its sensor absent. Otherwise the listing is polled until the plugin sensor
                // has a value.
                var sensors = await ServiceHost.WaitForAsync(GetAllSensorsAsync, all => disabled || all.Any(x => x.Identifier == "TestPlugin/Temperature" && x.Value.HasValue));

                SensorMessage plugin = sensors.SingleOrDefault(s => s.Identifier == "TestPlugin/Temperature");
                Assert.Equal(disabled, plugin == null);
                if (!disabled)
                    Assert.Equal(42, plugin.Value.Value);
            }
        }
    }
}

/*
 * Checks how ApplicationState and FanControlEngine write, read and manage config files on the
 * simulated machine, with no plugins. Each test starts from a deleted CACHE file and a new
 * temporary folder, builds one initialized ComputerAccessLayer, and creates states and engines
 * through NewState and NewEngine; Dispose tears all of it down again. NewEngine subscribes to
 * ConfigLoaded before loading, so errors raised while the current file is read land in the
 * caller's list. Write writes configs and Saved reads them back, both wrapping the content in a
 * top-level FanControl object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using FanControl.Domain;
using FanControl.Domain.Engine;
using FanControl.Domain.Interfaces;
using FanControl.Serializable;
using FanControl.Serializable.Interfaces;
using FanControl.Service;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FanControl.Tests.Domain
{
    /// <summary>
    /// Config files through ApplicationState and the engine, with the service's serializer settings, on the
    /// simulated machine; the files go to a temporary config folder, the CACHE file beside FanControl.Domain.dll.
    /// </summary>
    public class ConfigFilesTests : IDisposable
    {
        private const string CpuFanControl = "/lpc/nct6798d/control/0";
        private const string CpuPackage = "/intelcpu/0/temperature/0";
        /// <summary>
        /// The cache sits beside the domain assembly, not in the temporary folder. It is therefore
        /// deleted both before and after each test, so one test's remembered folder cannot reach
        /// another.
        /// </summary>
        private static readonly string Cache = Path.Combine(Path.GetDirectoryName(typeof(ApplicationState).Assembly.Location), "Configurations", "CACHE");

        /// <summary>
        /// A Guid per test instance keeps each test's files apart, and Dispose deletes the folder
        /// recursively.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "fancontrol-cfg-" + Guid.NewGuid());
        private readonly ManualClock _clock = new ManualClock();
        private readonly ComputerAccessLayer _computer;
        /// <summary>
        /// This list holds every engine made by NewEngine, so Dispose can release them all before
        /// the layer.
        /// </summary>
        private readonly List<FanControlEngine> _engines = new List<FanControlEngine>();

        public ConfigFilesTests()
        {
            // The cache is removed before any state is created, because a new ApplicationState
            // takes its folder and file from it.
            File.Delete(Cache);
            Directory.CreateDirectory(_folder);
            _computer = new ComputerAccessLayer(new NullLogger(), new NoPlugins(), _clock);
            _computer.Initialize();
        }

        public void Dispose()
        {
            _engines.ForEach(e => e.Dispose());
            _computer.Dispose();
            File.Delete(Cache);
            Directory.Delete(_folder, true);
        }

        private ApplicationState NewState(bool toTestFolder = true)
        {
            // userConfig.json is the default file name; the cache test expects it when the
            // remembered file is gone.
            var state = new ApplicationState("userConfig.json", FanControlServiceExtension.GetSerializerSettings(), new NullLogger(), "1");
            // Only the cache test passes false, so the restarted state's folder can come from
            // CACHE alone.
            if (toTestFolder)
                state.ChangeConfigFolder(_folder);
            return state;
        }

        private FanControlEngine NewEngine(ApplicationState state, List<Error> errors = null)
        {
            var engine = new FanControlEngine(_computer, state, _clock, new NullLogger());
            _engines.Add(engine);
            // ConfigLoaded passes a collection of Error, which is added whole. It must be
            // subscribed before LoadConfiguration to see the errors from that load.
            if (errors != null)
                engine.ConfigLoaded += errors.AddRange;
            engine.LoadConfiguration();
            return engine;
        }

        /// <summary>
        /// Json.NET accepts the single-quoted strings the tests use, and Saved reads the same
        /// FanControl object back.
        /// </summary>
        private void Write(string file, string fanControlConfig) =>
            File.WriteAllText(Path.Combine(_folder, file), "{ 'FanControl': " + fanControlConfig + " }");

        private JToken Saved(string file) => JObject.Parse(File.ReadAllText(Path.Combine(_folder, file)))["FanControl"];

        /// <summary>
        /// The cast throws InvalidCastException if the object does not implement
        /// IConfigurable&lt;T&gt;. The applied config is returned so it can be referenced later, as
        /// the control does with the mix curve.
        /// </summary>
        private static T Edit<T>(object configurable, T config)
        {
            ((IConfigurable<T>)configurable).UpdateConfig(config);
            return config;
        }

        /// <summary>
        /// Every curve type, every custom sensor type, a control, a fan and a temperature, none left at its defaults;
        /// the mix curve and the offset sensor come before the ones they read.
        /// </summary>
        private static void BuildConfig(FanControlEngine engine, string folder)
        {
            // The CPU package reading feeds the mix, time-average and linear parts. Other parts
            // reach custom sensors through identifiers such as Mix/Mix, Offset/Offset,
            // Time/Average and File/File.
            var cpu = new SerializableSensorId { Identifier = CpuPackage };
            // The offset sensor names Mix/Mix before that sensor is added, so saving and loading
            // must resolve a reference to a later entry.
            Edit<IOffsetSensorConfig>(engine.AddCustomSensor(CustomSensorType.Offset, "Offset"), new SerializableOffsetSensor
            {
                NickName = "Offset", SelectedTempSource = new SerializableSensorId { Identifier = "Mix/Mix" }, Offset = 2.5, Proportional = true,
            });
            // The mix takes the Max over two CPU readings, with AllowMissingSensor and IsHidden
            // both moved off their defaults.
            Edit<IMixSensorConfig>(engine.AddCustomSensor(CustomSensorType.Mix, "Mix"), new SerializableMixSensor
            {
                NickName = "Mix", SelectedMixFunction = SensorMixFunction.Max, AllowMissingSensor = true, IsHidden = true,
                SelectedSensors = new ISensorId[] { cpu, new SerializableSensorId { Identifier = "/intelcpu/0/temperature/1" } },
            });
            Edit<ITimeAverageSensorConfig>(engine.AddCustomSensor(CustomSensorType.TimeAverage, "Average"), new SerializableTimeAverageSensor { NickName = "Average", SelectedTempSource = cpu, SelectedTime = 7 });
            Edit<IFileSensorConfig>(engine.AddCustomSensor(CustomSensorType.File, "File"), new SerializableFileSensor { NickName = "File", FileFullName = Path.Combine(folder, "room.txt") });

            // The mix curve lists Linear and Graph, which are only added afterwards. Its config is
            // kept in mix for the control's SelectedFanCurve.
            var mix = Edit<IMixFanCurveConfig>(engine.AddFanCurve(FanCurveType.Mix, "Mix"), new SerializableMixFanCurve
            {
                Name = "Mix", SelectedFanCurves = new IFanCurveId[] { new SerializableFanCurve { Name = "Linear" }, new SerializableFanCurve { Name = "Graph" } },
                SelectedMixFunction = MixFunction.Average,
            });
            // HysteresisValueDown and IgnoreHysteresisAtLimits are set explicitly on top of the
            // values passed to the constructor.
            Edit<ILinearFanCurveConfig>(engine.AddFanCurve(FanCurveType.Linear, "Linear"), new SerializableLinearFanCurve
            {
                Name = "Linear", SelectedTempSource = cpu, MinimumTemperature = 25.5, MaximumTemperature = 75, MinimumFanSpeed = 10, MaximumFanSpeed = 90,
                HysteresisConfig = new SerializableHysteresisConfig(3, 2) { HysteresisValueDown = 4, IgnoreHysteresisAtLimits = false }, IsHidden = true,
            });
            // The graph reads the offset sensor, which reads the mix sensor, so the round trip
            // covers a chain of custom sensors.
            Edit<IGraphFanCurveConfig>(engine.AddFanCurve(FanCurveType.Graph, "Graph"), new SerializableGraphFanCurve
            {
                Name = "Graph", SelectedTempSource = new SerializableSensorId { Identifier = "Offset/Offset" }, Points = new[] { new Point(30, 10), new Point(60.5, 50), new Point(90, 100) },
                MinimumTemperature = 15, MaximumTemperature = 110, MaximumCommand = 90, HysteresisConfig = new SerializableHysteresisConfig(1, 4),
            });
            // The trigger reads the time-average sensor through its Time/Average identifier.
            Edit<ITriggerFanCurveConfig>(engine.AddFanCurve(FanCurveType.Trigger, "Trigger"), new SerializableTriggerFanCurve
            {
                Name = "Trigger", SelectedTempSource = new SerializableSensorId { Identifier = "Time/Average" }, IdleTemperature = 40, IdleFanSpeed = 30,
                LoadTemperature = 65, LoadFanSpeed = 95, ResponseTimeConfig = new SerializableResponseTimeConfig(3, 2),
            });
            Edit<IAutoFanCurveConfig>(engine.AddFanCurve(FanCurveType.Auto, "Auto"), new SerializableAutoFanCurve
            {
                Name = "Auto", SelectedTempSource = new SerializableSensorId { Identifier = "File/File" }, Step = 4, Deadband = 2, SelectedResponseTime = 3,
                MinFanSpeed = 20, MaxFanSpeed = 90, IdleTemperature = 30, LoadTemperature = 80,
            });
            // The flat curve uses RPM command mode, so CommandMode also has a non-default value in
            // the saved file.
            Edit<IFlatFanCurveConfig>(engine.AddFanCurve(FanCurveType.Flat, "Flat"), new SerializableFlatFanCurve { Name = "Flat", Percent = 1200, CommandMode = CommandMode.RPM });
            // The control is found by identifier and passed as the sync curve's SelectedControl. A
            // config file holds that control as an identifier, as the sync row of
            // ConfigLoaded_ReportsEachFault shows.
            IConfigurableControl control = engine.Controls.Single(c => c.Identifier == CpuFanControl);
            Edit<ISyncFanCurveConfig>(engine.AddFanCurve(FanCurveType.Sync, "Sync"), new SerializableSyncFanCurve { Name = "Sync", SelectedControl = control, SelectedOffset = -5, Proportional = true });

            // The config is built from control.Config and then overridden on every listed field,
            // including a three-point calibration and the paired fan sensor.
            control.UpdateConfig(new SerializableControlConfig(control.Config)
            {
                NickName = "CPU fan", Enable = true, SelectedFanCurve = mix, SelectedOffset = 3, SelectedStart = 30, SelectedStop = 20, MinimumPercent = 10,
                SelectedCommandStepUp = 4, SelectedCommandStepDown = 6, ManualControlValue = 70, ForceApply = true,
                PairedFanSensor = new SerializableSensorId { Identifier = "/lpc/nct6798d/fan/0" },
                Calibration = new[] { new CalibrationPoint(0, 0), new CalibrationPoint(50, 1000), new CalibrationPoint(100, 2000) },
            });
            // Whichever speed sensor comes first gets a nickname and is hidden.
            var fan = engine.SpeedSensors.First();
            fan.UpdateConfig(new SerializableSensorConfig { Identifier = fan.Identifier, NickName = "Front", IsHidden = true });
            // The CPU package temperature gets a nickname so that temperature configs are saved as
            // well.
            engine.Temperatures.Single(t => t.Identifier == CpuPackage).UpdateConfig(new SerializableSensorConfig { Identifier = CpuPackage, NickName = "Package" });
        }

        [Fact]
        public void SavedConfig_LoadsBackIntoAFreshEngineAsAnEqualConfig()
        {
            var state = NewState();
            BuildConfig(NewEngine(state), _folder);
            // The name is passed without an extension, and the assertions below read the result as
            // saved.json.
            Assert.True(state.SaveAllConfig("saved"));
            // The engine is disposed and removed from _engines so that Dispose does not release it
            // a second time.
            _engines[0].Dispose();
            _engines.Clear();

            var errors = new List<Error>();
            var loaded = NewState();
            // A fresh state loads the file, and the engine built on it reads that config.
            Assert.True(loaded.Load("saved.json"));
            NewEngine(loaded, errors);
            Assert.True(loaded.SaveAllConfig("copy.json"));

            // Selecting the types makes a failure message list which errors occurred.
            Assert.Empty(errors.Select(e => e.Type));
            // There are seven curves: Mix, Linear, Graph, Trigger, Auto, Flat and Sync.
            Assert.Equal(7, Saved("saved.json")["FanCurves"].Count());
            // Matching the two saved texts shows that every field of the first save survived the
            // load unchanged.
            Assert.Equal(Saved("saved.json").ToString(), Saved("copy.json").ToString());
        }

        [Fact]
        public void Configs_SaveAsNewLoadListAndDelete()
        {
            var state = NewState();
            var engine = NewEngine(state);
            engine.AddFanCurve(FanCurveType.Flat, "Flat");

            // The config is saved by full path into the folder, so first.json appears in the list
            // below.
            Assert.True(state.SaveConfigToPath(Path.Combine(_folder, "first.json")));
            // The engine follows the state, so switching to second.json empties its curves.
            state.CreateNewConfig("second");
            Assert.Equal("second.json", state.CurrentConfigFileName);
            Assert.Empty(engine.FanCurves);
            Assert.Equal(new[] { "first.json", "second.json" }, state.GetAvailableConfigs());

            // Loading first.json brings the Flat curve back into the same engine.
            Assert.True(state.Load("first.json"));
            Assert.Equal("Flat", engine.FanCurves.Single().Name);

            state.Delete("second.json");
            Assert.Equal(new[] { "first.json" }, state.GetAvailableConfigs());
            // Load returns false for a file that no longer exists.
            Assert.False(state.Load("second.json"));
        }

        [Theory]
        [InlineData(true, "other.json")]
        [InlineData(false, "userConfig.json")] // the remembered file is gone: the default name
        public void Cache_RemembersTheFolderAndTheCurrentConfig(bool keepFile, string expected)
        {
            var state = NewState();
            // An empty object is enough for Load to accept the file.
            File.WriteAllText(Path.Combine(_folder, "other.json"), "{}");
            Assert.True(state.Load("other.json"));
            // SaveCache records the folder and the current file in CACHE.
            Assert.True(state.SaveCache());
            if (!keepFile)
                File.Delete(Path.Combine(_folder, "other.json"));

            // The restarted state is not pointed at the folder, so both values must come from
            // CACHE. With other.json deleted, the name falls back to userConfig.json.
            var restarted = NewState(toTestFolder: false);

            Assert.Equal(_folder, restarted.ConfigFolder);
            Assert.Equal(expected, restarted.CurrentConfigFileName);
        }

        /// <summary>
        /// Each row pairs an older config shape with the current fields it must save as. Linear:
        /// one-way hysteresis 3 with response 5 becomes HysteresisValueUp 0, HysteresisValueDown 3,
        /// ResponseTimeUp 1, ResponseTimeDown 5. Graph: two-way 2.5 with response 3 becomes 2.5 and
        /// 3 in both directions. Trigger: response 4 applies both ways. Mix: SelectedFanCurveA and
        /// B become SelectedFanCurves. Auto: IdleFanSpeed and LoadFanSpeed become MinFanSpeed and
        /// MaxFanSpeed. Control: MatchingFanSensor, SelectedCommandStep and SelectedActivation
        /// become PairedFanSensor, both step directions and SelectedStart. File: FileName becomes
        /// FileFullName.
        /// </summary>
        [Theory]
        [InlineData("{ 'FanCurves': [ { 'Name': 'L', 'SelectedTempSource': { 'Identifier': '" + CpuPackage + @"' }, 'MinimumTemperature': 30, 'MaximumTemperature': 70,
            'MinimumFanSpeed': 20, 'MaximumFanSpeed': 100, 'SelectedHysteresis': 3, 'SelectedResponseTime': 5, 'IgnoreHysteresisAtLimits': false,
            'OneWayHysteresis': true, 'IsHidden': true, 'CommandMode': 0 } ] }", "FanCurves[0]",
            "{ 'MinimumTemperature': 30, 'IsHidden': true, 'HysteresisConfig': { 'HysteresisValueUp': 0, 'HysteresisValueDown': 3, 'ResponseTimeUp': 1, 'ResponseTimeDown': 5, 'IgnoreHysteresisAtLimits': false } }")]
        [InlineData("{ 'FanCurves': [ { 'Name': 'G', 'Points': [ '40,20', '80,80' ], 'SelectedTempSource': { 'Identifier': '" + CpuPackage + @"' }, 'SelectedHysteresis': 2.5,
            'SelectedResponseTime': 3, 'MinimumTemperature': 20, 'MaximumTemperature': 120, 'IgnoreHysteresisAtLimits': true, 'OneWayHysteresis': false,
            'MaximumCommand': 90, 'IsHidden': false, 'CommandMode': 0 } ] }", "FanCurves[0]",
            "{ 'Points': [ '40,20', '80,80' ], 'MaximumCommand': 90, 'HysteresisConfig': { 'HysteresisValueUp': 2.5, 'HysteresisValueDown': 2.5, 'ResponseTimeUp': 3, 'ResponseTimeDown': 3, 'IgnoreHysteresisAtLimits': true } }")]
        [InlineData("{ 'FanCurves': [ { 'Name': 'T', 'SelectedTempSource': { 'Identifier': '" + CpuPackage + @"' }, 'IdleTemperature': 40, 'IdleFanSpeed': 30,
            'LoadTemperature': 70, 'LoadFanSpeed': 90, 'SelectedResponseTime': 4, 'IsHidden': false, 'CommandMode': 0 } ] }", "FanCurves[0]",
            "{ 'IdleFanSpeed': 30, 'LoadFanSpeed': 90, 'ResponseTimeConfig': { 'ResponseTimeUp': 4, 'ResponseTimeDown': 4 } }")]
        [InlineData(@"{ 'FanCurves': [ { 'Name': 'A', 'Percent': 60 }, { 'Name': 'B', 'Percent': 30 },
            { 'Name': 'M', 'SelectedFanCurveA': { 'Name': 'A' }, 'SelectedFanCurveB': { 'Name': 'B' }, 'SelectedMixFunction': 2 } ] }", "FanCurves[2]",
            "{ 'SelectedFanCurves': [ { 'Name': 'A' }, { 'Name': 'B' } ], 'SelectedMixFunction': 2 }")]
        [InlineData("{ 'FanCurves': [ { 'Name': 'A', 'SelectedTempSource': { 'Identifier': '" + CpuPackage + @"' }, 'Step': 2.5, 'Deadband': 3, 'SelectedResponseTime': 2,
            'IdleTemperature': 35, 'IdleFanSpeed': 40, 'LoadTemperature': 70, 'LoadFanSpeed': 90 } ] }", "FanCurves[0]",
            "{ 'Step': 2.5, 'MinFanSpeed': 40, 'MaxFanSpeed': 90, 'IdleTemperature': 35 }")]
        [InlineData("{ 'Controls': [ { 'Identifier': '" + CpuFanControl + @"', 'NickName': 'CPU', 'MatchingFanSensor': { 'Identifier': '/lpc/nct6798d/fan/0' },
            'SelectedCommandStep': 5, 'SelectedActivation': 30 } ] }", "Controls[?(@.Identifier == '" + CpuFanControl + "')]",
            "{ 'PairedFanSensor': { 'Identifier': '/lpc/nct6798d/fan/0' }, 'SelectedCommandStepUp': 5, 'SelectedCommandStepDown': 5, 'SelectedStart': 30 }")]
        [InlineData("{ 'CustomSensors': [ { 'NickName': 'Room', 'Identifier': 'File/Room', 'IsHidden': false, 'FileName': '{folder}/room.txt' } ] }", "CustomSensors[0]",
            "{ 'FileFullName': '{folder}/room.txt' }")]
        public void LegacyShapes_AreReadAndSavedInTheCurrentShape(string config, string path, string expected)
        {
            // {folder} is replaced by the temporary folder path, and room.txt is written so the
            // file sensor row finds its file.
            Write("userConfig.json", config.Replace("{folder}", _folder));
            File.WriteAllText(Path.Combine(_folder, "room.txt"), "30");
            var state = NewState();
            var errors = new List<Error>();
            // This loads userConfig.json, the default name, from the folder.
            NewEngine(state, errors);

            // Without a name, SaveAllConfig saves back over the current file, so the legacy text
            // is replaced by the current shape.
            Assert.True(state.SaveAllConfig());

            Assert.Empty(errors.Select(e => e.Type));
            // The control row uses a JSONPath filter to pick the control by identifier rather than
            // by position.
            JToken saved = Saved("userConfig.json").SelectToken(path);
            // Only the listed properties are compared, each with DeepEquals, and the message shows
            // the saved value on failure.
            foreach (var property in JObject.Parse(expected.Replace("{folder}", _folder)).Properties())
                Assert.True(JToken.DeepEquals(property.Value, saved[property.Name]), property.Name + ": " + saved[property.Name]);
        }

        /// <summary>
        /// Each row holds one faulty config and the single error it must raise, written as the type
        /// followed by its arguments. The mix row has one missing and one present sensor and still
        /// names /gone. Two custom sensors named F report their shared identifier File/F, and two
        /// curves named F report F.
        /// </summary>
        [Theory]
        [InlineData("{ 'CustomSensors': [ { 'NickName': 'T', 'SelectedTime': 3, 'SelectedTempSource': { 'Identifier': '/gone' } } ] }", "MissingSensorTimeAverage T /gone")]
        [InlineData("{ 'CustomSensors': [ { 'NickName': 'O', 'Offset': 2, 'Proportional': false, 'SelectedTempSource': { 'Identifier': '/gone' } } ] }", "MissingSensorOffset O /gone")]
        [InlineData("{ 'CustomSensors': [ { 'NickName': 'M', 'SelectedMixFunction': 1, 'SelectedSensors': [ { 'Identifier': '/gone' }, { 'Identifier': '" + CpuPackage + "' } ] } ] }", "MissingSensorsMix M /gone")]
        [InlineData("{ 'CustomSensors': [ { 'NickName': 'F', 'FileFullName': '{folder}/gone.txt' } ] }", "MissingFileSensor {folder}/gone.txt")]
        [InlineData("{ 'CustomSensors': [ { 'NickName': 'F', 'FileFullName': '' }, { 'NickName': 'F', 'FileFullName': '' } ] }", "DuplicateCustomSensors File/F")]
        [InlineData("{ 'FanCurves': [ { 'Name': 'L', 'MinimumTemperature': 30, 'HysteresisConfig': {}, 'SelectedTempSource': { 'Identifier': '/gone' } } ] }", "MissingSensorLinearFanCurve L /gone")]
        [InlineData("{ 'FanCurves': [ { 'Name': 'G', 'Points': [ '40,20' ], 'HysteresisConfig': {}, 'SelectedTempSource': { 'Identifier': '/gone' } } ] }", "MissingSensorGraphFanCurve G /gone")]
        [InlineData("{ 'FanCurves': [ { 'Name': 'T', 'IdleTemperature': 40, 'ResponseTimeConfig': {}, 'SelectedTempSource': { 'Identifier': '/gone' } } ] }", "MissingSensorTriggerFanCurve T /gone")]
        [InlineData("{ 'FanCurves': [ { 'Name': 'A', 'MinFanSpeed': 40, 'Step': 2, 'SelectedTempSource': { 'Identifier': '/gone' } } ] }", "MissingSensorAutoFanCurve A /gone")]
        [InlineData("{ 'FanCurves': [ { 'Name': 'S', 'SelectedOffset': 0, 'SelectedControl': { 'Identifier': '/gone' } } ] }", "MissingSensorSyncFanCurve S /gone")]
        [InlineData("{ 'FanCurves': [ { 'Name': 'M', 'SelectedMixFunction': 0, 'SelectedFanCurves': [ { 'Name': 'gone' } ] } ] }", "MissingFanCurvesMixFanCurve M")]
        [InlineData("{ 'FanCurves': [ { 'Name': 'F', 'Percent': 50 }, { 'Name': 'F', 'Percent': 60 } ] }", "DuplicateFanCurves F")]
        [InlineData("{ 'TemperatureSensors': [ { 'Identifier': '/gone', 'NickName': 'Old' } ] }", "MissingTemperatureSensor /gone Old")]
        [InlineData("{ 'Controls': [ { 'Identifier': '" + CpuFanControl + "', 'NickName': 'CPU', 'SelectedFanCurve': { 'Name': 'gone' } } ] }", "MissingFanCurve CPU gone")]
        public void ConfigLoaded_ReportsEachFault(string config, string expected)
        {
            // The config is written as userConfig.json so the engine loads it when it is created.
            Write("userConfig.json", config.Replace("{folder}", _folder));
            var errors = new List<Error>();

            NewEngine(NewState(), errors);

            // Assert.Equal on the sequence also requires that no other error is reported.
            Assert.Equal(new[] { expected.Replace("{folder}", _folder) }, errors.Select(e => e.Type + " " + string.Join(" ", e.Args)));
        }
    }
}

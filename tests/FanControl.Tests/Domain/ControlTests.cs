/*
 * Runs FanControlEngine over ComputerAccessLayer and the simulated machine, checking how a control
 * turns its curve's command into the value it applies and the speed the simulated fan then
 * reports: offset, minimum, step limits, stop and start, RPM curves through a calibration, manual
 * control, a missing curve, sync curves and loading a saved config. Each test makes a flat curve,
 * points a control at it with Drive, and calls Tick so the engine runs its cycles. The state uses
 * its own file name and a serializer limited to the types these configs hold, and that file is
 * removed before and after each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FanControl.Domain;
using FanControl.Domain.Engine;
using FanControl.Domain.Interfaces;
using FanControl.Serializable;
using FanControl.Serializable.Interfaces;
using Newtonsoft.Json;
using Xunit;

namespace FanControl.Tests.Domain
{
    /// <summary>
    /// The engine over the hardware access layer and the simulated machine of the LibreHardwareMonitor
    /// stand-in, whose CPU fan (2000 RPM at 100 %) and System Fan #1 (1500 RPM) start at 40 %.
    /// </summary>
    public class ControlTests : IDisposable
    {
        private const string CpuFanControl = "/lpc/nct6798d/control/0";
        private const string CpuFan = "/lpc/nct6798d/fan/0";
        private const string SystemFanControl = "/lpc/nct6798d/control/1";
        private const string SystemFan = "/lpc/nct6798d/fan/1";

        private readonly ManualClock _clock = new ManualClock();
        private readonly ComputerAccessLayer _computer;
        private readonly ApplicationState _state;
        private readonly FanControlEngine _engine;

        public ControlTests()
        {
            _computer = new ComputerAccessLayer(new NullLogger(), new NoPlugins(), _clock);
            _computer.Initialize();
            // Only flat curves, curve references by name, control configs, sensor configs and
            // sensor ids can be read, which covers everything in the load test's file.
            var settings = new JsonSerializerSettings
            {
                Converters =
                {
                    InterfaceDeserializationMap<IFanCurveId>.GetBuilder().AddType<SerializableFlatFanCurve>().AddType<SerializableFanCurve>().Build(),
                    InterfaceDeserializationMap<IControlConfig>.GetBuilder().AddType<SerializableControlConfig>().Build(),
                    InterfaceDeserializationMap<ISensorConfig>.GetBuilder().AddType<SerializableSensorConfig>().Build(),
                    InterfaceDeserializationMap<ISensorId>.GetBuilder().AddType<SerializableSensorId>().Build(),
                },
            };
            _state = new ApplicationState("domain-tests.json", settings, new NullLogger(), "test");
            // Removing the file first makes the engine start with no saved config.
            File.Delete(Path.Combine(_state.ConfigFolder, "domain-tests.json"));
            _engine = new FanControlEngine(_computer, _state, _clock, new NullLogger());
        }

        public void Dispose()
        {
            _engine.Dispose();
            _computer.Dispose();
            File.Delete(Path.Combine(_state.ConfigFolder, "domain-tests.json"));
        }

        private IConfigurableControl Control(string identifier) => _engine.Controls.Single(c => c.Identifier == identifier);

        /// <summary>
        /// The CPU fan turns at 20 RPM per percent (2000 at 100 %), so 60 % reads 1200.
        /// </summary>
        private float? Rpm(string identifier) => _engine.SpeedSensors.Single(s => s.Identifier == identifier).Value;

        private IFanCurveId Flat(string name, float percent, CommandMode mode = CommandMode.Percent)
        {
            // The object AddFanCurve returns is both configurable and an IFanCurveId, so the same
            // object can be edited and then selected by a control.
            var curve = (IConfigurable<IFlatFanCurveConfig>)_engine.AddFanCurve(FanCurveType.Flat, name);
            curve.UpdateConfig(new SerializableFlatFanCurve { Name = name, Percent = percent, CommandMode = mode });
            return (IFanCurveId)curve;
        }

        private void Drive(string control, IFanCurveId curve, Action<SerializableControlConfig> edit = null)
        {
            // Steps of 100 let a control reach its target in a single cycle from its 40 % start,
            // unless a test sets them lower.
            var config = new SerializableControlConfig(Control(control).Config)
            {
                Enable = true, SelectedFanCurve = curve, SelectedCommandStepUp = 100, SelectedCommandStepDown = 100,
            };
            edit?.Invoke(config);
            Control(control).UpdateConfig(config);
        }

        [Fact]
        public void Control_FollowsItsCurve_TheSimulatedFanTurnsAtThatSpeed()
        {
            Drive(CpuFanControl, Flat("Flat", 60));

            // After two cycles the control holds 60 % and the fan reads 60 % of 2000 RPM, which is
            // 1200.
            _clock.Tick(2);

            Assert.Equal(60, Control(CpuFanControl).Value);
            Assert.Equal(1200, Rpm(CpuFan));
        }

        [Theory]
        [InlineData(60, 0, 0, 100, 0, 60)] // the curve's command
        [InlineData(60, 10, 0, 100, 0, 70)] // plus the offset
        [InlineData(20, 0, 35, 100, 0, 35)] // never below the minimum percent
        [InlineData(60, 0, 0, 5, 0, 45)] // at most one step up from the 40 % it had
        [InlineData(20, 0, 0, 5, 0, 35)] // at most one step down
        [InlineData(15, 0, 0, 100, 20, 0)] // at or below the stop percent the fan stops
        public void Control_AppliesItsRules(float percent, float offset, int minimum, float step, int stop, float expected)
        {
            Drive(CpuFanControl, Flat("Flat", percent), c =>
            {
                c.SelectedOffset = offset;
                c.MinimumPercent = minimum;
                c.SelectedCommandStepUp = c.SelectedCommandStepDown = step;
                c.SelectedStop = stop;
                // With a stop percent the start is set 10 higher, e.g. stop 20 and start 30;
                // without a stop both are 0.
                c.SelectedStart = stop == 0 ? 0 : stop + 10;
            });

            _clock.Tick(2);

            Assert.Equal(expected, Control(CpuFanControl).Value);
            // Step cases from 40 %: step 5 gives 45 going up and 35 going down; 35 % then reads 35
            // × 20 = 700 RPM, and a stopped fan reads 0.
            Assert.Equal(expected * 20, Rpm(CpuFan));
        }

        [Theory]
        [InlineData(true, 1500f)]   // the calibration turns 1500 RPM into 75 %
        [InlineData(false, 800f)]   // without one the control is left at its default 40 %
        public void Control_RpmModeCurve_GoesThroughTheCalibration(bool calibrated, float expectedRpm)
        {
            var calibration = new[] { new CalibrationPoint(0, 0), new CalibrationPoint(50, 1000), new CalibrationPoint(100, 2000) };
            // 1500 RPM falls between the points (50, 1000) and (100, 2000), so it is 75 %, and 75
            // % of 2000 is 1500 RPM; without a calibration the fan stays at 40 %, which is 800
            // RPM.
            Drive(CpuFanControl, Flat("Rpm", 1500, CommandMode.RPM), c => c.Calibration = calibrated ? calibration : null);

            _clock.Tick(2);

            Assert.Equal(expectedRpm, Rpm(CpuFan));
        }

        [Fact]
        public void Control_StopAndStartEditedAlone_ReachTheCalibration()
        {
            var calibration = new[] { new CalibrationPoint(0, 0), new CalibrationPoint(50, 1000), new CalibrationPoint(100, 2000) };
            var curve = Flat("Flat", 60);
            Drive(CpuFanControl, curve, c => c.Calibration = calibration);
            _clock.Tick(2);

            // Only stop and start change here; the calibration stays, because the config is copied
            // from the current one.
            Control(CpuFanControl).UpdateConfig(new SerializableControlConfig(Control(CpuFanControl).Config) { SelectedStop = 30, SelectedStart = 40 });
            ((IConfigurable<IFlatFanCurveConfig>)curve).UpdateConfig(new SerializableFlatFanCurve { Name = "Flat", Percent = 20 });
            _clock.Tick(2);

            // 20 % lies in the stopped band up to 30 %, so the turning fan is held at its start.
            Assert.Equal(40, Control(CpuFanControl).Value);
        }

        [Theory]
        [InlineData(true, 70f)]    // manual control ignores the curve
        [InlineData(false, 40f)]   // a curve that no longer exists leaves the fan to its default
        public void Control_ManualOrMissingCurve(bool manual, float expected)
        {
            // The control selects a curve by a name that no curve has.
            Drive(CpuFanControl, new SerializableFanCurve { Name = "Gone" }, c =>
            {
                c.ManualControl = manual;
                c.ManualControlValue = 70;
            });

            _clock.Tick(2);

            Assert.Equal(expected, Control(CpuFanControl).Value);
        }

        [Theory]
        [InlineData(10, false, 1050f)] // 60 % + 10 = 70 % of 1500 RPM
        [InlineData(-20, true, 720f)]  // 60 % - 20 % of it = 48 %
        public void Sync_FollowsAnotherControl(int offset, bool proportional, float expectedRpm)
        {
            Drive(CpuFanControl, Flat("Flat", 60));
            // The sync curve reads the value of the CPU fan control, which follows the flat 60 %
            // curve.
            var sync = (IConfigurable<ISyncFanCurveConfig>)_engine.AddFanCurve(FanCurveType.Sync, "Sync");
            sync.UpdateConfig(new SerializableSyncFanCurve { Name = "Sync", SelectedControl = Control(CpuFanControl), SelectedOffset = offset, Proportional = proportional });
            // System Fan #1 turns at 15 RPM per percent: 60 + 10 = 70 % gives 1050 RPM, and 60
            // less 20 % of 60 = 48 % gives 720 RPM.
            Drive(SystemFanControl, (IFanCurveId)sync);

            _clock.Tick(3);

            Assert.Equal(expectedRpm, Rpm(SystemFan));
        }

        [Fact]
        public void LoadConfiguration_AppliesTheSavedControlsAndReportsWhatIsMissing()
        {
            // The file names a fan sensor and a paired fan the machine does not have, and a
            // control that does not exist; the CPU control is enabled with the Flat curve.
            File.WriteAllText(Path.Combine(_state.ConfigFolder, "domain-tests.json"), @"{ ""FanControl"": {
                ""FanCurves"": [ { ""Name"": ""Flat"", ""Percent"": 60 } ],
                ""FanSensors"": [ { ""Identifier"": ""/lpc/nct6798d/fan/9"", ""NickName"": ""Old fan"" } ],
                ""Controls"": [
                    { ""Identifier"": """ + CpuFanControl + @""", ""NickName"": ""CPU"", ""Enable"": true, ""SelectedFanCurve"": { ""Name"": ""Flat"" },
                      ""PairedFanSensor"": { ""Identifier"": ""/lpc/nct6798d/fan/8"" }, ""SelectedCommandStepUp"": 100 },
                    { ""Identifier"": ""/lpc/nct6798d/control/9"", ""NickName"": ""Gone"" } ] } }");
            var errors = new List<Error>();
            _engine.ConfigLoaded += errors.AddRange;

            _engine.LoadConfiguration();
            _clock.Tick(2);

            // Missing fan sensors are reported first, then the control's missing paired fan (named
            // by the control's identifier, since the control has no such nickname argument), then
            // the missing control; the loaded CPU control still drives the fan to 60 %, 1200 RPM.
            Assert.Equal(new[] { "MissingFanSensor /lpc/nct6798d/fan/9 Old fan", "MissingFanSensor /lpc/nct6798d/fan/8 " + CpuFanControl, "MissingControlSensor /lpc/nct6798d/control/9 Gone" },
                errors.Select(e => e.Type + " " + string.Join(" ", e.Args)));
            Assert.Equal(1200, Rpm(CpuFan));
        }
    }
}

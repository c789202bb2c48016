/*
 * Checks the fan curve kinds (linear, graph, trigger, mix, auto and flat) by setting the CPU
 * fake's temperature, calling Update and reading GetCommand, the percent each curve asks for. The
 * CPU starts at 50 °C in a fresh Temperatures per test, so a curve built on it already has a
 * command before any update. Hysteresis and response times show up as commands that hold for small
 * changes or for a number of updates. A missing sensor or curve gives a null command.
 */
using System.Windows;
using FanControl.Domain;
using FanControl.Domain.FanCurves;
using FanControl.Serializable;
using FanControl.Serializable.Interfaces;
using Xunit;

namespace FanControl.Tests.Domain
{
    public class FanCurveTests
    {
        private readonly Temperatures _temperatures = new Temperatures();
        private readonly FakeSensor _cpu;

        public FanCurveTests() => _cpu = _temperatures.Add("/cpu/temperature/0", 50);

        /// <summary>
        /// Every linear curve here maps 30 °C → 20 % up to 70 °C → 100 %; only the hysteresis
        /// varies.
        /// </summary>
        private LinearFanCurve Linear(SerializableHysteresisConfig hysteresis) => new LinearFanCurve(new SerializableLinearFanCurve
        {
            Name = "Linear", SelectedTempSource = _cpu, MinimumTemperature = 30, MaximumTemperature = 70,
            MinimumFanSpeed = 20, MaximumFanSpeed = 100, HysteresisConfig = hysteresis,
        }, _temperatures.Repository);

        /// <summary>
        /// One control step: set the reading, let the curve update, and return the command it now
        /// gives.
        /// </summary>
        private static float? Next(BaseFanCurve curve, FakeSensor sensor, float temperature)
        {
            sensor.Value = temperature;
            curve.Update();
            return curve.GetCommand();
        }

        [Fact]
        public void Linear_MapsTheTemperatureBetweenItsLimits()
        {
            // 20 % at 30 °C up to 100 % at 70 °C: 2 % a degree.
            Assert.Equal(60, Linear(new SerializableHysteresisConfig(0, 0)).GetCommand());
        }

        /// <summary>
        /// Starting from 50 °C (60 %): 53 °C gives 20 + 23 × 2 = 66, 47 °C gives 20 + 17 × 2 = 54,
        /// and 75 °C clamps to the 100 % maximum.
        /// </summary>
        [Theory]
        [InlineData(51, 60)]  // a rise smaller than the 2 °C hysteresis keeps the command
        [InlineData(53, 66)]  // a rise of 3 °C passes
        [InlineData(47, 54)]  // so does a fall of 3 °C
        [InlineData(75, 100)] // past the limit the hysteresis is ignored
        public void Linear_Hysteresis(float temperature, float expected)
        {
            var curve = Linear(new SerializableHysteresisConfig(2, 1));

            Assert.Equal(expected, Next(curve, _cpu, temperature));
        }

        [Fact]
        public void Linear_ResponseTime_AFallMustLastThatManyUpdates()
        {
            // At 40 °C the line gives 20 + 10 × 2 = 40 %, but the drop from 60 % only takes effect
            // on the third update in a row at that temperature.
            var curve = Linear(new SerializableHysteresisConfig(2, 1) { ResponseTimeDown = 3 });

            Assert.Equal(60, Next(curve, _cpu, 40));
            Assert.Equal(60, Next(curve, _cpu, 40));
            Assert.Equal(40, Next(curve, _cpu, 40));
        }

        [Fact]
        public void Linear_MissingSensor_GivesNoCommand()
        {
            // No limits are set here; the point is only that "/missing" resolves to nothing.
            var curve = new LinearFanCurve(new SerializableLinearFanCurve { Name = "Linear", SelectedTempSource = new SerializableSensorId { Identifier = "/missing" } }, _temperatures.Repository);

            curve.Update();

            Assert.Null(curve.GetCommand());
        }

        /// <summary>
        /// Points (40, 20) and (80, 80) give 1.5 % per degree, so 60 °C → 20 + 20 × 1.5 = 50. Below
        /// the first point the command stays 20, and above the last it stays 80. The points are
        /// listed out of order, and the reported graph point matches the clamped command too.
        /// </summary>
        [Theory]
        [InlineData(60, 50)]
        [InlineData(30, 20)]
        [InlineData(95, 80)]
        public void Graph_InterpolatesBetweenItsPoints(float temperature, float expected)
        {
            var curve = new GraphFanCurve(new SerializableGraphFanCurve
            {
                Name = "Graph", SelectedTempSource = _cpu, Points = new[] { new Point(80, 80), new Point(40, 20) },
                HysteresisConfig = new SerializableHysteresisConfig(0, 0),
            }, _temperatures.Repository);

            Assert.Equal(expected, Next(curve, _cpu, temperature));
            Assert.Equal(new Point(temperature, expected), curve.CurrentGraphPoint);
        }

        [Fact]
        public void Graph_Hysteresis_KeepsTheCommandForSmallChanges()
        {
            var curve = new GraphFanCurve(new SerializableGraphFanCurve
            {
                Name = "Graph", SelectedTempSource = _cpu, Points = new[] { new Point(40, 20), new Point(80, 80) },
                HysteresisConfig = new SerializableHysteresisConfig(5, 1),
            }, _temperatures.Repository);

            // At the starting 50 °C the command is 20 + 10 × 1.5 = 35. 54 °C is 4 degrees away,
            // under the 5 °C hysteresis, so 35 holds. 56 °C is 6 away and gives 20 + 16 × 1.5 =
            // 44.
            Assert.Equal(35, curve.GetCommand());
            Assert.Equal(35, Next(curve, _cpu, 54));
            Assert.Equal(44, Next(curve, _cpu, 56));
        }

        [Fact]
        public void Trigger_SwitchesAtItsThresholdsAfterTheResponseTime()
        {
            var curve = new TriggerFanCurve(new SerializableTriggerFanCurve
            {
                Name = "Trigger", SelectedTempSource = _cpu, IdleTemperature = 40, IdleFanSpeed = 30,
                LoadTemperature = 70, LoadFanSpeed = 90, ResponseTimeConfig = new SerializableResponseTimeConfig(2, 1),
            }, _temperatures.Repository);

            // At 50 °C, between the thresholds, the curve starts idle. With this config, 75 °C
            // needs a second update before the load speed applies, 50 °C keeps the load speed, and
            // 35 °C returns to idle on the first update.
            Assert.Equal(30, curve.GetCommand());
            Assert.Equal(30, Next(curve, _cpu, 75));
            Assert.Equal(90, Next(curve, _cpu, 75));
            Assert.Equal(90, Next(curve, _cpu, 50));
            Assert.Equal(30, Next(curve, _cpu, 35));
        }

        /// <summary>
        /// With flat curves at 60 % and 30 %, the sum is 90 and the average 45. Subtract takes the
        /// first minus the second: 60 − 30 = 30.
        /// </summary>
        [Theory]
        [InlineData(MixFunction.Max, 60f)]
        [InlineData(MixFunction.Min, 30f)]
        [InlineData(MixFunction.Sum, 90f)]
        [InlineData(MixFunction.Average, 45f)]
        [InlineData(MixFunction.Subtract, 30f)]
        public void Mix_CombinesItsCurves(MixFunction function, float expected)
        {
            var curves = new OrderedCollection<BaseFanCurve>();
            curves.Add(new FlatFanCurve(new SerializableFlatFanCurve { Name = "A", Percent = 60 }));
            curves.Add(new FlatFanCurve(new SerializableFlatFanCurve { Name = "B", Percent = 30 }));
            // The flat curves themselves serve as the curve ids the mix looks up in the
            // repository.
            var mix = new MixFanCurve(new SerializableMixFanCurve
            {
                Name = "Mix", SelectedMixFunction = function, SelectedFanCurves = new IFanCurveId[] { curves[0], curves[1] },
            }, new FanControl.Domain.Engine.FanCurveRepository(curves));

            Assert.Equal(expected, mix.GetCommand());
        }

        [Fact]
        public void Mix_MissingCurve_GivesNoCommand()
        {
            var curves = new OrderedCollection<BaseFanCurve>();
            curves.Add(new FlatFanCurve(new SerializableFlatFanCurve { Name = "A", Percent = 60 }));
            // "Gone" is not in the repository, so the mix gives no command even though "A" has
            // one.
            var mix = new MixFanCurve(new SerializableMixFanCurve
            {
                Name = "Mix", SelectedFanCurves = new IFanCurveId[] { curves[0], new SerializableFanCurve { Name = "Gone" } },
            }, new FanControl.Domain.Engine.FanCurveRepository(curves));

            Assert.Null(mix.GetCommand());
        }

        [Fact]
        public void Auto_StartsOnItsLineThenStepsAfterTheDeadbandAndResponseTime()
        {
            var curve = new AutoFanCurve(new SerializableAutoFanCurve
            {
                Name = "Auto", SelectedTempSource = _cpu, IdleTemperature = 30, LoadTemperature = 70,
                MinFanSpeed = 40, MaxFanSpeed = 80, Step = 5, Deadband = 3, SelectedResponseTime = 2,
            }, _temperatures.Repository);

            // The line runs from 40 % at 30 °C to 80 % at 70 °C, 1 % per degree, so 50 °C starts
            // at 60 %. 52 °C is within the 3 °C deadband. 55 °C is outside it, but only the second
            // such update moves the command, by one 5 % step. 71 °C is past the load temperature
            // and gives the maximum at once.
            Assert.Equal(60, curve.GetCommand());
            Assert.Equal(60, Next(curve, _cpu, 52));
            Assert.Equal(60, Next(curve, _cpu, 55));
            Assert.Equal(65, Next(curve, _cpu, 55));
            Assert.Equal(80, Next(curve, _cpu, 71));
            Assert.Equal(60, Next(curve, _cpu, 50));  // back in between: on the line again
        }

        [Fact]
        public void Flat_GivesItsPercent()
        {
            Assert.Equal(42, new FlatFanCurve(new SerializableFlatFanCurve { Name = "Flat", Percent = 42 }).GetCommand());
        }
    }
}

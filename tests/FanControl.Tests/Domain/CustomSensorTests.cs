/*
 * Builds each custom sensor kind (mix, offset, file and time average) from its serializable config
 * and checks its Value against known inputs. Each test gets a fresh Temperatures holding CPU 40,
 * GPU 60 and disk 20, and the sensors under test resolve their sources by id through its
 * Repository. The file tests write a real temp file and delete it afterwards.
 */
using System;
using System.Globalization;
using System.IO;
using FanControl.Domain.CustomSensors;
using FanControl.Serializable;
using FanControl.Serializable.Interfaces;
using Xunit;

namespace FanControl.Tests.Domain
{
    public class CustomSensorTests
    {
        private readonly Temperatures _temperatures = new Temperatures();
        private readonly FakeSensor _cpu;
        private readonly FakeSensor _gpu;
        private readonly FakeSensor _disk;

        public CustomSensorTests()
        {
            _cpu = _temperatures.Add("/cpu/temperature/0", 40);
            _gpu = _temperatures.Add("/gpu/temperature/0", 60);
            _disk = _temperatures.Add("/hdd/temperature/0", 20);
        }

        /// <summary>
        /// With readings 40, 60 and 20, the average is 120 / 3 = 40. Subtract takes the first
        /// sensor minus the others: 40 − 60 − 20 = −40.
        /// </summary>
        [Theory]
        [InlineData(SensorMixFunction.Average, 40f)]
        [InlineData(SensorMixFunction.Max, 60f)]
        [InlineData(SensorMixFunction.Min, 20f)]
        [InlineData(SensorMixFunction.Sum, 120f)]
        [InlineData(SensorMixFunction.Subtract, -40f)]
        public void Mix_CombinesItsSensors(SensorMixFunction function, float expected)
        {
            var mix = new MixSensor(new SerializableMixSensor
            {
                NickName = "Mix", SelectedMixFunction = function, SelectedSensors = new ISensorId[] { _cpu, _gpu, _disk },
            }, _temperatures.Repository);

            Assert.Equal(expected, mix.Value);
        }

        [Fact]
        public void Mix_MinOfFanSpeeds_GivesTheSlowest()
        {
            // These fan sensors are added after the Repository already exists, and the mix still
            // finds them by id.
            var mix = new MixSensor(new SerializableMixSensor
            {
                NickName = "Mix", SelectedMixFunction = SensorMixFunction.Min,
                SelectedSensors = new ISensorId[] { _temperatures.Add("/lpc/fan/0", 1500), _temperatures.Add("/lpc/fan/1", 1200) },
            }, _temperatures.Repository);

            Assert.Equal(1200f, mix.Value);
        }

        [Theory]
        [InlineData(false, null)]
        [InlineData(true, 60f)]
        public void Mix_MissingSensor_GivesNoValueUnlessAllowed(bool allowMissingSensor, float? expected)
        {
            // "/missing" is registered nowhere. Max over {60, missing} is null unless missing
            // sensors may be skipped, and then it is 60.
            var mix = new MixSensor(new SerializableMixSensor
            {
                NickName = "Mix", SelectedMixFunction = SensorMixFunction.Max, AllowMissingSensor = allowMissingSensor,
                SelectedSensors = new ISensorId[] { _gpu, new SerializableSensorId { Identifier = "/missing" } },
            }, _temperatures.Repository);

            Assert.Equal(expected, mix.Value);
        }

        /// <summary>
        /// The CPU reads 40. A fixed offset adds degrees: 40 + 10 = 50 and 40 − 5 = 35. A
        /// proportional one adds a percentage of the reading: 40 × 1.10 = 44 and 40 × 0.50 = 20.
        /// </summary>
        [Theory]
        [InlineData(10, false, 50f)]
        [InlineData(-5, false, 35f)]
        [InlineData(10, true, 44f)]
        [InlineData(-50, true, 20f)]
        public void Offset_AddsAFixedOrProportionalOffset(double offset, bool proportional, float expected)
        {
            var sensor = new OffsetSensor(new SerializableOffsetSensor
            {
                NickName = "Offset", SelectedTempSource = _cpu, Offset = offset, Proportional = proportional,
            }, _temperatures.Repository);

            // Compared to three decimal places, since the proportional results come from float and
            // double arithmetic.
            Assert.Equal(expected, sensor.Value.Value, 3);
        }

        [Fact]
        public void File_ReadsTheNumberInTheFileWhenItChanges()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sensor");
            try
            {
                // The constructor already reads the file, so Value is set before any Update.
                File.WriteAllText(path, "42.5");
                var sensor = new FileSensor(new SerializableFileSensor { NickName = "File", FileFullName = path }, new NullLogger());
                Assert.Equal(42.5f, sensor.Value);

                File.WriteAllText(path, "not a number");
                // Each rewrite moves the last-write time further ahead, so every write carries a
                // later timestamp than the one before.
                File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddMinutes(1));
                sensor.Update();
                // Text that is not a number gives no value rather than keeping 42.5.
                Assert.Null(sensor.Value);

                File.WriteAllText(path, "55");
                File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddMinutes(2));
                sensor.Update();
                Assert.Equal(55f, sensor.Value);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void File_ReadsADotDecimalUnderACommaCulture()
        {
            var culture = CultureInfo.CurrentCulture;
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sensor");
            try
            {
                // German formatting uses a comma as its decimal separator, so reading "42.5" as
                // 42.5 shows the file is parsed independently of the current culture.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                File.WriteAllText(path, "42.5");
                Assert.Equal(42.5f, new FileSensor(new SerializableFileSensor { NickName = "File", FileFullName = path }, new NullLogger()).Value);
            }
            finally
            {
                // Restored in finally so a failed assertion does not leave the thread on de-DE.
                CultureInfo.CurrentCulture = culture;
                File.Delete(path);
            }
        }

        [Fact]
        public void TimeAverage_AveragesTheLastReadings()
        {
            // The sensor is built while the CPU reads 40, and that reading counts. So 70 gives (40
            // + 70) / 2 = 55, 100 gives (40 + 70 + 100) / 3 = 70, and 130 gives (70 + 100 + 130) /
            // 3 = 100 once the three-reading window drops the 40.
            var sensor = new TimeAverageSensor(new SerializableTimeAverageSensor { NickName = "Average", SelectedTempSource = _cpu, SelectedTime = 3 }, _temperatures.Repository);

            foreach (var (reading, average) in new[] { (70f, 55f), (100f, 70f), (130f, 100f) })
            {
                _cpu.Value = reading;
                sensor.Update();
                Assert.Equal(average, sensor.Value);
            }
        }
    }
}

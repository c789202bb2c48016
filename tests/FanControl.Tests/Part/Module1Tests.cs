/*
 * Calls InitMonitor, then reads the CPU temperature and power through pointers to local doubles,
 * which is why the class is unsafe. The second test overwrites MonitorWrapper's private static
 * cpuType by reflection and expects −1 for both values, then calls InitMonitor again afterwards.
 */
using System.Reflection;
using Xunit;

namespace FanControl.Tests.Part
{
    public unsafe class Module1Tests
    {
        [Fact]
        public void GetCPUMetrics_AfterInit_ReadsTheIntelPackageSensors()
        {
            Module1.InitMonitor();
            double temperature, power;

            Module1.GetCPUMetrics(&temperature, &power);

            // The simulated Intel CPU reports "CPU Package" at 48 °C and 35.5 W.
            Assert.Equal(48, temperature);
            Assert.Equal(35.5, power);
        }

        [Theory]
        [InlineData("AMD")]
        [InlineData("")]
        public void GetCPUMetrics_SensorsMissingForTheVendor_GivesMinusOne(string cpuType)
        {
            Module1.InitMonitor();
            FieldInfo field = typeof(MonitorWrapper).GetField("cpuType", BindingFlags.Static | BindingFlags.NonPublic);
            field.SetValue(null, cpuType);
            double temperature, power;

            Module1.GetCPUMetrics(&temperature, &power);

            Assert.Equal(-1, temperature);
            Assert.Equal(-1, power);
            Module1.InitMonitor();
        }
    }
}

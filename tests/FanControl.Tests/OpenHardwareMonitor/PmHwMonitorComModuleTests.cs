using OpenHardwareMonitor;
using Xunit;

namespace FanControl.Tests.OpenHardwareMonitor
{
    public class PmHwMonitorComModuleTests
    {
        [Fact]
        public void GetCpuTemperature_SamplesCpuAndGpuTemperaturesAndFans()
        {
            var monitor = new PmHwMonitorComModule();
            Assert.True(monitor.InitHwMonitor());

            float cpuTemperature = monitor.GetCpuTemperature();

            // Average of "CPU Core #1" (46) and "CPU Core #2" (52); "CPU Package" (48) is not a core.
            Assert.Equal(49f, cpuTemperature);
            Assert.Equal(49f, monitor.GetLastCPUTemperature());
            Assert.Equal(800f, monitor.GetLastCPUFanRPM());   // "CPU Fan" at its default 40 % of 2000 RPM
            Assert.Equal(52f, monitor.GetLastGPUTemperature());
            Assert.Equal(900f, monitor.GetLastGPUFanRPM());   // "GPU Fan" at its default 30 % of 3000 RPM
            monitor.Cleanup();
        }

        [Fact]
        public void Readings_AreZeroWithoutAnOpenMonitor()
        {
            var monitor = new PmHwMonitorComModule();
            monitor.Cleanup();

            Assert.Equal(0f, monitor.GetCpuTemperature());
            Assert.Equal(0f, monitor.GetLastCPUTemperature());
            Assert.Equal(0f, monitor.GetLastCPUFanRPM());
            Assert.Equal(0f, monitor.GetLastGPUTemperature());
            Assert.Equal(0f, monitor.GetLastGPUFanRPM());
        }
    }
}

using System;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Text;
using _472正式窗口;
using Xunit;

namespace FanControl.Tests.Helper472
{
    /// <summary>
    /// The helper's jobs as Form1 joins them, without a display: Form1_Load opens the groups, the worker writes the
    /// text, WndProc sets the fans. The exit when the host window is missing ends the process; the README's command
    /// shows it.
    /// </summary>
    public class HardwareMonitorTests : IDisposable
    {
        public void Dispose() => HardwareMonitor.CloseComputer();

        /// <summary>
        /// One pass of the worker, or two with <paramref name="between"/> run between them: the text in the shared memory
        /// (Mono crashes on unnamed maps).
        /// </summary>
        private static string Text(Action between = null)
        {
            using (var map = MemoryMappedFile.CreateNew("MySharedMemory", 12240))
            using (MemoryMappedViewAccessor view = map.CreateViewAccessor())
            {
                HardwareMonitor.GetMonitoringData(view);
                if (between != null)
                {
                    between();
                    HardwareMonitor.GetMonitoringData(view);
                }
                var bytes = new byte[12240];
                view.ReadArray(0, bytes, 0, bytes.Length);
                return Encoding.UTF8.GetString(bytes, 0, Array.IndexOf(bytes, (byte)0));
            }
        }

        // Form1_Load opens group 0 at start; the host's "100 N" reopens with N's digits.
        [Theory]
        [InlineData(0, "")]
        [InlineData(2, "[Intel Core i7-12700K]")]
        [InlineData(1247, "[Simulated Z690 Motherboard][Intel Core i7-12700K][NVIDIA GeForce RTX 3070][Simulated AIO Cooler]")]
        public void OpenComputer_EachDigitOpensOneGroup(int groups, string hardware)
        {
            HardwareMonitor.OpenComputer(groups);

            Assert.Equal(hardware, string.Concat(Text().Split('\n').Where(line => line.StartsWith("["))));
        }

        [Fact]
        public void GetMonitoringData_WritesHardwareSubHardwareSensorsAndControlMarks()
        {
            HardwareMonitor.OpenComputer(14);

            // The GPU's last line, its power reading, depends on whether the domain library has turned NVML off.
            Assert.StartsWith(
                "[Simulated Z690 Motherboard]\nZYJ=Nuvoton NCT6798D\nCPU Core=44\nSystem=33\nCPU Fan=800\nCPU Fan=40\n" +
                "CPU K=1\nSystem Fan #1=600\nSystem Fan #1=40\n" +
                "[NVIDIA GeForce RTX 3070]\nGPU Core=52\nGPU Fan=900\nGPU Fan=30\nGPU K=1\nGPU Core=12\n",
                Text());
        }

        [Fact]
        public void GetMonitoringData_AShorterTextEndsWhereItEnds()
        {
            HardwareMonitor.OpenComputer(14);
            HardwareMonitor.SetFanDuty(10, 75);

            // 1500 RPM becomes 800: the second pass is one byte shorter.
            var text = Text(() => HardwareMonitor.SetFanDuty(10, 101));

            Assert.Equal(Text(), text);
        }

        // The simulated CPU fan turns at duty % of 2000 RPM (default 40 %), the GPU fan at duty % of 3000 (default 30 %).
        [Theory]
        [InlineData(10, "CPU Fan=1500\n", "CPU Fan=800\n")]
        [InlineData(20, "GPU Fan=2250\n", "GPU Fan=900\n")]
        public void SetFanDuty_SetsTheDutyAndAbove100ReturnsToDefault(int fan, string at75, string atDefault)
        {
            HardwareMonitor.OpenComputer(14);

            HardwareMonitor.SetFanDuty(fan, 75);
            Assert.Contains(at75, Text());

            HardwareMonitor.SetFanDuty(fan, 101);
            Assert.Contains(atDefault, Text());
        }
    }
}

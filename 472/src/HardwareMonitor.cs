/*
 * Wraps one static LibreHardwareMonitor Computer shared by Form1's UI and worker threads.
 * OpenComputer creates and opens it with hardware groups chosen by decimal digits, and
 * CloseComputer closes it and sets it to null, so changing groups takes a close followed by an
 * open. GetMonitoringData refreshes all hardware through UpdateVisitor and writes the readings as
 * UTF-8 text into a shared view. SetFanDuty refreshes the same way, then sets or resets the
 * controls of fan sensors whose names match.
 */
using LibreHardwareMonitor.Hardware;
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.IO.MemoryMappedFiles;

namespace _472正式窗口
{
    public static class HardwareMonitor
    {
        /// <summary>
        /// Null means closed; GetMonitoringData does nothing while it is null.
        /// </summary>
        private static Computer computer;

        /// <summary>
        /// Each decimal digit 1-7 in groupDigits enables one group: 25 enables CPU and storage, and 0 enables
        /// none. This does nothing while a Computer is open, so CloseComputer must come first to
        /// change groups.
        /// </summary>
        public static void OpenComputer(int groupDigits)
        {
            if (computer == null)
            {
                computer = new Computer
                {
                    IsMotherboardEnabled = ContainsDigit(groupDigits, 1),
                    IsCpuEnabled = ContainsDigit(groupDigits, 2),
                    IsMemoryEnabled = ContainsDigit(groupDigits, 3),
                    IsGpuEnabled = ContainsDigit(groupDigits, 4),
                    IsStorageEnabled = ContainsDigit(groupDigits, 5),
                    IsNetworkEnabled = ContainsDigit(groupDigits, 6),
                    IsControllerEnabled = ContainsDigit(groupDigits, 7)
                };
                computer.Open();
            }
        }

        /// <summary>
        /// The digit is matched as text: for 25 and digit 5, "25" contains '5', so the result is
        /// true. Order and repeats don't matter, so 52 and 255 enable the same groups as 25.
        /// </summary>
        private static bool ContainsDigit(int number, int digit)
        {
            string numberString = number.ToString();
            char digitChar = digit.ToString()[0];
            return numberString.Contains(digitChar);
        }

        public static void GetMonitoringData(MemoryMappedViewAccessor buffer)
        {
            if (computer != null)
            {
                var sb = new StringBuilder();
                computer.Accept(new UpdateVisitor());

                foreach (IHardware hardware in computer.Hardware)
                {
                    // The text has a "[name]" line for each hardware item, a "ZYJ=name" line for
                    // each subhardware item and "name=value" lines for sensors; a null sensor
                    // value formats as empty.
                    sb.AppendFormat("[{0}]\n", hardware.Name);

                    foreach (IHardware subhardware in hardware.SubHardware)
                    {
                        sb.AppendFormat("ZYJ={0}\n", subhardware.Name);
                        foreach (var sensor in subhardware.Sensors)
                        {
                            sb.AppendFormat("{0}={1}\n", sensor.Name, sensor.Value);
                            // A "CPU K=1" line follows a CPU Fan sensor that has a control; CPU
                            // fans are checked only among subhardware sensors and GPU fans only
                            // among top-level sensors.
                            if (sensor.Name.Contains("CPU Fan") && sensor.Control != null)
                            {
                                sb.AppendFormat("{0}={1}\n", "CPU K", "1");
                            }
                        }
                    }

                    foreach (var sensor in hardware.Sensors)
                    {
                        sb.AppendFormat("{0}={1}\n", sensor.Name, sensor.Value);
                        if (sensor.Name.Contains("GPU Fan") && sensor.Control != null)
                            sb.AppendFormat("{0}={1}\n", "GPU K", "1");
                    }
                }
                byte[] data = Encoding.UTF8.GetBytes(sb.ToString());
                // WriteArray throws if the text is longer than the view's capacity.
                buffer.WriteArray(0, data, 0, data.Length);
                // A zero byte ends the text so bytes of a longer earlier pass are not read.
                if (data.Length < buffer.Capacity) buffer.Write(data.Length, (byte)0);
                sb.Clear();
                // This sleep and the worker's own 500 ms sleep give about one pass per second.
                Thread.Sleep(500);
            }
        }

        public static void SetFanDuty(int fan, int duty)
        {
            computer.Accept(new UpdateVisitor());
            foreach (IHardware hardware in computer.Hardware)
            {
                // Top-level and subhardware sensors are searched together. For fan 10, the first
                // matching CPU Fan sensor with a control is set, and break leaves the loop only
                // for this hardware item; for 20 and 30, every matching sensor is set. For
                // example, a duty of 101 calls SetDefault.
                foreach (var sensor in hardware.Sensors.Concat(hardware.SubHardware.SelectMany(subhardware => subhardware.Sensors)))
                {
                    string sensorName = sensor.Name;
                    if (fan == 10 && sensorName.Contains("CPU Fan")&& sensor.Control != null)
                    {
                        if(!(duty > 100)) sensor.Control.SetSoftware(duty);
                        else sensor.Control.SetDefault();
                        break;
                    }
                    else if(fan == 20 && sensorName.Contains("GPU Fan") && sensor.Control != null)
                    {
                        if(!(duty > 100)) sensor.Control.SetSoftware(duty);
                        else sensor.Control.SetDefault();
                    }
                    else if(fan == 30 && sensorName.Contains("System Fan") && sensor.Control != null)
                    {
                        if (!(duty > 100)) sensor.Control.SetSoftware(duty);
                        else sensor.Control.SetDefault();
                    }
                }
            }
        }

        public static void CloseComputer()
        {
            if (computer != null)
            {
                computer.Close();
                computer = null;
            }
        }

        /// <summary>
        /// Traverse visits each top-level hardware item; VisitHardware updates it and recurses into
        /// its subhardware so nested sensors refresh too. Sensors and parameters need no work of
        /// their own.
        /// </summary>
        private class UpdateVisitor : IVisitor
        {
            public void VisitComputer(IComputer computer)
            {
                computer.Traverse(this);
            }
            public void VisitHardware(IHardware hardware)
            {
                hardware.Update();
                foreach (IHardware subHardware in hardware.SubHardware)
                    subHardware.Accept(this);
            }
            public void VisitSensor(ISensor sensor) { }
            public void VisitParameter(IParameter parameter) { }
        }

    }
}

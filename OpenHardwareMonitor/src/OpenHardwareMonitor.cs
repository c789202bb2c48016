/*
 * Samples CPU temperature, CPU fan speed, GPU temperature and GPU fan speed through
 * LibreHardwareMonitor and exposes them to COM clients. InitHwMonitor must run first: it creates
 * and opens one static Computer that every instance shares, with CPU, motherboard and GPU readings
 * enabled. Cleanup closes that Computer and clears it for all instances, so a later InitHwMonitor
 * opens a new one. GetCpuTemperature refreshes the hardware, computes all four values, stores them
 * in instance fields and returns the CPU temperature. The GetLast methods only return those stored
 * values.
 */
using System;
using System.Collections.Generic;

using System.Runtime.InteropServices;

using LibreHardwareMonitor.Hardware;

namespace OpenHardwareMonitor
{
    //输出类
    [ComVisible(true)]
    [GuidAttribute("D028799B-8A19-4C00-86D5-0A33964B8F4C")]
    public interface IPmHwMonitorComModule
    {
        bool InitHwMonitor();
        void Cleanup();
        float GetCpuTemperature();
        float GetLastCPUTemperature();
        float GetLastCPUFanRPM();
        float GetLastGPUTemperature();
        float GetLastGPUFanRPM();
    }
    /// <summary>
    /// ClassInterfaceType.None means COM clients reach this class only through
    /// IPmHwMonitorComModule and get no generated class interface.
    /// </summary>
    [ComVisible(true)]
    [GuidAttribute("1B759119-29FA-4627-9E5D-7AA1AFF1F039")]
    [ClassInterface(ClassInterfaceType.None)]
    public class PmHwMonitorComModule : IPmHwMonitorComModule
    {
        /// <summary>
        /// Static, so it is shared by all instances and outlives any single COM object until
        /// Cleanup is called.
        /// </summary>
        private static Computer machine;
        //最近采样值
        private float LastCPUTemperature;
        private float LastCPUFanRpm;
        private float LastGPUTemperature;
        private float LastGPUFanRpm;
        /// <summary>
        /// Returns true when the Computer is open, including when an earlier call already opened
        /// it; repeated calls do not reopen it.
        /// </summary>
        public bool InitHwMonitor()
        {
            bool ret = false;
            try
            {
                if (machine == null)
                {
                    machine = new Computer();

                    // 获取CPU数据
                    machine.IsCpuEnabled = true;

                    //主板温度、风扇
                    machine.IsMotherboardEnabled = true;

                    // 获取GPU数据
                    machine.IsGpuEnabled = true;

                    machine.Open();
                }
                ret = true;
            }
            catch (Exception)
            {
                // Open failed part way, so the Computer is closed and cleared, letting the next
                // call try again from scratch; ret is still false because it is only set after
                // Open succeeds.
                if (machine != null)
                {
                    machine.Close();
                    machine = null;
                    ret = false;
                }
            }
            return ret;
        }
        public void Cleanup()
        {
            if (machine != null)
            {
                machine.Close();
                machine = null;
            }
        }
        /// <summary>
        /// Runs one sampling pass and is the only method that updates the four Last fields, so the
        /// getters report 0 until it has run on the same instance.
        /// </summary>
        public float GetCpuTemperature()
        {
            float cpuTemprature = 0.0f;
            float cpuFanRpm = 0.0f;
            float gpuTemprature = 0.0f;
            float gpuFanRpm = 0.0f;
            int cpuCoreCount = 0;

            // Returning here leaves the Last fields at their previous values instead of resetting
            // them.
            if (machine == null)
            {
                return 0f;
            }

            try
            {
                foreach (var hardwareItem in machine.Hardware)
                {
                    if (hardwareItem.HardwareType == HardwareType.Cpu)
                    {
                        // Update refreshes this item's sensor values; without it, Value keeps the
                        // reading from the previous refresh.
                        hardwareItem.Update();
                        foreach (ISensor sensor in hardwareItem.Sensors)
                        {
                            if (sensor.SensorType == SensorType.Temperature)
                            {
                                // Per-core sensors are summed and counted so they can be averaged
                                // at the end; the length limit of 13 accepts names such as "CPU
                                // Core #12" (12 characters) and rejects longer names with the same
                                // prefix.
                                if (sensor.Name.StartsWith("CPU Core") && sensor.Name.Length <= 13)
                                {
                                    cpuTemprature += sensor.Value.GetValueOrDefault();
                                    cpuCoreCount++;
                                }
                                else if (sensor.Name.StartsWith("Core #"))
                                {
                                    cpuTemprature += sensor.Value.GetValueOrDefault();
                                    cpuCoreCount++;
                                }
                                else if (sensor.Name.StartsWith("CPU Cores"))
                                {
                                    // A single package-wide reading replaces any sum collected so
                                    // far, and the count of 1 makes the final division leave it
                                    // unchanged; break stops scanning this CPU's remaining
                                    // sensors.
                                    cpuTemprature = sensor.Value.GetValueOrDefault();
                                    cpuCoreCount = 1;
                                    break;
                                }
                                else if (sensor.Name.StartsWith("Core (Tctl/Tdie)"))
                                {
                                    cpuTemprature = sensor.Value.GetValueOrDefault();
                                    cpuCoreCount = 1;
                                    break;
                                }
                            }//sensor.SensorType == SensorType.Temperature
                        }// foreach (LibreHardwareMonitor.Hardware.ISensor
                    }
                    else if (hardwareItem.HardwareType == HardwareType.Motherboard)
                    {
                        hardwareItem.Update();

                        // Motherboard fan sensors are read from its sub-hardware, and each
                        // sub-hardware item is refreshed on its own.
                        for (int k = 0; k < hardwareItem.SubHardware.Length; k++)
                        {
                            hardwareItem.SubHardware[k].Update();
                            foreach (ISensor sensor in hardwareItem.SubHardware[k].Sensors)
                            {
                                if (sensor.SensorType == SensorType.Fan)
                                {
                                    // A sensor named "CPU Fan" is taken directly and ends the scan
                                    // of this sub-hardware only; otherwise the highest fan reading
                                    // seen so far is kept.
                                    if (sensor.Name.StartsWith("CPU Fan"))
                                    {
                                        cpuFanRpm = sensor.Value.GetValueOrDefault();
                                        break;
                                    }
                                    if (cpuFanRpm < sensor.Value.GetValueOrDefault())
                                        cpuFanRpm = sensor.Value.GetValueOrDefault();
                                }//sensor.SensorType == SensorType.Fan                                      
                            }// foreach (LibreHardwareMonitor.Hardware.ISensor
                        }
                    }
                    else if (hardwareItem.HardwareType == HardwareType.GpuNvidia)
                    {
                        // When several sensors match, the last "GPU Core" temperature seen wins,
                        // while the fan value is the highest reading across all fan sensors.
                        hardwareItem.Update();
                        foreach (ISensor sensor in hardwareItem.Sensors)
                        {
                            if (sensor.SensorType == SensorType.Temperature)
                            {
                                if (sensor.Name.StartsWith("GPU Core"))
                                {
                                    gpuTemprature = sensor.Value.GetValueOrDefault();
                                }
                            }
                            else if (sensor.SensorType == SensorType.Fan)
                            {
                                if (gpuFanRpm < sensor.Value.GetValueOrDefault())
                                    gpuFanRpm = sensor.Value.GetValueOrDefault();
                            }
                        }
                    }
                    else if (hardwareItem.HardwareType == HardwareType.GpuAmd)
                    {
                        // Handled the same way as the Nvidia branch, sharing the same GPU
                        // variables.
                        hardwareItem.Update();
                        foreach (ISensor sensor in hardwareItem.Sensors)
                        {
                            if (sensor.SensorType == SensorType.Temperature)
                            {
                                if (sensor.Name.StartsWith("GPU Core"))
                                {
                                    gpuTemprature = sensor.Value.GetValueOrDefault();
                                }
                            }
                            else if (sensor.SensorType == SensorType.Fan)
                            {
                                if (gpuFanRpm < sensor.Value.GetValueOrDefault())
                                    gpuFanRpm = sensor.Value.GetValueOrDefault();
                            }
                        }
                    }
                } //foreach(LibreHardwareMonitor.Hardware.IHardware hardwareItem in machine.Hardware)
                // Turns the per-core sum into an average, for example cores at 40, 50 and 60 give
                // 150 / 3 = 50; with no matching sensor the count stays 0 and the result stays 0.
                if (cpuCoreCount > 0)
                    cpuTemprature = cpuTemprature / cpuCoreCount;
            }
            catch (Exception)
            {
                // Only the CPU values are reset; GPU values keep whatever was collected before the
                // exception.
                cpuTemprature = 0.0f;
                cpuFanRpm = 0.0f;
            }

            // The values are stored even after an exception, so the getters reflect this pass.
            LastCPUTemperature = cpuTemprature;
            LastCPUFanRpm = cpuFanRpm;
            LastGPUTemperature = gpuTemprature;
            LastGPUFanRpm = gpuFanRpm;

            return cpuTemprature;
        }
        /// <summary>
        /// Returns the value stored by the latest GetCpuTemperature call on this instance, or 0 if
        /// it has not run yet.
        /// </summary>
        public float GetLastCPUTemperature()
        {
            return LastCPUTemperature;
        }
        public float GetLastCPUFanRPM()
        {
            return LastCPUFanRpm;
        }
        public float GetLastGPUTemperature()
        {
            return LastGPUTemperature;
        }
        public float GetLastGPUFanRPM()
        {
            return LastGPUFanRpm;
        }
    }
}

/*
 * Reads CPU temperature and power through LibreHardwareMonitor. Initialize opens a shared Computer
 * and labels the CPU vendor from its name. GetCPUMetricsValue then picks sensor names by that
 * label and looks each one up through GetSensorValue, which returns -1 when nothing matches or the
 * reading is null.
 */
using System;
using LibreHardwareMonitor.Hardware;

public class MonitorWrapper
{
    // Global objects
    private static Computer computer = null;
    /// <summary>
    /// Set by Initialize to Intel or AMD; for other vendors it stays empty, and GetCPUMetricsValue
    /// then searches with empty sensor names.
    /// </summary>
    private static String cpuType = "";
    public static void Initialize()
    {
        computer = new Computer { IsCpuEnabled = true, IsGpuEnabled = true, IsMemoryEnabled = true };
        computer.Open();

        foreach (var hardware in computer.Hardware)
        {
            if (hardware.HardwareType == HardwareType.Cpu)
            {
                // Intel is tested first, so a name containing both vendors counts as Intel.
                if (hardware.Name.Contains("Intel"))
                    cpuType = "Intel";
                else if (hardware.Name.Contains("AMD") || hardware.Name.Contains("Ryzen"))
                    cpuType = "AMD";
            }
        }
    }

    public static double GetSensorValue(string sensorName, SensorType type)
    {
        foreach (var hardware in computer.Hardware)
        {
            // Refreshes this hardware's readings before its sensors are scanned.
            hardware.Update(); 
            foreach (var sensor in hardware.Sensors)
            {
                if (sensor.SensorType == type && sensor.Name == sensorName)
                {
                    // The first sensor matching both type and name wins.
                    return sensor.Value ?? -1f;
                }
            }
        }
        return -1f;
    }

    /// <summary>
    /// Uses the same search as GetSensorValue but returns the sensor's Max.
    /// </summary>
    public static double GetSensorMaxValue(string sensorName, SensorType type)
    {
        foreach (var hardware in computer.Hardware)
        {
            hardware.Update();
            foreach (var sensor in hardware.Sensors)
            {
                if (sensor.SensorType == type && sensor.Name == sensorName)
                {
                    return sensor.Max ?? -1f;
                }
            }
        }
        return -1f;
    }

    public static unsafe void GetCPUMetricsValue(double* temp, double* power)
    {
        String tempSensor = "", powerSensor = "";

        if (cpuType == "Intel")
        {
            // On Intel, one package sensor name serves for both temperature and power.
            String intelSensor = "CPU Package";

            tempSensor = intelSensor;
            powerSensor = intelSensor;

        }else if(cpuType == "AMD")
        {
            tempSensor = "Core (Tctl/Tdie)";
            powerSensor = "Package";
        }
        *temp = GetSensorValue(tempSensor, SensorType.Temperature);
        *power = GetSensorValue(powerSensor, SensorType.Power);
    }
}

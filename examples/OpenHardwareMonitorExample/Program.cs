/*
 * Opens the hardware monitor, prints its CPU and GPU temperatures and fan speeds, then calls
 * Cleanup. If InitHwMonitor returns false, it prints a message and exits with code 1, without
 * reading anything or calling Cleanup.
 */
using System;
using OpenHardwareMonitor;

internal static class Program
{
    private static int Main()
    {
        IPmHwMonitorComModule monitor = new PmHwMonitorComModule();
        if (!monitor.InitHwMonitor())
        {
            Console.WriteLine("The hardware monitor could not be opened.");
            return 1;
        }
        Console.WriteLine($"GetCpuTemperature: {monitor.GetCpuTemperature()}");
        Console.WriteLine($"CPU temperature: {monitor.GetLastCPUTemperature()}");
        Console.WriteLine($"CPU fan: {monitor.GetLastCPUFanRPM()} RPM");
        Console.WriteLine($"GPU temperature: {monitor.GetLastGPUTemperature()}");
        Console.WriteLine($"GPU fan: {monitor.GetLastGPUFanRPM()} RPM");
        monitor.Cleanup();
        return 0;
    }
}

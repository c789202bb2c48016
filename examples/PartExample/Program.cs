/*
 * Initialises Module1, passes pointers to two locals to GetCPUMetrics, then prints those locals as
 * CPU temperature and power.
 */
using System;

internal static class Program
{
    private static unsafe void Main()
    {
        Module1.InitMonitor();
        double temperature, power;
        Module1.GetCPUMetrics(&temperature, &power);
        Console.WriteLine($"CPU temperature: {temperature} °C, CPU power: {power} W");
    }
}

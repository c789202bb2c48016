/// <summary>
/// Forwards monitor setup and CPU temperature and power reads to MonitorWrapper; InitMonitor must
/// run before GetCPUMetrics.
/// </summary>
internal class Module1
{
    internal static void InitMonitor()
    {
        MonitorWrapper.Initialize();
    }

    internal static unsafe void GetCPUMetrics(double* temperature, double* power)
    {
        MonitorWrapper.GetCPUMetricsValue(temperature, power);
    }
}

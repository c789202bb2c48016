/*
 * Contract for a GPU metrics source. Readings are exposed as properties and refreshed by
 * UpdateMetrics, and the Supports flags tell which optional readings are available.
 */
namespace FanControl.Domain.BackendProviders.ADLX
{
    public interface IGPUMetricsProvider
    {
        int GPUFanDuty { get; }
        int GPUFanSpeed { get; }

        double GPUHotspotTemperature { get; }
        double GPUTemperature { get; }
        double GPUTotalBoardPower { get; }
        double GPUMemoryTemperature { get; }
        double GPUIntakeTemperature { get; }
        bool SupportsMemoryTemperature { get; }
        bool SupportsIntakeTemperature { get; }
        bool SupportsFanDuty { get; }

        void UpdateMetrics();
    }
}

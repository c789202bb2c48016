/*
 * Caches one metrics snapshot for a single GPU, with properties reading from it until
 * UpdateMetrics fetches a fresh one through a delegate chosen at construction.
 */
using System;
using ADLXWrapper;

namespace FanControl.Domain.BackendProviders.ADLX
{
    /// <summary>
    /// Provider for GPU metrics using ADLXWrapper.
    /// </summary>
    public class GPUMetrics1Provider : IGPUMetricsProvider
    {
        private readonly GPU _gpu;
        private readonly Func<GPU, GPUMetricsStruct1> _getMetrics;
        /// <summary>
        /// Properties return values from the last fetch, not live readings.
        /// </summary>
        private GPUMetricsStruct1 _metrics;

        /// <inheritdoc/>
        public int GPUFanSpeed => _metrics.GPUFanSpeed;

        /// <inheritdoc/>
        public double GPUHotspotTemperature => _metrics.GPUHotspotTemperature;

        /// <inheritdoc/>
        public double GPUTemperature => _metrics.GPUTemperature;

        /// <inheritdoc/>
        public double GPUTotalBoardPower => _metrics.GPUTotalBoardPower;

        /// <inheritdoc/>
        public double GPUMemoryTemperature => _metrics.GPUMemoryTemperature;

        public GPUMetrics1Provider(PerformanceMonitor performanceMonitor, GPU gpu, bool useTracking)
        {
            _gpu = gpu;
            // The choice between tracking and direct retrieval is fixed for this object's
            // lifetime.
            _getMetrics = useTracking ? performanceMonitor.GetGPUMetricsStruct1FromTracking : performanceMonitor.GetGPUMetricsStruct1;

            // Runs after both fields are assigned, so properties hold real values right after
            // construction.
            UpdateMetrics();
        }

        /// <inheritdoc/>
        public void UpdateMetrics()
        {
            _metrics = _getMetrics(_gpu);
        }
    }
}

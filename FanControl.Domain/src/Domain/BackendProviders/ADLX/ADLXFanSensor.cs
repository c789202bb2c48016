/*
 * Exposes the GPU fan speed from IGPUMetricsProvider as an RPM sensor source, read again on each
 * access of Value. Its identifier shares the ADLX/name/UniqueId prefix with the same GPU's control
 * and temperature sensors and ends in /fan; ADLXControl takes it as its paired fan sensor.
 */
using ADLXWrapper;
using FanControl.Serializable.Interfaces;

namespace FanControl.Domain.BackendProviders.ADLX
{
    internal class ADLXFanSensor : ISensorSource
    {
        private IGPUMetricsProvider _metricsProvider;
        
        public ADLXFanSensor((GPU, int) gpuWithIndex, IGPUMetricsProvider metricsProvider)
        {
            _metricsProvider = metricsProvider;
            var (gpu, _) = gpuWithIndex;
            Origin = gpuWithIndex.GetFormattedNameWithIndex() ?? "";
            Name = $"Fan 1 - {gpuWithIndex.GetFormattedNameWithIndex()}";
            Identifier = $"ADLX/{gpu.Name}/{gpu.UniqueId}/fan";
        }

        public BackendSensorType Type => BackendSensorType.RPM;
        public string Name { get; }
        public string Identifier { get; }

        public float? Value => _metricsProvider.GPUFanSpeed;
        
        public string Origin { get; }
    }
}

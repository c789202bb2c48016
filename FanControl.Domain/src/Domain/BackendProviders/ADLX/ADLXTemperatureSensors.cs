/*
 * Exposes ADLX GPU temperatures as sensor sources. An abstract base fixes the type, display name,
 * origin and identifier, and four sealed subclasses each read one temperature from an
 * IGPUMetricsProvider. Each subclass passes a fixed name to the base, and that name becomes both
 * Name and the final identifier segment. Value is read from the provider on each access rather
 * than stored.
 */
using ADLXWrapper;
using FanControl.Serializable.Interfaces;

namespace FanControl.Domain.BackendProviders.ADLX
{
    public abstract class ADLXTemperatureSensor : ISensorSource
    {
        public ADLXTemperatureSensor(string name, (GPU, int) gpuWithIndex)
        {
            var (gpu, index) = gpuWithIndex;
            // Origin carries the index suffix from GetFormattedNameWithIndex, so two GPUs with the
            // same name still show distinct origins.
            Origin = gpuWithIndex.GetFormattedNameWithIndex() ?? "";
            Name = name;
            // Example: a GPU named N with UniqueId 5 yields ADLX/N/5/temp/Hotspot for the hotspot
            // subclass; the index is not part of the identifier.
            Identifier = $"ADLX/{gpu.Name}/{gpu.UniqueId}/temp/{name}";
        }

        public BackendSensorType Type => BackendSensorType.Temperature;
        public string Name { get; }
        public string Identifier { get; }
        public string Origin { get; }

        /// <summary>
        /// Each subclass maps this to a single provider reading, cast to float.
        /// </summary>
        public abstract float? Value { get; }
    }
    
    public sealed class GPUIntakeTemperatureSensor : ADLXTemperatureSensor
    {
        private readonly IGPUMetricsProvider _metricsProvider;

        public GPUIntakeTemperatureSensor((GPU, int) gpuWithIndex, IGPUMetricsProvider metricsProvider) : base("Intake", gpuWithIndex)
        {
            _metricsProvider = metricsProvider;
        }

        public override float? Value => (float)_metricsProvider.GPUIntakeTemperature;
    }

    public sealed class HotspotTemperatureSensor : ADLXTemperatureSensor
    {
        private readonly IGPUMetricsProvider _metricsProvider;

        public HotspotTemperatureSensor((GPU, int) gpuWithIndex, IGPUMetricsProvider metricsProvider) : base("Hotspot", gpuWithIndex)
        {
            _metricsProvider = metricsProvider;
        }
        
        public override float? Value => (float)_metricsProvider.GPUHotspotTemperature;
    }
    
    public sealed class GPUTemperatureSensor : ADLXTemperatureSensor
    {
        private readonly IGPUMetricsProvider _metricsProvider;

        public GPUTemperatureSensor((GPU, int) gpuWithIndex, IGPUMetricsProvider metricsProvider) : base("GPU", gpuWithIndex)
        {
            _metricsProvider = metricsProvider;
        }
        
        public override float? Value => (float)_metricsProvider.GPUTemperature;
    }
    
    public sealed class GPUMemoryTemperatureSensor : ADLXTemperatureSensor
    {
        private readonly IGPUMetricsProvider _metricsProvider;

        public GPUMemoryTemperatureSensor((GPU, int) gpuWithIndex, IGPUMetricsProvider metricsProvider) : base("Memory", gpuWithIndex)
        {
            _metricsProvider = metricsProvider;
        }
        
        public override float? Value => (float)_metricsProvider.GPUMemoryTemperature;
    }
}

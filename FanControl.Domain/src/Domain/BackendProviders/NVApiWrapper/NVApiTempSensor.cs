/*
 * Reports one GPU thermal sensor as a temperature. The sensor's SensorId is used as its position
 * in the GPU's thermal sensor list, and Name is that entry's Target. Update rereads the list on
 * every call. Recoverable NVIDIA exceptions keep the previous Value; others mark the backend
 * failed and are rethrown.
 */
using FanControl.Models;
using NvAPIWrapper.GPU;
using System.Linq;
using NvAPIWrapper.Native.Exceptions;

namespace FanControl.Domain.BackendProviders.NVApiWrapper
{
    public class NVApiTempSensor : INvAPISensorSource
    {
        private readonly int _sensorIndex;
        private readonly int _gpuIndex;
        private readonly PhysicalGPU _gpu;
        private readonly NvAPIWrapperStateController _state;
        private readonly string _shortName;

        public NVApiTempSensor(GPUThermalSensor thermalSensor, int gpuIndex, PhysicalGPU physicalGPU, NvAPIWrapperStateController state)
        {
            // Used as a position with ElementAt in the constructor and in Update. It must fall
            // inside ThermalSensors, or ElementAt throws instead of returning null.
            _sensorIndex = thermalSensor.SensorId;
            _gpuIndex = gpuIndex;
            _gpu = physicalGPU;
            _state = state;
            _shortName = _gpu.ArchitectInformation.ShortName;
            Name = $"{_gpu.ThermalInformation.ThermalSensors.ElementAt(_sensorIndex).Target}";
            Origin = _gpu.GetFormattedNameWithIndex(gpuIndex);
            Identifier = $"NVApiWrapper/{_gpuIndex}-{_shortName}/sensor/{_sensorIndex}";
            Update();
        }

        public string Identifier { get; }

        public float? Value { get; private set; }

        public string Name { get; }

        public string Origin { get; }

        public BackendSensorType Type => BackendSensorType.Temperature;

        public void Update()
        {
            try
            {
                int? val = _gpu.ThermalInformation.ThermalSensors.ElementAt(_sensorIndex)?.CurrentTemperature;
                Value = val != null ? (float?)val : null;
            }
            catch (NVIDIAApiException ex)
            {
                if (!_state.HandleNVIDIAApiException(ex)) throw;
            }
        }
    }
}

/*
 * Reports the RPM of one cooler of one GPU, read from the shared cooler information handle at
 * construction and on each Update. A cooler index past the end of the list gives a null Value.
 * NVIDIA exceptions that the state controller treats as recoverable are swallowed and the previous
 * Value is kept. Any other NVIDIA exception marks the backend failed and is rethrown.
 */
using FanControl.Models;
using NvAPIWrapper.GPU;
using System.Linq;
using NvAPIWrapper.Native.Exceptions;

namespace FanControl.Domain.BackendProviders.NVApiWrapper
{
    public class NVApiFanSensor : INvAPISensorSource
    {
        private readonly GPUCoolerInformation _control;
        private readonly string _shortName;
        private readonly int _gpuIndex;
        private readonly int _coolerIndex;
        private readonly NvAPIWrapperStateController _state;

        public NVApiFanSensor(GPUCoolerInformation control, int gpuIndex, int coolerIndex, NvAPIWrapperStateController state)
        {
            _control = control;
            _gpuIndex = gpuIndex;
            _shortName = _control.PhysicalGPU.ArchitectInformation.ShortName;
            _coolerIndex = coolerIndex;
            _state = state;
            Origin = _control.PhysicalGPU.GetFormattedNameWithIndex(gpuIndex);
            Name = $"Fan {_coolerIndex + 1} - {_control.PhysicalGPU.GetFormattedNameWithIndex(gpuIndex)}";
            Identifier = $"NVApiWrapper/{_gpuIndex}-{_shortName}/fan/{_coolerIndex}";
            Update();
        }

        /// <summary>
        /// Lets the provider find the fan with the same GPU and cooler indexes when it pairs a
        /// control sensor.
        /// </summary>
        internal (int GpuIndex, int CoolerIndex) Indexes => (_gpuIndex, _coolerIndex);

        public string Identifier { get; }

        public float? Value { get; private set; }

        public string Name { get; }

        public string Origin { get; }

        public BackendSensorType Type => BackendSensorType.RPM;

        public void Update()
        {
            try
            {
                int? val = _control.Coolers.ElementAtOrDefault(_coolerIndex)?.CurrentFanSpeedInRPM;
                Value = val != null ? (float?)val : null;
            }
            catch (NVIDIAApiException ex)
            {
                // Unlike the control sensor, an unrecoverable error escapes to the caller, and the
                // provider's Update loop stops on it.
                if (!_state.HandleNVIDIAApiException(ex)) throw;
            }
        }
    }
}

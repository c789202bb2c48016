/*
 * Exposes one cooler of one GPU as a controllable fan level. It shares the cooler information
 * handle with the paired fan sensor. Set rounds and clamps the request to 0–100, writes it through
 * the cooler's id and marks the sensor as set. Reset restores the cooler's default settings, but
 * only after a write has reached the cooler. Update reads the cooler's current level into Value.
 * NVIDIA API exceptions from all three go to the shared state controller and are not rethrown.
 */
using System;
using System.Linq;
using FanControl.Models;
using NvAPIWrapper.Native.Exceptions;
using FanControl.Serializable.Interfaces;
using NvAPIWrapper.GPU;

namespace FanControl.Domain.BackendProviders.NVApiWrapper
{
    public class NVApiControlSensor : IControlSensorSource, INvAPISensorSource
    {
        private readonly GPUCoolerInformation _control;
        private readonly int _gpuIndex;
        private readonly string _shortName;
        private readonly int _coolerIndex;
        private readonly bool _zeroRPMOverride;
        private readonly NvAPIWrapperStateController _state;
        /// <summary>
        /// True once a write has reached the cooler. Reset checks it, and while it is false Set
        /// writes even if Value already matches.
        /// </summary>
        private bool _wasSet;

        public NVApiControlSensor(GPUCoolerInformation control, NVApiFanSensor nVApiFanSensor, int gpuIndex, int coolerIndex, bool zeroRPMOverride, NvAPIWrapperStateController state)
        {
            _control = control;
            _gpuIndex = gpuIndex;
            _shortName = _control.PhysicalGPU.ArchitectInformation.ShortName;
            _coolerIndex = coolerIndex;
            _zeroRPMOverride = zeroRPMOverride;
            _state = state;
            PairedFanSensor = nVApiFanSensor;
            Name = $"Control {_coolerIndex + 1} - {_control.PhysicalGPU.GetFormattedNameWithIndex(gpuIndex)}";
            Origin = _control.PhysicalGPU.GetFormattedNameWithIndex(gpuIndex);
            // Built from GPU index, architecture short name and cooler index; GPU 0, cooler 1
            // gives ".../0-{short}/control/1". The fan sensor uses the same pattern with "fan".
            Identifier = $"NVApiWrapper/{_gpuIndex}-{_shortName}/control/{_coolerIndex}";
            // Reads the level once here so Value is filled before the provider's first Update.
            Update();
        }

        public float? Value { get; private set; }

        public string Name { get; }

        public string Origin { get; }

        public BackendSensorType Type => BackendSensorType.Control;

        public string Identifier { get; }
        public ISensorId PairedFanSensor { get; }

        public void Reset()
        {
            try
            {
                if (_wasSet)
                {
                    // A cooler index past the end of Coolers gives -1. Nothing is restored and
                    // _wasSet stays true.
                    int coolerId = _control.Coolers.ElementAtOrDefault(_coolerIndex)?.CoolerId ?? -1;
                    if (coolerId != -1)
                    {
                        _control.RestoreCoolerSettingsToDefault(new int[] { coolerId });
                        _wasSet = false;
                    }
                }
            }
            catch (NVIDIAApiException ex)
            {
                _state.HandleNVIDIAApiException(ex);
            }
        }

        public void Set(float val)
        {
            int value = RoundAndClamp(val);
            // Once a write has happened, a request equal to the last read level is skipped; with
            // Value 40, Set(40.4) rounds to 40 and writes nothing.
            if (Value != value || _wasSet == false)
            {
                try
                {
                    int coolerId = _control.Coolers.ElementAtOrDefault(_coolerIndex)?.CoolerId ?? -1;
                    if (coolerId != -1)
                    {
                        // With the override on, a requested 0 hands the cooler back to its
                        // defaults instead of writing 0.
                        if (_zeroRPMOverride && value == 0)
                        {
                            _control.RestoreCoolerSettingsToDefault(new int[] { coolerId });
                        }
                        else
                        {
                            _control.SetCoolerSettings(coolerId, value);
                        }
                        // Counts as set even when defaults were restored, so a later Reset
                        // restores them again.
                        _wasSet = true;
                    }
                }
                catch (NVIDIAApiException ex)
                {
                    _state.HandleNVIDIAApiException(ex);
                }
            }
        }

        public void Update()
        {
            try
            {
                int? val = _control.Coolers.ElementAtOrDefault(_coolerIndex)?.CurrentLevel;
                Value = val != null ? (float?)val : null;
            }
            catch (NVIDIAApiException ex)
            {
                // A failed read clears Value rather than keeping a stale level.
                Value = null;
                _state.HandleNVIDIAApiException(ex);
            }
        }

        private static int RoundAndClamp(float value)
        {
            // Math.Round defaults to rounding halves to even, so 2.5 gives 2 and 3.5 gives 4. The
            // checks below turn -3 into 0 and 120 into 100.
            int val = (int)Math.Round(value);
            if (val < 0)
            {
                return 0;
            }

            if (val > 100)
            {
                return 100;
            }
            return val;
        }
    }
}

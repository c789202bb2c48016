/*
 * Drives a GPU fan through ADLX manual fan tuning, paired with the given ADLXFanSensor. Set rounds
 * a percentage and toggles zero RPM for 0. It then writes either minimum/target fan speed, when
 * both are supported, or fan tuning states otherwise. The zero RPM flag and the last written value
 * are cached so repeated calls skip redundant writes, and Reset restores defaults and resyncs the
 * flag.
 */
using System;
using ADLXWrapper;
using FanControl.Serializable.Interfaces;
using static ADLXWrapper.ManualFanTuning;

namespace FanControl.Domain.BackendProviders.ADLX
{
    internal class ADLXControl : IControlSensorSource
    {
        private ManualFanTuning _manualFanTuning;
        
        private readonly IGPUMetricsProvider _metricsProvider;
        private bool _supportSetFanSpeed;
        private bool _zeroRPMState;
        private int? _currentlySetValue;

        public ADLXControl((GPU, int) gpuWithIndex, ManualFanTuning manualFanTuning, ADLXFanSensor fanSensor, IGPUMetricsProvider metricsProvider)
        {
            _manualFanTuning = manualFanTuning;
            var (gpu, _) = gpuWithIndex;
            Origin = gpuWithIndex.GetFormattedNameWithIndex() ?? "";
            Name = $"Control 1 - {gpuWithIndex.GetFormattedNameWithIndex()}";
            Identifier = $"ADLX/{gpu.Name}/{gpu.UniqueId}/control";
            PairedFanSensor = fanSensor;
            _metricsProvider = metricsProvider;
            // Both minimum and target fan speed must be supported; if either is missing, Set uses
            // fan tuning states instead.
            _supportSetFanSpeed = manualFanTuning.SupportsTargetFanSpeed && manualFanTuning.SupportsMinimumFanSpeed;
            if (_manualFanTuning.SupportsZeroRPM)
                _zeroRPMState = _manualFanTuning.GetZeroRPMState();
        }

        public BackendSensorType Type => BackendSensorType.Control;
        public string Name { get; }
        public string Identifier { get; }
        public string Origin { get; }
        /// <summary>
        /// Prefers the live fan duty from metrics; without it, reports the last value Set stored,
        /// which is null before the first Set.
        /// </summary>
        public float? Value => _metricsProvider.SupportsFanDuty ? _metricsProvider.GPUFanDuty : _currentlySetValue;

        public ISensorId PairedFanSensor { get; }

        public void Set(float val)
        {
            //we only support integer values
            int value = (int)Math.Round(val);
            // Only a rounded 0 enables zero RPM: 0.4 rounds to 0 and enables it, while 0.6 rounds
            // to 1 and disables it.
            if (value == 0)
                SetZeroRPM(true);
            else
                SetZeroRPM(false);
            
            if (_supportSetFanSpeed)
            {
                if (value == Value)
                    return;
                var tuning = GetRPM(value, _manualFanTuning.TargetFanSpeed.MinimumFanSpeedRange);
                _manualFanTuning.TargetFanSpeed.SetMinimumFanSpeed(tuning);
                // The target is written only when the value drops below the current reading;
                // raising it writes just the minimum.
                if (value < Value)
                    _manualFanTuning.TargetFanSpeed.SetTargetFanSpeed(tuning);
            }
            else if (value > 0)
            {
                // Values below the device minimum are raised to it, so the stored value can differ
                // from the one requested.
                value = value < _manualFanTuning.FanTuningStates.SpeedRange.Min ? _manualFanTuning.FanTuningStates.SpeedRange.Min : value;
                if (value == Value)
                    return;
                _manualFanTuning.FanTuningStates.SetFanTuningStates2(value);
            }
            _currentlySetValue = value;
        }

        private static int GetRPM(float percent, Range range)
        {
            // Linear map of a percentage into the range: 50 with Min 1000 and Max 3000 gives 0.5 *
            // 2000 + 1000 = 2000.
            return (int)Math.Round((percent / 100f)  * (range.Max - range.Min) + range.Min);
        }

        private void SetZeroRPM(bool enable)
        {
            if(!_manualFanTuning.SupportsZeroRPM)
                return;
            if(enable == _zeroRPMState)
                return;
            _manualFanTuning.SetZeroRPM(enable);
            _zeroRPMState = enable;
        }
        
        public void Reset()
        {
            try
            {
                _manualFanTuning.Reset();
                // Re-reads the zero RPM state after resetting so the cache follows what the
                // device reports.
                if(_manualFanTuning.SupportsZeroRPM)
                    _zeroRPMState = _manualFanTuning.GetZeroRPMState();
            }
            catch
            {
            }
        }
    }
}

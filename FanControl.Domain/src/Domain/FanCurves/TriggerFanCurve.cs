/*
 * Switches between two fixed speeds: the load speed once the temperature reaches the load
 * threshold, and the idle speed once it falls to the idle threshold. Between the two thresholds
 * the previous command is kept. Each switch must pass a ResponseTime gate, one for rising and one
 * for falling. The gates are reset when the curve starts without a previous command, on config
 * updates, and while the temperature sits between the thresholds. The sensor is looked up and
 * followed the same way as in the other temperature curves, including rewriting the config when
 * the sensor's id changes.
 */
using FanControl.Domain.Interfaces;
using FanControl.Domain.Utilities;
using FanControl.Serializable;
using FanControl.Serializable.Interfaces;
using System;

namespace FanControl.Domain.FanCurves
{
    public class TriggerFanCurve : ConfigurableBaseFanCurve<ITriggerFanCurveConfig>, IDisposable
    {
        private readonly ISensorRepository<IConfiguredSensor<ISensorConfig>> _sensorRepository;
        private IConfiguredSensor<ISensorConfig>? _selectedTempSource;

        /// <summary>
        /// Temperature at the last switch. A threshold triggers only when this lies on the other
        /// side of it, so each crossing switches once.
        /// </summary>
        private float? _previousTemp;
        private ResponseTime _responseTimeUp = new ResponseTime(true);
        private ResponseTime _responseTimeDown = new ResponseTime(true);

        public TriggerFanCurve(ITriggerFanCurveConfig config, ISensorRepository<IConfiguredSensor<ISensorConfig>> sensorRepository) : base(config)
        {
            _sensorRepository = sensorRepository;
            _sensorRepository.AvailableEntitiesChanged += UpdateSensorSource;
            OnUpdateConfig(config);
        }

        protected override void OnUpdateConfig(ITriggerFanCurveConfig config)
        {
            if (config.ResponseTimeConfig != null)
            {
                _responseTimeUp.Value = Config.ResponseTimeConfig.ResponseTimeUp;
                _responseTimeDown.Value = Config.ResponseTimeConfig.ResponseTimeDown;
            }
            // Resets both gates so that a delay already running does not carry over into the new
            // settings.
            _responseTimeUp.Reset();
            _responseTimeDown.Reset();
            UpdateSensorSource();
            base.OnUpdateConfig(config);
        }

        private void UpdateSensorSource()
        {
            if (_selectedTempSource != null)
            {
                _selectedTempSource.ConfigChanged -= SelectedSensor_ConfigChanged;
            }

            _selectedTempSource = _sensorRepository.Get(Config.SelectedTempSource);

            if (_selectedTempSource != null)
            {
                _selectedTempSource.ConfigChanged += SelectedSensor_ConfigChanged;
            }
        }

        private void SelectedSensor_ConfigChanged()
        {
            if (Config.SelectedTempSource is not null && !Config.SelectedTempSource.IsEquivalentTo(_selectedTempSource))
            {
                UpdateConfig(new SerializableTriggerFanCurve(Config)
                {
                    SelectedTempSource = _selectedTempSource
                });
            }
        }


        public void Dispose()
        {
            _sensorRepository.AvailableEntitiesChanged -= UpdateSensorSource;
            if (_selectedTempSource != null)
            {
                _selectedTempSource.ConfigChanged -= SelectedSensor_ConfigChanged;
            }
        }

        protected override float? UpdateCommand(float? previousCommand)
        {
            if (!_selectedTempSource.IsValid())
            {
                return null;
            }
            float? value = _selectedTempSource!.Value;

            if (previousCommand is null)
            {
                _responseTimeUp.Reset();
                _responseTimeDown.Reset();
                // With no previous command the speed is chosen at once, without a gate. A
                // temperature must be strictly above the load threshold to start at load speed;
                // with a threshold of 70, a reading of 70 starts at idle and 71 starts at load.
                return value > Config.LoadTemperature ? Config.LoadFanSpeed : Config.IdleFanSpeed;
            }

            // Example with load 70 and idle 50, after a switch at 45: a reading of 72 asks the up
            // gate, and once it fires, 72 is stored and load speed is returned. Later readings of
            // 72 no longer meet this test, so they reset the gates and keep load speed.
            if (value >= Config.LoadTemperature && (_previousTemp is null || _previousTemp < Config.LoadTemperature))
            {
                // While the gate has not fired, nothing is reset, so the gate keeps its progress
                // toward firing and the previous command is held.
                if (_responseTimeUp.Trigger())
                {
                    _previousTemp = value;
                    return Config.LoadFanSpeed;
                }
            }
            else if (value <= Config.IdleTemperature && (_previousTemp is null || _previousTemp > Config.IdleTemperature))
            {
                if (_responseTimeDown.Trigger())
                {
                    _previousTemp = value;
                    return Config.IdleFanSpeed;
                }
            }
            else
            {
                // Between the thresholds, or after a switch that was already made, both gates
                // restart, so a later crossing waits its full response time.
                _responseTimeUp.Reset();
                _responseTimeDown.Reset();
            }
            return previousCommand;
        }
    }
}

/*
 * Switches a fan between two fixed speeds based on one temperature sensor. It sends the load speed
 * once the reading reaches the load temperature and the idle speed once the reading falls to the
 * idle temperature, and it holds the last command in between. The sensor is looked up again on
 * each AvailableSensorsChanged event. Each switch waits until _responseTime.Trigger() returns
 * true.
 */
using System;
using FanControl.Serializable;
using FanControl.Domain.Utilities;

namespace FanControl.Domain.FanCurves
{
    public class TargetFanCurve : BaseFanCurve, IDisposable
    {
        private readonly ITargetFanCurveConfig _config;
        private readonly ISensorRepository _sensorRepository;
        private ISensorSource? _selectedTempSource;
        /// <summary>
        /// This holds the reading at the last accepted switch. It is NaN until then, so the first
        /// crossing in either direction counts.
        /// </summary>
        private float _previousTemp = float.NaN;
        private ResponseTime _responseTime = new ResponseTime(true);

        public TargetFanCurve(ITargetFanCurveConfig config, ISensorRepository sensorRepository)
            : base(config)
        {
            _config = config;
            _sensorRepository = sensorRepository;
            _sensorRepository.AvailableSensorsChanged += UpdateSensorSource;
            _responseTime.Value = _config.SelectedResponseTime;
            // The sensor is resolved before UpdateCommand runs, so the initial command can read
            // it.
            UpdateSensorSource();
            UpdateCommand();
        }

        private void UpdateSensorSource()
        {
            _selectedTempSource = _sensorRepository.Get(_config.SelectedTempSource);
        }

        public void Dispose()
        {
            _sensorRepository.AvailableSensorsChanged -= UpdateSensorSource;
        }

        protected override float UpdateCommand(float previousCommand)
        {
            if (!_selectedTempSource.IsValid())
            {
                return float.NaN;
            }

            var currentTemp = _selectedTempSource!.Value;

            if (float.IsNaN(previousCommand))
            {
                _responseTime.Reset();
                // The first command uses a strict comparison, so a reading exactly at
                // LoadTemperature starts at idle speed.
                return (currentTemp > _config.LoadTemperature) ? _config.LoadFanSpeed : _config.IdleFanSpeed;
            }

            // Example with idle at 40 and load at 60: after switching to load at 62, a drop to 50
            // matches neither branch and keeps the load speed.
            if (currentTemp >= _config.LoadTemperature && (float.IsNaN(_previousTemp) || _previousTemp < _config.LoadTemperature))
            {
                if (!_responseTime.Trigger())
                {
                    return previousCommand;
                }

                _previousTemp = currentTemp;
                return _config.LoadFanSpeed;
            }

            if (currentTemp <= _config.IdleTemperature && (float.IsNaN(_previousTemp) || _previousTemp > _config.IdleTemperature))
            {
                if (!_responseTime.Trigger())
                {
                    return previousCommand;
                }

                _previousTemp = currentTemp;
                return _config.IdleFanSpeed;
            }

            _responseTime.Reset();
            return previousCommand;
        }
    }
}

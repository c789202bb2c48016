using FanControl.Domain.Interfaces;
using FanControl.Domain.Utilities;
using FanControl.Serializable;
using FanControl.Serializable.Interfaces;
using System;

namespace FanControl.Domain.FanCurves
{
    /// <summary>
    /// Finds the speed by itself: at or below the idle temperature it gives MinFanSpeed, at or above
    /// the load temperature MaxFanSpeed. In between it starts on the straight line between the two
    /// and then moves by Step each time the temperature has stayed more than Deadband above (or
    /// below) the temperature of the last move for SelectedResponseTime updates.
    /// </summary>
    public class AutoFanCurve : ConfigurableBaseFanCurve<IAutoFanCurveConfig>, IDisposable
    {
        private readonly ISensorRepository<IConfiguredSensor<ISensorConfig>> _sensorRepository;
        private readonly ResponseTime _responseTime = new ResponseTime();
        private IConfiguredSensor<ISensorConfig>? _temperatureSensor;
        private float? _referenceTemperature;

        public AutoFanCurve(IAutoFanCurveConfig config, ISensorRepository<IConfiguredSensor<ISensorConfig>> sensorRepository) : base(config)
        {
            _sensorRepository = sensorRepository;
            _sensorRepository.AvailableEntitiesChanged += UpdateTempSensor;
            OnUpdateConfig(config);
        }

        protected override void OnUpdateConfig(IAutoFanCurveConfig config)
        {
            _responseTime.Value = config.SelectedResponseTime;
            _responseTime.Reset();
            _referenceTemperature = null;
            UpdateTempSensor();
            base.OnUpdateConfig(config);
        }

        private void UpdateTempSensor()
        {
            if (_temperatureSensor != null)
            {
                _temperatureSensor.ConfigChanged -= SelectedSensor_ConfigChanged;
            }

            _temperatureSensor = _sensorRepository.Get(Config.SelectedTempSource);

            if (_temperatureSensor != null)
            {
                _temperatureSensor.ConfigChanged += SelectedSensor_ConfigChanged;
            }
        }

        private void SelectedSensor_ConfigChanged()
        {
            if (Config.SelectedTempSource is not null && !Config.SelectedTempSource.IsEquivalentTo(_temperatureSensor))
            {
                UpdateConfig(new SerializableAutoFanCurve(Config)
                {
                    SelectedTempSource = _temperatureSensor
                });
            }
        }

        protected override float? UpdateCommand(float? previousCommand)
        {
            if (!_temperatureSensor.IsValid())
            {
                _referenceTemperature = null;
                return null;
            }

            var temperature = _temperatureSensor!.Value!.Value;
            var min = Config.MinFanSpeed;
            var max = Config.MaxFanSpeed;

            if (temperature <= Config.IdleTemperature || temperature >= Config.LoadTemperature || !previousCommand.HasValue || !_referenceTemperature.HasValue)
            {
                // At or beyond idle or load there is no reference: the next update in between starts on the line.
                _referenceTemperature = temperature > Config.IdleTemperature && temperature < Config.LoadTemperature ? temperature : null;
                _responseTime.Reset();
                // E.g. 35..70 degrees over 50..80 percent gives 65 at 52.5 degrees.
                var ratio = ((temperature - Config.IdleTemperature) / (Config.LoadTemperature - Config.IdleTemperature)).Clamp(0, 1);
                return (min + (max - min) * ratio).ToSingle();
            }

            var delta = temperature - _referenceTemperature.Value;
            if (Math.Abs(delta) <= Config.Deadband)
            {
                _responseTime.Reset();
                return previousCommand;
            }

            if (!_responseTime.Trigger())
            {
                return previousCommand;
            }

            _referenceTemperature = temperature;
            var step = delta > 0 ? Config.Step : -Config.Step;
            return (previousCommand.Value + step).Clamp(min, max).ToSingle();
        }

        public void Dispose()
        {
            _sensorRepository.AvailableEntitiesChanged -= UpdateTempSensor;
            if (_temperatureSensor != null)
            {
                _temperatureSensor.ConfigChanged -= SelectedSensor_ConfigChanged;
            }
        }
    }
}

/*
 * Maps a temperature to a fan command by linear interpolation between a configured minimum point
 * and maximum point. The previous command is kept unless a hysteresis check lets the new one
 * through. The temperature sensor is looked up by id on each config update and whenever the
 * repository's entities change, and the ConfigChanged subscription moves to the newly found
 * sensor. When that sensor's config changes so that the stored id is no longer equivalent, the
 * curve rewrites its own config to point at the sensor. Dispose detaches both subscriptions.
 */
using FanControl.Domain.Interfaces;
using FanControl.Domain.Utilities;
using FanControl.Serializable;
using FanControl.Serializable.Interfaces;
using System;

namespace FanControl.Domain.FanCurves
{
    public class LinearFanCurve : ConfigurableBaseFanCurve<ILinearFanCurveConfig>, IDisposable
    {
        private readonly ISensorRepository<IConfiguredSensor<ISensorConfig>> _sensorRepository;
        private IConfiguredSensor<ISensorConfig>? _temperatureSensor;
        private Utilities.Hysteresis? _hysteresis;
        private double _slope;

        public LinearFanCurve(ILinearFanCurveConfig linearFanCurve, ISensorRepository<IConfiguredSensor<ISensorConfig>> sensorRepository) : base(linearFanCurve)
        {
            _sensorRepository = sensorRepository;
            _sensorRepository.AvailableEntitiesChanged += SensorRepository_AvailableEntitiesChanged;
            OnUpdateConfig(linearFanCurve);
        }

        protected override void OnUpdateConfig(ILinearFanCurveConfig config)
        {
            // Speed gained per degree between the two limits; for example speeds 20 to 100 over 30
            // to 70 degrees gives 80 / 40 = 2.
            _slope = (config.MaximumFanSpeed - config.MinimumFanSpeed) / (config.MaximumTemperature - config.MinimumTemperature);
            UpdateTempSensor();
            // A fresh Hysteresis is built on every config update, so any state held from earlier
            // readings is dropped.
            _hysteresis = new Utilities.Hysteresis() { Config = config.HysteresisConfig };
            base.OnUpdateConfig(config);
        }

        private void SensorRepository_AvailableEntitiesChanged()
        {
            UpdateTempSensor();
        }

        private void UpdateTempSensor()
        {
            if (_temperatureSensor != null)
            {
                _temperatureSensor.ConfigChanged -= SelectedSensor_ConfigChanged;
            }

            // A null result leaves the curve without a source, and UpdateCommand then returns null
            // until a later lookup succeeds.
            _temperatureSensor = _sensorRepository.Get(Config.SelectedTempSource);

            if (_temperatureSensor != null)
            {
                _temperatureSensor.ConfigChanged += SelectedSensor_ConfigChanged;
            }
        }

        private void SelectedSensor_ConfigChanged()
        {
            // Updates the config only when the stored id no longer matches the live sensor, so
            // this handler does not keep rewriting a config that is already current.
            if (Config.SelectedTempSource is not null && !Config.SelectedTempSource.IsEquivalentTo(_temperatureSensor))
            {
                UpdateConfig(new SerializableLinearFanCurve(Config)
                {
                    SelectedTempSource = _temperatureSensor
                });
            }
        }

        protected override float? UpdateCommand(float? previousCommand)
        {
            if (!_temperatureSensor.IsValid())
            {
                return null;
            }
            float command = GetCommandFromTemperature(_temperatureSensor.Value!.Value, out bool isOutsideLimits);

            // The new command is taken when the hysteresis fires or when there is no earlier
            // command to hold; otherwise the previous command is returned unchanged.
            if (_hysteresis!.Trigger(_temperatureSensor.Value!.Value, isOutsideLimits) || !previousCommand.HasValue)
            {
                return command;
            }
            else
            {
                return previousCommand;
            }
        }

        private float GetCommandFromTemperature(float temperature, out bool isOutsideLimits)
        {
            // At or below the minimum temperature the minimum speed is returned, and the reading
            // is flagged as outside the limits for the hysteresis.
            if (temperature <= Config.MinimumTemperature)
            {
                isOutsideLimits = true;
                return Config.MinimumFanSpeed;
            }

            if (temperature >= Config.MaximumTemperature)
            {
                isOutsideLimits = true;
                return Config.MaximumFanSpeed;
            }

            isOutsideLimits = false;
            // Example with the numbers above: 50 degrees gives 20 + (50 - 30) * 2 = 60.
            return Config.MinimumFanSpeed + ((temperature - Config.MinimumTemperature) * _slope).ToSingle();
        }

        public void Dispose()
        {
            _sensorRepository.AvailableEntitiesChanged -= SensorRepository_AvailableEntitiesChanged;
            if (_temperatureSensor != null)
            {
                _temperatureSensor.ConfigChanged -= SelectedSensor_ConfigChanged;
            }
        }
    }
}

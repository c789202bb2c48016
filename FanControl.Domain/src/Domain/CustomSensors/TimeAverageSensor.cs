/*
 * Averages one source sensor's recent readings. The source is resolved through the repository and
 * watched for config changes, which are written back into this sensor's own config. Each
 * UpdateValue call writes the new reading into a ring buffer and averages it. A config change or a
 * repository change clears the buffer and resets the write index, so averaging starts again from
 * empty.
 */
using FanControl.Domain.Engine;
using FanControl.Domain.Interfaces;
using FanControl.Domain.Utilities;
using FanControl.Models;
using FanControl.Serializable;
using FanControl.Serializable.Interfaces;
using System;
using System.Linq;
using static FanControl.Domain.Utilities.Extensions;

namespace FanControl.Domain.CustomSensors
{
    /// <summary>
    /// Moving average over the last SelectedTime readings of one source, kept in a ring buffer.
    /// </summary>
    public class TimeAverageSensor : ConfigurableBaseCustomSensor<ITimeAverageSensorConfig>, IDisposable, IUpdate
    {
        private readonly ISensorRepository<IConfiguredSensor<ISensorConfig>> _sensorRepository;
        private IConfiguredSensor<ISensorConfig> _selectedTempSource;

        /// <summary>
        /// Stays null until the first usable reading, then holds SelectedTime slots; its length
        /// changes only when the buffer is set to null and rebuilt.
        /// </summary>
        private float?[] _averageBuffer;
        /// <summary>
        /// Slot the next reading goes into, always between 0 and the buffer length minus one.
        /// </summary>
        private int _currentIndex;

        #region Constructors

        public TimeAverageSensor(ITimeAverageSensorConfig config, ISensorRepository<IConfiguredSensor<ISensorConfig>> sensorRepository)
            : base(config)
        {
            _sensorRepository = sensorRepository;
            // Dispose removes this subscription, so a sensor that is dropped without Dispose keeps
            // receiving repository events.
            sensorRepository.AvailableEntitiesChanged += SensorRepository_AvailableEntitiesChanged;

            // Resolves the source and clears the buffer before the base class gets the config.
            OnUpdateConfig(config);
        }

        #endregion

        protected override CustomSensorType CustomSensorType => CustomSensorType.TimeAverage;

        protected override void OnUpdateConfig(ITimeAverageSensorConfig config)
        {
            // The source is resolved first, so the base update already reads from the new source.
            UpdateSelectedSensor();
            _currentIndex = 0;
            // The buffer is dropped so it is rebuilt at the new size and holds no readings from
            // the old source.
            _averageBuffer = null;
            base.OnUpdateConfig(config);
        }

        private void SensorRepository_AvailableEntitiesChanged()
        {
            UpdateSelectedSensor();
            _currentIndex = 0;
            _averageBuffer = null;
            Update();
        }

        public override BackendSensorType Type => _selectedTempSource?.Type ?? BackendSensorType.Unsupported;

        public override float? UpdateValue(float? previousValue)
        {
            float? sourceValue = _selectedTempSource?.Value;

            // With no reading or a window below 1, the raw value passes through and the history is
            // cleared, so averaging restarts after a gap.
            if (!sourceValue.HasValue || Config == null || Config.SelectedTime < 1)
            {
                _currentIndex = 0;
                _averageBuffer = null;
                return sourceValue;
            }

            if (_averageBuffer == null)
                _averageBuffer = Enumerable.Repeat((float?)null, Config.SelectedTime).ToArray();

            // With SelectedTime 3 and readings 10, 20, 30, 40, the fourth reading overwrites slot
            // 0, giving 40, 20 and 30, which average to 30.
            _averageBuffer[_currentIndex] = sourceValue;

            // Wraps the write index back to 0 after the last slot.
            _currentIndex = _currentIndex == _averageBuffer.Length - 1 ? 0 : (_currentIndex + 1);

            // Average skips empty slots, so before the buffer fills, readings 10 and 20 average to
            // 15 rather than to 10.
            float? result = _averageBuffer.Average();
            return !result.HasValue ? default : result;
        }

        public void Dispose()
        {
            _sensorRepository.AvailableEntitiesChanged -= SensorRepository_AvailableEntitiesChanged;
            if (_selectedTempSource != null)
            {
                _selectedTempSource.ConfigChanged -= SelectedSensor_ConfigChanged;
            }
        }

        /// <summary>
        /// The old handler is removed before the new one is added, so the handler is attached only
        /// once and never stays on a replaced source.
        /// </summary>
        private void UpdateSelectedSensor()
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
            // Runs only when a source is configured and the stored reference no longer matches the
            // resolved source, so an unchanged config triggers no update.
            if (Config.SelectedTempSource != null && !Config.SelectedTempSource.IsEquivalentTo(_selectedTempSource))
            {
                UpdateConfig(new SerializableTimeAverageSensor(Config) { SelectedTempSource = _selectedTempSource });
            }
        }
    }
}

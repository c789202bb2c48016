/*
 * Derives a reading from one other sensor by adding a fixed offset or by scaling it by a
 * percentage. The source is resolved by id through the repository on every config change and
 * whenever the repository's contents change. Its ConfigChanged event is followed so the stored id
 * keeps matching the source after the source's config changes. Type mirrors the source's type, and
 * Dispose detaches both handlers.
 */
using FanControl.Domain.Engine;
using FanControl.Domain.Interfaces;
using FanControl.Domain.Utilities;
using FanControl.Models;
using FanControl.Serializable;
using FanControl.Serializable.Interfaces;
using System;
using static FanControl.Domain.Utilities.Extensions;

namespace FanControl.Domain.CustomSensors
{
    public class OffsetSensor : ConfigurableBaseCustomSensor<IOffsetSensorConfig>, IUpdate, IDisposable
    {
        private ISensorRepository<IConfiguredSensor<ISensorConfig>> _sensorRepository;
        private IConfiguredSensor<ISensorConfig> _selectedTempSource;

        public OffsetSensor(IOffsetSensorConfig sensorConfig, ISensorRepository<IConfiguredSensor<ISensorConfig>> sensorRepository) : base(sensorConfig)
        {
            _sensorRepository = sensorRepository;
            sensorRepository.AvailableEntitiesChanged += SensorRepository_AvailableEntitiesChanged;
            // The base constructor does not call OnUpdateConfig, so this call resolves the source
            // and takes the first reading.
            OnUpdateConfig(sensorConfig);
        }

        protected override void OnUpdateConfig(IOffsetSensorConfig config)
        {
            UpdateSelectedSensor();

            base.OnUpdateConfig(config);
        }

        private void SensorRepository_AvailableEntitiesChanged()
        {
            UpdateSelectedSensor();
            // The repository path does not go through base.OnUpdateConfig, so it recomputes the
            // value explicitly.
            Update();
        }

        protected override CustomSensorType CustomSensorType => CustomSensorType.Offset;

        public override BackendSensorType Type => _selectedTempSource?.Type ?? BackendSensorType.Unsupported;

        public void Dispose()
        {
            _sensorRepository.AvailableEntitiesChanged -= SensorRepository_AvailableEntitiesChanged;
            if (_selectedTempSource != null)
            {
                _selectedTempSource.ConfigChanged -= SelectedSensor_ConfigChanged;
            }
        }

        private void UpdateSelectedSensor()
        {
            if (_selectedTempSource != null)
            {
                _selectedTempSource.ConfigChanged -= SelectedSensor_ConfigChanged;
            }
            // A null or unresolved id leaves _selectedTempSource null, which makes the reading
            // null and Type Unsupported.
            _selectedTempSource = _sensorRepository.Get(Config.SelectedTempSource);
            if (_selectedTempSource != null)
            {
                _selectedTempSource.ConfigChanged += SelectedSensor_ConfigChanged;
            }
        }

        private void SelectedSensor_ConfigChanged()
        {
            // When the source's config changes so that the stored id no longer matches, for
            // example after a rename changes its Identifier, the config is rewritten with the
            // resolved source as the id. Nothing happens when no source is selected.
            if (Config.SelectedTempSource != null && !Config.SelectedTempSource.IsEquivalentTo(_selectedTempSource))
            {
                UpdateConfig(new SerializableOffsetSensor(Config) { SelectedTempSource = _selectedTempSource });
            }
        }

        public override float? UpdateValue(float? previousValue)
        {
            float? sourceValue = _selectedTempSource?.Value;

            // With no source, or a source with no value, the result is null, not the previous
            // value.
            if (!sourceValue.HasValue)
                return default;

            if (Config.Proportional)
            {
                // Offset is a percentage here: an offset of 10 gives 1.1, so a source value of 50
                // becomes 55; an offset of -20 gives 0.8.
                float proportion = 1f + (float)Config.Offset / 100f;

                return sourceValue * proportion;
            }
            else
            {
                // Absolute mode: a source value of 50 with an offset of 5 gives 55.
                return sourceValue + (float)Config.Offset;
            }
        }
    }
}

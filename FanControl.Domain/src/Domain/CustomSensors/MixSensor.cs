/*
 * Combines several other sensors into one reading. The config's selected sensor ids are resolved
 * through the repository into _sensorSources, and this happens again whenever the config is
 * replaced or the repository's entities change. Each resolved source's ConfigChanged is watched so
 * the stored selection follows the source. On each update the chosen mix function is applied to
 * the current source values, and Current records which source supplied a Max or Min result.
 * Dispose detaches the repository and source handlers.
 */
using FanControl.Domain.Engine;
using FanControl.Domain.Interfaces;
using FanControl.Domain.Utilities;
using FanControl.Serializable;
using FanControl.Serializable.Interfaces;
using System;
using System.Linq;
using static FanControl.Domain.Utilities.Extensions;

namespace FanControl.Domain.CustomSensors
{
    public class MixSensor : ConfigurableBaseCustomSensor<IMixSensorConfig>, IDisposable, IConfigurableMixSensor
    {
        private readonly ISensorRepository<IConfiguredSensor<ISensorConfig>> _sensorRepository;

        /// <summary>
        /// Resolved sources with the unresolved entries removed; the mix functions read only this
        /// array.
        /// </summary>
        private IConfiguredSensor<ISensorConfig>[] _sensorSources;

        /// <summary>
        /// Raw resolution with the same length and order as Config.SelectedSensors, holding null
        /// for ids that were not found. It maps selection indices back to sensors.
        /// </summary>
        private IConfiguredSensor<ISensorConfig>[] _selectedSources = Array.Empty<IConfiguredSensor<ISensorConfig>>();

        /// <summary>
        /// True when any selected id failed to resolve or nothing is selected at all.
        /// </summary>
        private bool _missingSensor = false;

        #region Constructors

        public MixSensor(IMixSensorConfig mixSensorConfig, ISensorRepository<IConfiguredSensor<ISensorConfig>> sensorRepository)
            : base(mixSensorConfig)
        {
            _sensorRepository = sensorRepository;
            _sensorRepository.AvailableEntitiesChanged += UpdateSensors;

            // The base constructor does not call OnUpdateConfig, so this call resolves the sources
            // and computes the first value.
            OnUpdateConfig(mixSensorConfig);
        }

        protected override void OnUpdateConfig(IMixSensorConfig config)
        {
            // Sources must be resolved before base.OnUpdateConfig computes the value, otherwise
            // the old selection would be used. UpdateSensors also calls Update, so the value is
            // computed twice.
            UpdateSensors();
            base.OnUpdateConfig(config);
        }
        #endregion


        protected override CustomSensorType CustomSensorType => CustomSensorType.Mix;

        /// <summary>
        /// Taken from the first resolved source; with no resolved sources it is Unsupported.
        /// </summary>
        public override BackendSensorType Type => _sensorSources?.FirstOrDefault()?.Type ?? BackendSensorType.Unsupported;

        public override float? UpdateValue(float? previousValue)
        {
            float? newValue = null;
            ISensorSource newSource = null;

            // When missing sensors are allowed, the functions below run over only the resolved
            // sources.
            if (_missingSensor && !Config.AllowMissingSensor)
            {
                Current = null;

                return newValue;
            }

            switch (Config.SelectedMixFunction)
            {
                case SensorMixFunction.Average:
                    // Average over nullable floats skips nulls and gives null when no source has a
                    // value. For example, 40, null and 60 give 50.
                    newValue = _sensorSources.Average(s => s.Value);
                    Current = null;
                    break;
                case SensorMixFunction.Max:
                    // Comparisons with a null Value are false, so sources without a reading are
                    // skipped. Because of >=, ties go to the later source: 40, 55, 55 gives 55,
                    // with Current set to the third source.
                    float currentMax = -999f;

                    foreach (IConfiguredSensor<ISensorConfig> tempSource in _sensorSources)
                    {
                        if (tempSource.Value >= currentMax)
                        {
                            currentMax = tempSource.Value.Value;
                            newSource = tempSource;
                        }
                    }

                    newValue = currentMax != -999f ? currentMax : default(float?);
                    break;
                case SensorMixFunction.Min:
                    // Like Max, but starts from float.MaxValue and is null when no source had a value.
                    float currentMin = float.MaxValue;

                    foreach (IConfiguredSensor<ISensorConfig> tempSource in _sensorSources)
                    {
                        // Because of <=, ties pick the later source, and null values are skipped.
                        if (tempSource.Value <= currentMin)
                        {
                            currentMin = tempSource.Value.Value;
                            newSource = tempSource;
                        }
                    }

                    newValue = newSource != null ? currentMin : default(float?);
                    break;

                case SensorMixFunction.Sum:
                    // Nulls are skipped, and if no source has a value the result is 0 rather than
                    // null. For example, 30, null and 20 give 50.
                    newValue = _sensorSources.Sum(x => x.Value);
                    newSource = null;
                    break;
                case SensorMixFunction.Subtract:
                    // Needs at least two resolved sources; otherwise the result is null.
                    if (_sensorSources.Length < 2)
                    {
                        newValue = default;
                    }
                    else
                    {
                        // The first source minus all the others. For example, 70, 30 and 10 give
                        // 30. Any null value makes the whole result null through the lifted
                        // operator.
                        newValue = _sensorSources[0].Value;
                        for (int i = 1; i < _sensorSources.Length; i++)
                            newValue -= _sensorSources[i].Value;
                    }
                    newSource = null;
                    break;
            }

            // Current is the winning source for Max and Min and null for the other functions.
            Current = newSource;
            return newValue;
        }

        public void Dispose()
        {
            _sensorRepository.AvailableEntitiesChanged -= UpdateSensors;
            if (_sensorSources != null)
                foreach (var source in _sensorSources)
                    if (source != null)
                        source.ConfigChanged -= SelectedSensor_ConfigChanged;
        }

        public ISensorSource Current { get; private set; }

        private void UpdateSensors()
        {
            // Handlers are detached before the arrays are replaced, so a source that stays
            // selected is not subscribed twice.
            if (_sensorSources != null)
                foreach (var source in _sensorSources)
                    if (source != null)
                        source.ConfigChanged -= SelectedSensor_ConfigChanged;

            // A null selection becomes an empty array, which then counts as missing.
            _sensorSources = Config.SelectedSensors?.Select(_sensorRepository.Get)?.ToArray() ?? Array.Empty<IConfiguredSensor<ISensorConfig>>();
            _selectedSources = _sensorSources;
            _missingSensor = _sensorSources.Any(x => x == null) || _sensorSources.Length == 0;
            // Compaction happens after _selectedSources is saved, so that array keeps its nulls
            // and its indices.
            _sensorSources = _sensorSources.Where(x => x != null).ToArray();

            foreach (var source in _sensorSources)
                if (source != null)
                    source.ConfigChanged += SelectedSensor_ConfigChanged;

            // Recomputes the value right away with the new source set.
            Update();
        }

        /// <summary>
        /// When a source's config changes, for example through a rename, the stored selection is
        /// rewritten to point at it. This stops at the first differing entry and uses the
        /// uncompacted resolution, whose indices match the selection.
        /// </summary>
        private void SelectedSensor_ConfigChanged()
        {
            // Index i ties each selected id to _selectedSources[i]. This relies on UpdateSensors
            // having resolved the current Config.SelectedSensors.
            foreach (var (selected, i) in Config.SelectedSensors.Select((s, i) => (s, i)))
            {
                var resolved = _selectedSources[i];
                if (resolved is not null && !resolved.IsEquivalentTo(selected))
                {
                    // Copies the config, replacing only entry i with the resolved sensor.
                    // UpdateConfig then re-resolves the sources and raises this sensor's own
                    // ConfigChanged.
                    UpdateConfig(new SerializableMixSensor(Config) { SelectedSensors = Config.SelectedSensors.Select((s, index) => index == i ? resolved : s).ToArray() });
                    return;
                }
            }
        }
    }
}

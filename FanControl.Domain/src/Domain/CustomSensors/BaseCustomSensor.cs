/*
 * Base for user-defined sensors: a subclass computes each new reading from the previous one in
 * UpdateValue, and Update stores the result in Value while holding _lock.
 * ConfigurableBaseCustomSensor swaps the stored config under the same lock and lets the subclass
 * react through OnUpdateConfig, which by default recomputes the value. Only after the lock is
 * released does it raise ConfigChanged, so listeners see the new config.
 */
using FanControl.Domain.Engine;
using FanControl.Domain.Interfaces;
using FanControl.Domain.Utilities;
using FanControl.Models;
using FanControl.Serializable.Interfaces;
using System;

namespace FanControl.Domain.CustomSensors
{
    public abstract class BaseCustomSensor : ISensorSource, IUpdate, IConfiguredSensor<ISensorConfig>
    {
        /// <summary>
        /// Guards Value and _baseConfig and is shared by Update and UpdateConfig, so a reading
        /// never runs halfway through a config swap.
        /// </summary>
        protected readonly object _lock = new object();

        protected ISensorConfig _baseConfig;

        public BaseCustomSensor(ISensorConfig sensorConfig)
        {
            _baseConfig = sensorConfig;
        }

        public string Name => _baseConfig.NickName;

        /// <summary>
        /// Built from the sensor type and the nickname, so renaming a sensor changes its
        /// Identifier, which repositories use for lookups.
        /// </summary>
        public string Identifier => CustomSensorsUtilities.GetIdentifier(CustomSensorType, Name);

        public float? Value { get; set; }

        public abstract BackendSensorType Type { get; }

        public string Origin => CustomSensorsUtilities.GetStringForType(CustomSensorType);

        protected abstract CustomSensorType CustomSensorType { get; }
        public abstract float? UpdateValue(float? previousValue);

        ISensorConfig IConfigured<ISensorConfig>.Config => _baseConfig;

        public event Action ConfigChanged;

        protected void RaiseConfigChanged()
        {
            ConfigChanged?.Invoke();
        }

        public void Update()
        {
            lock (_lock)
            {
                Value = UpdateValue(Value);
            }
        }
    }

    public abstract class ConfigurableBaseCustomSensor<TConfig> : BaseCustomSensor, IConfigurableSensor<TConfig>
        where TConfig : ISensorConfig
    {
        public ConfigurableBaseCustomSensor(TConfig sensorConfig) : base(sensorConfig)
        {
        }

        public TConfig Config => (TConfig)_baseConfig;

        public void UpdateConfig(TConfig value)
        {
            lock (_lock)
            {
                _baseConfig = value;
                // Runs inside the lock. The default OnUpdateConfig calls Update, which takes the
                // same lock again; Monitor allows this on the same thread.
                OnUpdateConfig(value);
            }
            // Raised after the lock is released, so handlers that react by calling UpdateConfig on
            // their own sensor do not run while this sensor's lock is held.
            RaiseConfigChanged();
        }

        protected virtual void OnUpdateConfig(TConfig config)
        {
            Update();
        }
    }
}

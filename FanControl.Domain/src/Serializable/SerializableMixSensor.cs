/*
 * Holds the settings of a custom sensor that combines several sensors with a SensorMixFunction,
 * and may allow some sensors to be missing.
 */
using FanControl.Domain.Engine;
using FanControl.Serializable.Interfaces;
using System.Collections.Generic;

namespace FanControl.Serializable
{
    public class SerializableMixSensor : SerializableCustomSensorConfig, IMixSensorConfig
    {
        public SerializableMixSensor()
        {

        }
        public SerializableMixSensor(IMixSensorConfig config) : base(config)
        {
            AllowMissingSensor = config.AllowMissingSensor;
            SelectedMixFunction = config.SelectedMixFunction;
            // The sensor list reference is shared with the source config.
            SelectedSensors = config.SelectedSensors;
        }

        public bool AllowMissingSensor { get; set; }
        public SensorMixFunction SelectedMixFunction { get; set; }
        public IReadOnlyList<ISensorId> SelectedSensors { get; set; }

        /// <summary>
        /// Computed and read-only, so the kind is always Mix whatever the stored data says.
        /// </summary>
        public override CustomSensorType Type => CustomSensorType.Mix;
    }
}

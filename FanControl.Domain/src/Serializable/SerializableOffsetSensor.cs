/*
 * Holds the settings of a custom sensor built from one source sensor, an Offset value and a
 * Proportional flag. Type always reports Offset.
 */
using FanControl.Domain.Engine;
using FanControl.Serializable.Interfaces;

namespace FanControl.Serializable
{
    public class SerializableOffsetSensor : SerializableCustomSensorConfig, IOffsetSensorConfig
    {
        public SerializableOffsetSensor()
        {

        }

        public SerializableOffsetSensor(IOffsetSensorConfig config) : base(config)
        {
            // Only these three fields are copied here; the base constructor takes the rest of
            // config.
            SelectedTempSource = config.SelectedTempSource;
            Offset = config.Offset;
            Proportional = config.Proportional;
        }

        public ISensorId SelectedTempSource { get; set; }
        public double Offset { get; set; }
        public bool Proportional { get; set; }

        public override CustomSensorType Type => CustomSensorType.Offset;
    }
}

/*
 * Holds the settings of a custom sensor that averages one source sensor over SelectedTime. Type
 * always reports TimeAverage.
 */
using FanControl.Domain.Engine;
using FanControl.Serializable.Interfaces;

namespace FanControl.Serializable
{
    public class SerializableTimeAverageSensor : SerializableCustomSensorConfig, ITimeAverageSensorConfig
    {
        public SerializableTimeAverageSensor()
        {

        }
        public SerializableTimeAverageSensor(ITimeAverageSensorConfig config) : base(config)
        {
            SelectedTime = config.SelectedTime;
            SelectedTempSource = config.SelectedTempSource;
        }

        /// <summary>
        /// New sensors start at 1, while copies take the source's value.
        /// </summary>
        public int SelectedTime { get; set; } = 1;
        public ISensorId SelectedTempSource { get; set; }

        public override CustomSensorType Type => CustomSensorType.TimeAverage;
    }
}

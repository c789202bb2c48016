/*
 * A mix sensor configured through IMixSensorConfig that also exposes a sensor source through
 * Current.
 */
using FanControl.Domain.Interfaces;
using FanControl.Serializable.Interfaces;

namespace FanControl.Domain.CustomSensors
{
    public interface IConfigurableMixSensor : IConfigurableSensor<IMixSensorConfig>, IConfiguredSensor<IMixSensorConfig>, ISensorSource, ISensorId, IConfigured<IMixSensorConfig>, IConfigurable<IMixSensorConfig>
    {
        ISensorSource Current { get; }
    }
}

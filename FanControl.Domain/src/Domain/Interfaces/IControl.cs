/*
 * A configurable control with command state. Its commandable sensor is held in Sensor rather than
 * the control being one.
 */
using FanControl.Serializable.Interfaces;

namespace FanControl.Domain.Interfaces
{
    public interface IControl : IConfigurableSensor<IControlConfig>, IConfiguredSensor<IControlConfig>, ISensorSource, ISensorId, IConfigured<IControlConfig>, IConfigurable<IControlConfig>
    {
        float? CurrentCommand { get; }
        bool ExternalSourceOverride { get; }
        bool InAvoidMode { get; }
        IControlSensorSource Sensor { get; }
    }
}

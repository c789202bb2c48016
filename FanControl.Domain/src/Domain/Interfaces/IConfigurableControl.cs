/*
 * A configurable control that is itself a commandable sensor source. It adds the current command,
 * an external override flag and an avoid mode flag.
 */
using FanControl.Serializable.Interfaces;

namespace FanControl.Domain.Interfaces
{
    public interface IConfigurableControl : IConfigurableSensor<IControlConfig>, IConfiguredSensor<IControlConfig>, ISensorSource, ISensorId, IConfigured<IControlConfig>, IConfigurable<IControlConfig>, IControlSensorSource
    {
        bool ExternalSourceOverride { get; }
        float? CurrentCommand { get; }
        bool InAvoidMode { get; }
    }
}

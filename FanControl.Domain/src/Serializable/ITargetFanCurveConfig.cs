/*
 * Read-only settings for a two-speed curve: the sensor, the load and idle speeds and temperatures,
 * and the response time.
 */
using FanControl.Serializable.Interfaces;

namespace FanControl.Serializable
{
    public interface ITargetFanCurveConfig : IFanCurveId
    {
        ISensorId? SelectedTempSource { get; }
        int LoadFanSpeed { get; }
        double LoadTemperature { get; }
        int IdleFanSpeed { get; }
        double IdleTemperature { get; }
        int SelectedResponseTime { get; }
    }
}

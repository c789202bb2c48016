/*
 * Exposes read-only settings for a fan curve: a temperature source, minimum and maximum
 * temperature and fan-speed bounds, hysteresis options and a response time.
 */
namespace FanControl.Serializable;

public interface ILinearFanCurveConfig : IFanCurveConfig, IFanCurveId, IHidden
{
    ISensorId SelectedTempSource { get; }
    int MaximumFanSpeed { get; }
    double MaximumTemperature { get; }
    int MinimumFanSpeed { get; }
    double MinimumTemperature { get; }
    double SelectedHysteresis { get; }
    int SelectedResponseTime { get; }
    bool OneWayHysteresis { get; }
    bool IgnoreHysteresisAtLimits { get; }
}

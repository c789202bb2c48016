/*
 * Read-only fan curve settings: a temperature source, load and idle temperature-speed pairs, and a
 * response time.
 */
namespace FanControl.Serializable;

public interface ITriggerFanCurveConfig : IFanCurveConfig, IFanCurveId, IHidden
{
    ISensorId SelectedTempSource { get; }
    int LoadFanSpeed { get; }
    double LoadTemperature { get; }
    int IdleFanSpeed { get; }
    double IdleTemperature { get; }
    int SelectedResponseTime { get; }
}

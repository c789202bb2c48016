/*
 * Read-only settings: a selected control sensor, an integer offset and a proportional flag.
 */
namespace FanControl.Serializable;

public interface ISyncFanCurveConfig : IFanCurveConfig, IFanCurveId, IHidden
{
    ISensorId SelectedControl { get; }
    int SelectedOffset { get; }
    bool Proportional { get; }
}

/*
 * Read-only shape of a linear fan curve, set by a temperature source and by minimum and maximum
 * temperatures and fan speeds.
 */
namespace FanControl.Serializable
{
    public interface ILinearFanCurveConfigLegacy : IFanCurveConfig, IFanCurveId, IHidden, ILegacyHysteresisConfig
    {
        ISensorId SelectedTempSource { get; }
        int MaximumFanSpeed { get; }
        double MaximumTemperature { get; }
        int MinimumFanSpeed { get; }
        double MinimumTemperature { get; }
    }
}

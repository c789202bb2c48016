/*
 * Read-only shape of a graph fan curve: a point list, a temperature source, temperature bounds and
 * a command ceiling, plus hysteresis settings.
 */
using System.Collections.Generic;
using System.Windows;

namespace FanControl.Serializable
{
    public interface IGraphFanCurveConfigLegacy : IFanCurveConfig, IFanCurveId, IHidden, ILegacyHysteresisConfig
    {
        IReadOnlyList<Point> Points { get; }
        ISensorId SelectedTempSource { get; }
        double MaximumTemperature { get; }
        double MinimumTemperature { get; }
        int MaximumCommand { get; }
    }
}

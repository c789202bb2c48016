/*
 * Kinds of curve a control can select: graph points, a linear ramp between two temperature and
 * speed pairs, a flat percentage, a sync to another control with an offset, mixes of curves, an
 * idle and load target, and a curve that yields a command. Most temperature-driven curves carry a
 * source sensor, a hysteresis value and a response time.
 */
using System.Collections.Generic;
using System.Windows;

namespace FanControl.Serializable;

public interface IFanCurve
{
    string Name { get; }
}

public interface IGraphFanCurve : IFanCurve
{
    /// <summary>
    /// Points are WPF System.Windows.Point values.
    /// </summary>
    IEnumerable<Point> Points { get; }
    ISensorSource SelectedTempSource { get; set; }
    int SelectedHysteresis { get; set; }
    int SelectedResponseTime { get; set; }
    bool OneWayHysteresis { get; set; }
}

public interface ILinearFanCurve : IFanCurve
{
    ISensorSource SelectedTempSource { get; set; }
    int MaximumFanSpeed { get; set; }
    int MaximumTemperature { get; set; }
    int MinimumFanSpeed { get; set; }
    int MinimumTemperature { get; set; }
    int SelectedHysteresis { get; set; }
    int SelectedResponseTime { get; set; }
    bool OneWayHysteresis { get; set; }
}

public interface IFlatFanCurve : IFanCurve
{
    int Percent { get; }
}

public interface ISyncFanCurve : IFanCurve
{
    ISensorSource SelectedControl { get; set; }
    int SelectedOffset { get; set; }
}

/// <summary>
/// Combines exactly two curves; IMixFanCurve below takes any number.
/// </summary>
public interface IMixFanCurveLegacy : IFanCurve
{
    IFanCurve SelectedFanCurveA { get; }
    IFanCurve SelectedFanCurveB { get; }
    MixFunction SelectedMixFunction { get; }
}

public interface IMixFanCurve : IFanCurve
{
    IEnumerable<IFanCurve> SelectedFanCurves { get; }
    MixFunction SelectedMixFunction { get; }
}

public interface ITargetFanCurve : IFanCurve
{
    ISensorSource SelectedTempSource { get; set; }
    int LoadFanSpeed { get; set; }
    int LoadTemperature { get; set; }
    int IdleFanSpeed { get; set; }
    int IdleTemperature { get; set; }
    int SelectedResponseTime { get; set; }
}

/// <summary>
/// GetCommand returns the curve's output as a float.
/// </summary>
public interface IFanCurveCommand : IFanCurve
{
    float GetCommand();
}

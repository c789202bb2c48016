/*
 * Legacy graph fan curve shape with one hysteresis value, one response time and a one-way flag
 * instead of a hysteresis object; it is the input to the legacy constructor of
 * SerializableGraphFanCurve.
 */
using System.Collections.Generic;
using System.Windows;
using FanControl.Serializable.Interfaces;
using Newtonsoft.Json;

namespace FanControl.Serializable;

public class SerializableGraphFanCurveLegacy : SerializableFanCurve, IGraphFanCurveConfigLegacy
{
    /// <summary>
    /// The points are written through their own list converter rather than as default Point
    /// objects.
    /// </summary>
    [JsonConverter(typeof(SimplePointListConverter))]
    public IReadOnlyList<Point> Points { get; set; } = default!;

    public ISensorId SelectedTempSource { get; set; } = default!;

    /// <summary>
    /// Written in "G17" format so the double round-trips exactly.
    /// </summary>
    [JsonConverter(typeof(G17DoubleConverter))]
    public double SelectedHysteresis { get; set; }

    public int SelectedResponseTime { get; set; }

    public double MaximumTemperature { get; set; } = GraphConsts.DEFAULT_MAXIMUM_TEMPERATURE;

    public double MinimumTemperature { get; set; } = GraphConsts.DEFAULT_MINIMUM_TEMPERATURE;

    /// <summary>
    /// Defaults to true, matching the default of the newer hysteresis object.
    /// </summary>
    public bool IgnoreHysteresisAtLimits { get; set; } = true;

    public bool OneWayHysteresis { get; set; }

    public int MaximumCommand { get; set; } = GraphConsts.DEFAULT_MAXIMUM_PERCENT;

    public bool IsHidden { get; set; }

    public CommandMode CommandMode { get; set; }
}

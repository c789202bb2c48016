/*
 * Serializable graph fan curve: points, temperature source, temperature range, maximum command,
 * hidden flag, command mode and a hysteresis object. The parameterless constructor starts with the
 * points (40, 20) and (80, 80) and a default hysteresis object. One constructor copies an
 * IGraphFanCurveConfig. The other converts the legacy graph shape and merges its single hysteresis
 * value, response time and one-way flag into one hysteresis object.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using FanControl.Serializable.Interfaces;

namespace FanControl.Serializable;

public class SerializableGraphFanCurve : SerializableFanCurve, IGraphFanCurveConfig
{
    /// <summary>
    /// Shared by all instances; the constructor copies it into a new array so no instance exposes
    /// this static sequence.
    /// </summary>
    private static readonly IEnumerable<Point> _defaultPointsPercent = new Point[]
    {
        new Point(40, 20),
        new Point(80, 80),
    };

    public IReadOnlyList<Point> Points { get; set; } = default!;

    public ISensorId SelectedTempSource { get; set; } = default!;

    public double MaximumTemperature { get; set; } = GraphConsts.DEFAULT_MAXIMUM_TEMPERATURE;

    public double MinimumTemperature { get; set; } = GraphConsts.DEFAULT_MINIMUM_TEMPERATURE;

    /// <summary>
    /// The default object uses hysteresis 2 and response time 1 in both directions, and ignores
    /// hysteresis at the limits.
    /// </summary>
    public IHysteresisConfig HysteresisConfig { get; set; } = new SerializableHysteresisConfig();

    public int MaximumCommand { get; set; } = GraphConsts.DEFAULT_MAXIMUM_PERCENT;

    public bool IsHidden { get; set; }

    public CommandMode CommandMode { get; set; }

    public SerializableGraphFanCurve()
    {
        Points = _defaultPointsPercent.ToArray();
    }

    public SerializableGraphFanCurve(IGraphFanCurveConfig config)
        : base(config)
    {
        Points = config.Points;
        SelectedTempSource = config.SelectedTempSource;
        MaximumTemperature = config.MaximumTemperature;
        MinimumTemperature = config.MinimumTemperature;
        IsHidden = config.IsHidden;
        CommandMode = config.CommandMode;
        MaximumCommand = config.MaximumCommand;
        HysteresisConfig = config.HysteresisConfig;
    }

    public SerializableGraphFanCurve(IGraphFanCurveConfigLegacy legacyGraph)
    {
        Name = legacyGraph.Name;
        Points = legacyGraph.Points;
        SelectedTempSource = legacyGraph.SelectedTempSource;
        MaximumTemperature = legacyGraph.MaximumTemperature;
        MinimumTemperature = legacyGraph.MinimumTemperature;
        IsHidden = legacyGraph.IsHidden;
        CommandMode = legacyGraph.CommandMode;
        MaximumCommand = legacyGraph.MaximumCommand;
        // The legacy curve implements the legacy hysteresis contract that this constructor
        // converts into separate up and down values.
        HysteresisConfig = new SerializableHysteresisConfig(legacyGraph);
    }
}

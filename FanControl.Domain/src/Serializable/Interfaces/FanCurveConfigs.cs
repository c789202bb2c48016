/*
 * Declares the serializable settings of each fan curve type. Each current curve config extends
 * IFanCurveConfig and mixes in IHidden and ICommandMode. The linear, graph, trigger and auto
 * curves also take an ITempSource. Legacy shapes remain alongside them: the legacy linear and
 * graph configs keep hysteresis as flat ILegacyHysteresisConfig fields, and the legacy auto and
 * mix ones implement only IFanCurveId, plus ITempSource for auto. IFanCurveCommand pairs a curve's
 * name and mode with GetCommand, whose result is nullable. The file ends with IMixSensorConfig, a
 * sensor config rather than a curve.
 */
using FanControl.Serializable.Interfaces;
using System.Collections.Generic;
using System.Windows;

namespace FanControl.Serializable.Interfaces
{
    /// <summary>
    /// Sets whether curve commands and speeds are in percent or RPM.
    /// </summary>
    public enum CommandMode
    {
        Percent,
        RPM
    }

    public interface ICommandMode
    {
        CommandMode CommandMode { get; }
    }

    public interface IFanCurveId
    {
        string Name { get; }
    }

    public interface IFanCurveCommand : IFanCurveId, ICommandMode
    {
        float? GetCommand();
    }

    public interface ITempSource
    {
        ISensorId SelectedTempSource { get; }
    }

    /// <summary>
    /// These and IHysteresisConfig's members are the only settable properties in this file. Every
    /// other property is get-only.
    /// </summary>
    public interface IResponseTimeConfig
    {
        int ResponseTimeUp { get; set; }
        int ResponseTimeDown { get; set; }
    }

    /// <summary>
    /// Adds separate up and down hysteresis values and a flag to skip hysteresis at the limits.
    /// </summary>
    public interface IHysteresisConfig : IResponseTimeConfig
    {
        double HysteresisValueUp { get; set; }
        double HysteresisValueDown { get; set; }
        bool IgnoreHysteresisAtLimits { get; set; }
    }

    /// <summary>
    /// Holds a single hysteresis value, a single response time and a one-way flag. The current
    /// linear and graph configs nest an IHysteresisConfig instead.
    /// </summary>
    public interface ILegacyHysteresisConfig
    {
        double SelectedHysteresis { get; }
        int SelectedResponseTime { get; }
        bool OneWayHysteresis { get; }
        bool IgnoreHysteresisAtLimits { get; }
    }

    public interface IHidden
    {
        bool IsHidden { get; }
    }

    /// <summary>
    /// Carries the curve's name only; specific curve configs add their own fields.
    /// </summary>
    public interface IFanCurveConfig : IFanCurveId
    { }

    /// <summary>
    /// The fan speeds are integers that pair with the minimum and maximum temperatures, which are
    /// in °C.
    /// </summary>
    public interface ILinearFanCurveConfig : IFanCurveConfig, IFanCurveId, IHidden, ICommandMode, ITempSource
    {
        int MaximumFanSpeed { get; }

        /// <summary>
        /// [°C]
        /// </summary>
        double MaximumTemperature { get; }

        int MinimumFanSpeed { get; }

        /// <summary>
        /// [°C]
        /// </summary>
        double MinimumTemperature { get; }

        IHysteresisConfig HysteresisConfig { get; }
    }

    public interface ILinearFanCurveConfigLegacy : IFanCurveConfig, IFanCurveId, IHidden, ICommandMode, ILegacyHysteresisConfig, ITempSource
    {
        int MaximumFanSpeed { get; }

        /// <summary>
        /// [°C]
        /// </summary>
        double MaximumTemperature { get; }

        int MinimumFanSpeed { get; }

        /// <summary>
        /// [°C]
        /// </summary>
        double MinimumTemperature { get; }
    }

    /// <summary>
    /// Points is a read-only list of WPF Points between the minimum and maximum temperatures, and
    /// MaximumCommand is an integer.
    /// </summary>
    public interface IGraphFanCurveConfig : IFanCurveConfig, IFanCurveId, IHidden, ICommandMode, ITempSource
    {
        IReadOnlyList<Point> Points { get; }

        /// <summary>
        /// [°C]
        /// </summary>
        double MaximumTemperature { get; }

        /// <summary>
        /// [°C]
        /// </summary>
        double MinimumTemperature { get; }

        int MaximumCommand { get; }

        IHysteresisConfig HysteresisConfig { get; }
    }

    public interface IGraphFanCurveConfigLegacy : IFanCurveConfig, IFanCurveId, IHidden, ICommandMode, ILegacyHysteresisConfig, ITempSource
    {
        IReadOnlyList<Point> Points { get; }

        /// <summary>
        /// [°C]
        /// </summary>
        double MaximumTemperature { get; }

        /// <summary>
        /// [°C]
        /// </summary>
        double MinimumTemperature { get; }

        int MaximumCommand { get; }
    }

    /// <summary>
    /// Idle and load each pair a temperature in °C with an integer fan speed. Only response times
    /// are configured, with no hysteresis values.
    /// </summary>
    public interface ITriggerFanCurveConfig : IFanCurveConfig, IFanCurveId, IHidden, ICommandMode, ITempSource
    {
        int LoadFanSpeed { get; }

        /// <summary>
        /// [°C]
        /// </summary>
        double LoadTemperature { get; }

        int IdleFanSpeed { get; }

        /// <summary>
        /// [°C]
        /// </summary>
        double IdleTemperature { get; }

        IResponseTimeConfig ResponseTimeConfig { get; }
    }

    /// <summary>
    /// Uses doubles for every value except the response time. The legacy shape uses int and float,
    /// with idle and load fan speeds in place of min and max.
    /// </summary>
    public interface IAutoFanCurveConfig : IFanCurveConfig, IFanCurveId, IHidden, ICommandMode, ITempSource
    {
        /// <summary>
        /// [%]
        /// </summary>
        double Step { get; }

        /// <summary>
        /// [°C]
        /// </summary>
        double Deadband { get; }

        int SelectedResponseTime { get; }

        /// <summary>
        /// [°C]
        /// </summary>
        double IdleTemperature { get; }

        double MinFanSpeed { get; }
        double MaxFanSpeed { get; }

        /// <summary>
        /// [°C]
        /// </summary>
        double LoadTemperature { get; }
    }

    /// <summary>
    /// Not an IFanCurveConfig, so it has no IHidden or ICommandMode.
    /// </summary>
    public interface IAutoFanCurveLegacy : IFanCurveId, ITempSource
    {
        /// <summary>
        /// [%]
        /// </summary>
        float Step { get; }

        /// <summary>
        /// [°C]
        /// </summary>
        int Deadband { get; }

        int SelectedResponseTime { get; }

        /// <summary>
        /// [°C]
        /// </summary>
        int IdleTemperature { get; }

        int IdleFanSpeed { get; }
        int LoadFanSpeed { get; }

        /// <summary>
        /// [°C]
        /// </summary>
        int LoadTemperature { get; }
    }

    /// <summary>
    /// Holds one fixed Percent as a float and has no temperature source.
    /// </summary>
    public interface IFlatFanCurveConfig : IFanCurveConfig, IFanCurveId, IHidden, ICommandMode
    {
        float Percent { get; }
    }

    /// <summary>
    /// Combines a list of selected curves with one MixFunction, while IMixFanCurveLegacy holds
    /// exactly two, A and B.
    /// </summary>
    public interface IMixFanCurveConfig : IFanCurveConfig, IFanCurveId, IHidden, ICommandMode
    {
        IReadOnlyList<IFanCurveId> SelectedFanCurves { get; }
        MixFunction SelectedMixFunction { get; }
    }

    public interface IMixFanCurveLegacy : IFanCurveId
    {
        IFanCurveId SelectedFanCurveA { get; }
        IFanCurveId SelectedFanCurveB { get; }
        MixFunction SelectedMixFunction { get; }
    }

    /// <summary>
    /// Refers to a control by sensor id, with an integer offset and a Proportional flag, and has no
    /// temperature source.
    /// </summary>
    public interface ISyncFanCurveConfig : IFanCurveConfig, IFanCurveId, IHidden, ICommandMode
    {
        ISensorId SelectedControl { get; }

        int SelectedOffset { get; }

        bool Proportional { get; }
    }

    /// <summary>
    /// Mixes a list of selected sensors with a SensorMixFunction and carries an AllowMissingSensor
    /// flag.
    /// </summary>
    public interface IMixSensorConfig : ISensorConfig, ISensorId, IHidden
    {
        bool AllowMissingSensor { get; }
        SensorMixFunction SelectedMixFunction { get; }
        IReadOnlyList<ISensorId> SelectedSensors { get; }
    }
}

/*
 * Configuration contracts: the top-level collections, the fan curve kinds (auto, legacy auto,
 * graph, flat), the control settings, and the command a curve yields. Most of them share
 * IFanCurveId for the name and IHidden for a visibility flag.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using FanControl.Domain;
using FanControl.Domain.Utilities;

namespace FanControl.Serializable
{
    public interface IFanControlConfig
    {
        public IEnumerable<ISensorConfig> CustomSensors { get; set; }
        public IEnumerable<IFanCurveId> FanCurves { get; set; }
        public IEnumerable<ISensorConfig> FanSensors { get; set; }
        public IEnumerable<ISensorConfig> TemperatureSensors { get; set; }
        public IEnumerable<IControlConfig> Controls { get; set; }
    }

    /// <summary>
    /// Auto-curve shape with float and int values, where IAutoFanCurveConfig uses doubles and names
    /// the speed limits MinFanSpeed and MaxFanSpeed instead of IdleFanSpeed and LoadFanSpeed.
    /// </summary>
    public interface IAutoFanCurveLegacy : IFanCurveId
    {
        public ISensorId SelectedTempSource { get; }
        public float Step { get; }
        public int Deadband { get; }
        public int SelectedResponseTime { get; }
        public int IdleTemperature { get; }
        public int IdleFanSpeed { get; }
        public int LoadFanSpeed { get; }
        public int LoadTemperature { get; }
    }

    public interface IAutoFanCurveConfig : IFanCurveConfig, IFanCurveId, IHidden
    {
        public ISensorId SelectedTempSource { get; }
        public double Step { get; }
        public double Deadband { get; }
        public int SelectedResponseTime { get; }
        public double IdleTemperature { get; }
        public double MinFanSpeed { get; }
        public double MaxFanSpeed { get; }
        public double LoadTemperature { get; }
    }

    /// <summary>
    /// Unit of a curve's output: a percentage or an RPM target.
    /// </summary>
    public enum CommandMode
    {
        Percent,
        RPM
    }

    public interface IFanCurveConfig : IFanCurveId, IHidden
    {
        CommandMode CommandMode { get; }
    }

    public interface IFanCurveId
    {
        string Name { get; }
    }

    public interface IGraphFanCurveConfig : IFanCurveConfig, IFanCurveId, IHidden
    {
        /// <summary>
        /// Point here is the System.Windows struct, an X and Y pair of doubles.
        /// </summary>
        IReadOnlyList<Point> Points { get; }
        ISensorId SelectedTempSource { get; }
        public double SelectedHysteresis { get; }
        public int SelectedResponseTime { get; }
        public bool OneWayHysteresis { get; }
        public double MaximumTemperature { get; }
        public double MinimumTemperature { get; }
        public bool IgnoreHysteresisAtLimits { get; }
        int MaximumCommand { get; }
    }

    public interface IFanCurveCommand : IFanCurveId
    {
        /// <summary>
        /// Nullable, so a curve can yield no command at all.
        /// </summary>
        float? GetCommand();
        CommandMode CommandMode { get; }
    }

    public interface IFlatFanCurveConfig : IFanCurveConfig, IFanCurveId, IHidden
    {
        float Percent { get; }
    }

    /// <summary>
    /// A control is itself a sensor config and a sensor id, so it can be stored and looked up like
    /// one.
    /// </summary>
    public interface IControlConfig : ISensorConfig, ISensorId, IHidden
    {
        bool Enable { get; }
        IFanCurveId? SelectedFanCurve { get; }
        int SelectedOffset { get; }
        ISensorId PairedFanSensor { get; }
        int SelectedStart { get; }
        int SelectedStop { get; }
        int MinimumPercent { get; }
        float SelectedCommandStepUp { get; }
        float SelectedCommandStepDown { get; }
        int ManualControlValue { get; }
        bool ManualControl { get; }
        bool ForceApply { get; }
        CalibrationPoint[]? Calibration { get; }
    }

    public interface IHidden
    {
        bool IsHidden { get; }
    }
}

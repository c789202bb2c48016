/*
 * Sensor and control config contracts. Each sensor is identified by a string Identifier.
 * ISensorConfig adds a nickname and a hidden flag, a file sensor config adds a full file name, and
 * ISensorSource adds a name, origin, type and nullable float Value. IControlConfig stores a
 * control's selected curve, offset, paired fan, start and stop, minimum percent, step sizes,
 * manual value and flag, force flag and calibration points.
 */
using System;

namespace FanControl.Serializable.Interfaces
{
    public interface IControlConfig : ISensorConfig, ISensorId, IHidden
    {
        bool Enable { get; }
        IFanCurveId SelectedFanCurve { get; }
        float SelectedOffset { get; }
        ISensorId PairedFanSensor { get; }
        int SelectedStart { get; }
        int SelectedStop { get; }
        int MinimumPercent { get; }
        float SelectedCommandStepUp { get; }
        float SelectedCommandStepDown { get; }
        int ManualControlValue { get; }
        bool ManualControl { get; }
        bool ForceApply { get; }
        Domain.CalibrationPoint[] Calibration { get; }
    }

    public interface IFileSensorConfig : ISensorConfig, ISensorId, IHidden
    {
        string FileFullName { get; }
    }

    public interface ISensorConfig : ISensorId, IHidden
    {
        string NickName { get; }
    }

    public interface ISensorId
    {
        string Identifier { get; }
    }

    public interface ISensorSource : ISensorId
    {
        string Name { get; }
        string Origin { get; }
        Domain.BackendSensorType Type { get; }
        float? Value { get; }
    }
}

/*
 * Serializable settings for a controlled fan, built on the sensor config. The copy constructor
 * copies every control value. DefaultConfig creates one from a sensor source and leaves control
 * values at their defaults: manual value 50, step up and step down 8 and start 0. SelectedStart,
 * SelectedCommandStepUp and SelectedCommandStepDown first read the nullable SelectedActivation and
 * SelectedCommandStep. When those are set, they override the separate stored values.
 */
using FanControl.Domain;
using FanControl.Serializable.Interfaces;

namespace FanControl.Serializable;

public class SerializableControlConfig : SerializableSensorConfig, IControlConfig
{
    private int _selectedStart;
    private float _selectedCommandStepUp = 8;
    private float _selectedCommandStepDown = 8;

    public int ManualControlValue { get; set; } = 50;

    public SerializableControlConfig()
    {
    }

    public SerializableControlConfig(IControlConfig config) : base(config)
    {
        Enable = config.Enable;
        SelectedFanCurve = config.SelectedFanCurve;
        SelectedOffset = config.SelectedOffset;
        // This copies the source's effective start, possibly its activation override, into the
        // backing field; SelectedActivation itself is not copied and stays null here.
        SelectedStart = config.SelectedStart;
        SelectedStop = config.SelectedStop;
        PairedFanSensor = config.PairedFanSensor;
        // As with the start, the effective step values are stored separately, while
        // SelectedCommandStep stays null in the copy.
        SelectedCommandStepUp = config.SelectedCommandStepUp;
        SelectedCommandStepDown = config.SelectedCommandStepDown;
        ManualControlValue = config.ManualControlValue;
        ManualControl = config.ManualControl;
        ForceApply = config.ForceApply;
        MinimumPercent = config.MinimumPercent;
        Calibration = config.Calibration;
    }

    /// <summary>
    /// The private constructor passes only the sensor source to the base class, so every control
    /// property keeps its initializer value.
    /// </summary>
    public static SerializableControlConfig DefaultConfig(IControlSensorSource sensorSource)
        => new SerializableControlConfig(sensorSource);

    private SerializableControlConfig(IControlSensorSource sensorSource) : base(sensorSource)
    {
    }

    public bool Enable { get; set; }

    public IFanCurveId SelectedFanCurve { get; set; } = default!;

    public float SelectedOffset { get; set; }

    public int SelectedStart
    {
        // Example: with SelectedActivation 30 and a stored start of 10, this returns 30, and
        // setting SelectedStart to 20 changes nothing that is read until SelectedActivation is
        // null.
        get => SelectedActivation ?? _selectedStart;
        set => _selectedStart = value;
    }

    public int SelectedStop { get; set; }

    public ISensorId PairedFanSensor { get; set; } = default!;

    public float SelectedCommandStepUp
    {
        // With SelectedCommandStep set to 5, both step up and step down read 5, whatever values
        // were stored for them.
        get => SelectedCommandStep ?? _selectedCommandStepUp;
        set => _selectedCommandStepUp = value;
    }

    public float SelectedCommandStepDown
    {
        get => SelectedCommandStep ?? _selectedCommandStepDown;
        set => _selectedCommandStepDown = value;
    }

    public bool ManualControl { get; set; }

    public bool ForceApply { get; set; }

    public int MinimumPercent { get; set; }

    public CalibrationPoint[]? Calibration { get; set; }

    /// <summary>
    /// Null means the separate up/down steps and start apply; a value overrides both steps or the
    /// start.
    /// </summary>
    public float? SelectedCommandStep { get; set; }
    public int? SelectedActivation { get; set; }
}

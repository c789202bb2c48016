/*
 * Serializable automatic fan curve with these defaults: step 2, deadband 3, response time 2, fan
 * speed 50 to 80, idle temperature 35 and load temperature 70. One constructor copies an
 * IAutoFanCurveConfig. The other converts the legacy shape, in which fan speeds are named
 * IdleFanSpeed and LoadFanSpeed and values are integers or a float.
 */
using System;
using FanControl.Serializable.Interfaces;

namespace FanControl.Serializable;

public class SerializableAutoFanCurve : SerializableFanCurve, IAutoFanCurveConfig
{
    public double Step { get; set; } = 2;

    public double Deadband { get; set; } = 3;

    public int SelectedResponseTime { get; set; } = 2;

    public double MinFanSpeed { get; set; } = 50;

    public double MaxFanSpeed { get; set; } = 80;

    public double LoadTemperature { get; set; } = 70;

    public double IdleTemperature { get; set; } = 35;

    public SerializableAutoFanCurve()
    {
    }

    public SerializableAutoFanCurve(IAutoFanCurveConfig config)
        : base(config)
    {
        // The base constructor copies only Name; every curve-specific value is copied here.
        Deadband = config.Deadband;
        IdleTemperature = config.IdleTemperature;
        LoadTemperature = config.LoadTemperature;
        MaxFanSpeed = config.MaxFanSpeed;
        MinFanSpeed = config.MinFanSpeed;
        SelectedResponseTime = config.SelectedResponseTime;
        SelectedTempSource = config.SelectedTempSource;
        Step = config.Step;
        IsHidden = config.IsHidden;
        CommandMode = config.CommandMode;
    }

    public SerializableAutoFanCurve(IAutoFanCurveLegacy autoLegacy)
    {
        Deadband = autoLegacy.Deadband;
        IdleTemperature = autoLegacy.IdleTemperature;
        LoadTemperature = autoLegacy.LoadTemperature;
        // The legacy load speed becomes the maximum and the idle speed the minimum; for example,
        // idle 40 and load 90 give MinFanSpeed 40 and MaxFanSpeed 90.
        MaxFanSpeed = autoLegacy.LoadFanSpeed;
        MinFanSpeed = autoLegacy.IdleFanSpeed;
        Name = autoLegacy.Name;
        SelectedResponseTime = autoLegacy.SelectedResponseTime;
        SelectedTempSource = autoLegacy.SelectedTempSource;
        Step = autoLegacy.Step;
    }

    public ISensorId SelectedTempSource { get; set; } = default!;

    public bool IsHidden { get; set; }

    public CommandMode CommandMode { get; set; }
}

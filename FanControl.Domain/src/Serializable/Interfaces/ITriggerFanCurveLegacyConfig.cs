/*
 * Read-only settings of a legacy trigger curve: a fan speed and temperature each for load and for
 * idle, plus a selected response time.
 */
using System;

namespace FanControl.Serializable.Interfaces;

public interface ITriggerFanCurveLegacyConfig : IFanCurveConfig, IFanCurveId, IHidden, ICommandMode, ITempSource
{
    int LoadFanSpeed { get; }

    double LoadTemperature { get; }

    int IdleFanSpeed { get; }

    double IdleTemperature { get; }

    int SelectedResponseTime { get; }
}

/*
 * Configuration problems the engine can report. These are sensors or fan curves missing for custom
 * sensors, curves or controls, and duplicate custom sensors or curves. None means no error.
 */
namespace FanControl.Domain.Engine
{
    public enum ErrorType
    {
        None,
        MissingSensorTimeAverage,
        MissingSensorOffset,
        MissingSensorsMix,
        MissingFileSensor,
        DuplicateCustomSensors,
        MissingSensorLinearFanCurve,
        MissingSensorGraphFanCurve,
        MissingSensorTriggerFanCurve,
        MissingSensorAutoFanCurve,
        MissingSensorSyncFanCurve,
        MissingFanCurvesMixFanCurve,
        DuplicateFanCurves,
        MissingTemperatureSensor,
        MissingControlSensor,
        MissingFanSensor,
        MissingFanCurve
    }
}

/*
 * Hysteresis settings with Reset and a Trigger check on the current temperature.
 */
namespace FanControl.ViewModels.Utilities;

public interface IHysteresis
{
    int HysteresisValue { get; set; }
    int ResponseTime { get; set; }

    void Reset();
    bool Trigger(float _currentTemperature, bool _forceTrigger = false);
}

/*
 * Contract for deciding whether a new reading should be acted on, given a hysteresis threshold and
 * a response time.
 */
namespace FanControl.Domain.Utilities
{
    public interface IHysteresis
    {
        double HysteresisValue { get; set; }
        int ResponseTime { get; set; }

        void Reset();
        bool Trigger(float _currentTemperature, bool _forceTrigger = false);
    }
}

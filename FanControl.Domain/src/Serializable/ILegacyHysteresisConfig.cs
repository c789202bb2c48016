/*
 * Read-only hysteresis settings with one shared value and response time, plus a one-way flag.
 */
namespace FanControl.Serializable
{
    public interface ILegacyHysteresisConfig
    {
        double SelectedHysteresis { get; }
        int SelectedResponseTime { get; }
        bool OneWayHysteresis { get; }
        bool IgnoreHysteresisAtLimits { get; }
    }
}

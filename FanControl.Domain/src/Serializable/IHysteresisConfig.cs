/*
 * Settable hysteresis settings, with separate values and response times for upward and downward
 * changes, plus a limits flag.
 */
namespace FanControl.Serializable
{
    public interface IHysteresisConfig
    {
        double HysteresisValueUp { get; set; }
        double HysteresisValueDown { get; set; }
        int ResponseTimeUp { get; set; }
        int ResponseTimeDown { get; set; }
        bool IgnoreHysteresisAtLimits { get; set; }
    }
}

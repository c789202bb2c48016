using FanControl.Serializable.Interfaces;
using Newtonsoft.Json;

namespace FanControl.Serializable;

/// <summary>
/// Hysteresis per direction on top of response times; defaults are 2 for hysteresis and 1 for
/// response time.
/// </summary>
public class SerializableHysteresisConfig : SerializableResponseTimeConfig, IHysteresisConfig
{
    public SerializableHysteresisConfig()
    {
        HysteresisValueUp = 2;
        HysteresisValueDown = 2;
        ResponseTimeUp = 1;
        ResponseTimeDown = 1;
        IgnoreHysteresisAtLimits = true;
    }

    public SerializableHysteresisConfig(double hysteresisValue, int responseTime)
    {
        HysteresisValueUp = hysteresisValue;
        HysteresisValueDown = hysteresisValue;
        ResponseTimeUp = responseTime;
        ResponseTimeDown = responseTime;
        IgnoreHysteresisAtLimits = true;
    }

    /// <summary>
    /// With one-way hysteresis, only the downward direction keeps the legacy values and a rise
    /// applies at once (hysteresis 0, response 1). E.g. hysteresis 3, response 5, one-way: up is 0/1, down is 3/5.
    /// </summary>
    public SerializableHysteresisConfig(ILegacyHysteresisConfig config)
    {
        HysteresisValueDown = config.SelectedHysteresis;
        ResponseTimeDown = config.SelectedResponseTime;
        ResponseTimeUp = config.OneWayHysteresis ? 1 : config.SelectedResponseTime;
        HysteresisValueUp = config.OneWayHysteresis ? 0 : config.SelectedHysteresis;
        IgnoreHysteresisAtLimits = config.IgnoreHysteresisAtLimits;
    }

    public double HysteresisValueUp { get; set; }

    public double HysteresisValueDown { get; set; }

    public bool IgnoreHysteresisAtLimits { get; set; }
}

/*
 * Control config that also accepts the property name MatchingFanSensor and maps it onto
 * PairedFanSensor for both reading and writing.
 */
using FanControl.Serializable.Interfaces;

namespace FanControl.Serializable;

public class LegacySerializableControl : SerializableControlConfig
{
    public ISensorId MatchingFanSensor
    {
        get => PairedFanSensor;
        set => PairedFanSensor = value;
    }
}

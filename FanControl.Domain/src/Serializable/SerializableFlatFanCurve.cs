/*
 * Fan curve that holds a fixed percentage, 50 by default, along with the hidden flag and command
 * mode.
 */
using FanControl.Serializable.Interfaces;

namespace FanControl.Serializable;

public class SerializableFlatFanCurve : SerializableFanCurve, IFlatFanCurveConfig
{
    public bool IsHidden { get; set; }

    public CommandMode CommandMode { get; set; }

    public float Percent { get; set; } = 50;
}

/*
 * Legacy automatic fan curve shape with integer temperatures and fan speeds; it is the input to
 * the legacy constructor of SerializableAutoFanCurve.
 */
using FanControl.Serializable.Interfaces;
using Newtonsoft.Json;

namespace FanControl.Serializable;

public class SerializableAutoFanCurveLegacy : SerializableFanCurve, IAutoFanCurveLegacy
{
    public ISensorId SelectedTempSource { get; set; } = default!;

    /// <summary>
    /// Written in "G9" format so the float round-trips exactly.
    /// </summary>
    [JsonConverter(typeof(G9FloatConverter))]
    public float Step { get; set; }

    public int Deadband { get; set; }

    public int SelectedResponseTime { get; set; }

    public int IdleFanSpeed { get; set; }

    public int LoadFanSpeed { get; set; }

    public int LoadTemperature { get; set; }

    public int IdleTemperature { get; set; }
}

/*
 * Settable form of the target curve settings, plus a Name. TargetFanCurve copies
 * SelectedResponseTime once when it is built, but reads the other values each time it uses them.
 */
using FanControl.Serializable.Interfaces;

namespace FanControl.Serializable
{
    public class SerializableTargetFanCurve : ITargetFanCurveConfig
    {
        public string Name { get; set; }
        public ISensorId? SelectedTempSource { get; set; }
        public int LoadFanSpeed { get; set; }
        public double LoadTemperature { get; set; }
        public int IdleFanSpeed { get; set; }
        public double IdleTemperature { get; set; }
        public int SelectedResponseTime { get; set; }
    }
}

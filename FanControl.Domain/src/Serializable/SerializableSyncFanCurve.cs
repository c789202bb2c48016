/*
 * Holds the settings of a curve tied to another control through SelectedControl, with an offset
 * and a proportional flag. It has only a parameterless constructor, so every value arrives through
 * setters or deserialization.
 */
using FanControl.Serializable.Interfaces;

namespace FanControl.Serializable
{
    public class SerializableSyncFanCurve : SerializableFanCurve, ISyncFanCurveConfig
    {
        public SerializableSyncFanCurve()
        {
        }

        public ISensorId SelectedControl { get; set; }
        public int SelectedOffset { get; set; }
        public bool Proportional { get; set; }
        public bool IsHidden { get; set; }
        public CommandMode CommandMode { get; set; }
    }
}

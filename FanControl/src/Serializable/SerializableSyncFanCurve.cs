/*
 * Data holder for a curve that follows a selected control with an offset.
 */
using System;

namespace FanControl.Serializable
{
    public class SerializableSyncFanCurve : ISyncFanCurve
    {
        public string Name { get; set; }

        public ISensorSource SelectedControl { get; set; }

        public int SelectedOffset { get; set; }
    }
}

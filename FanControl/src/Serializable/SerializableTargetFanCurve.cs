/*
 * Data holder for a curve set by idle and load points, each a fan speed and temperature, plus its
 * temperature source and response time.
 */
using System;

namespace FanControl.Serializable
{
    public class SerializableTargetFanCurve : ITargetFanCurve
    {
        public string Name { get; set; }

        public ISensorSource SelectedTempSource { get; set; }

        public int LoadFanSpeed { get; set; }
        public int LoadTemperature { get; set; }
        public int IdleFanSpeed { get; set;  }
        public int IdleTemperature { get; set; }

        public int SelectedResponseTime { get; set; }
    }
}

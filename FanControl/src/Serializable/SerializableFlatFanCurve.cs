/*
 * Settable data holder for a flat curve: a name and a percent.
 */
using System;

namespace FanControl.Serializable
{
    public class SerializableFlatFanCurve : IFlatFanCurve
    {
        public string Name { get; set; }

        public int Percent { get; set; }
    }
}

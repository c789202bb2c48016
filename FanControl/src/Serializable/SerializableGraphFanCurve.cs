/*
 * Settable data holder for a graph curve: name, points, temperature source, hysteresis and
 * response-time settings, and a one-way hysteresis flag; it has no behaviour.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace FanControl.Serializable
{
    public class SerializableGraphFanCurve : IGraphFanCurve
    {
        public string Name { get; set; }

        public IEnumerable<Point> Points { get; set; }

        public ISensorSource SelectedTempSource { get; set; }

        public int SelectedHysteresis { get; set; }

        public int SelectedResponseTime { get; set; }

        public bool OneWayHysteresis { get; set; }
    }
}

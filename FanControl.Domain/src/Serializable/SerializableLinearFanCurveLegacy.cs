/*
 * Old layout of a linear curve, with the hysteresis settings stored as flat fields. It is read
 * only so that SerializableLinearFanCurve's legacy constructor can fold it into the current form.
 */
using System;
using FanControl.Serializable.Interfaces;
using Newtonsoft.Json;

namespace FanControl.Serializable
{
    public class SerializableLinearFanCurveLegacy : SerializableFanCurve, ILinearFanCurveConfigLegacy
    {
        public int MaximumFanSpeed { get; set; }
        public double MaximumTemperature { get; set; }
        public int MinimumFanSpeed { get; set; }
        public double MinimumTemperature { get; set; }
        public double SelectedHysteresis { get; set; }

        public int SelectedResponseTime { get; set; }

        /// <summary>
        /// Pins the JSON name for Newtonsoft.Json, so the property is read from
        /// "SelectedTempSource" whatever the property naming rules do.
        /// </summary>
        [JsonProperty("SelectedTempSource")]
        public ISensorId SelectedTempSource { get; set; }

#pragma warning disable CS0612 // Type or member is obsolete
        /// <summary>
        /// Defaults to true, so an old file that lacks this property reads as true.
        /// </summary>
        [Obsolete]
        public bool IgnoreHysteresisAtLimits { get; set; } = true;
#pragma warning restore CS0612 // Type or member is obsolete

        public bool OneWayHysteresis { get; set; }

        public bool IsHidden { get; set; }
        public CommandMode CommandMode { get; set; }
    }
}

/*
 * Old trigger curve layout that holds the response time as a bare integer. It is read only so that
 * SerializableTriggerFanCurve's legacy constructor can convert it.
 */
using System;
using FanControl.Serializable.Interfaces;
using Newtonsoft.Json;

namespace FanControl.Serializable
{
    public class SerializableTriggerFanCurveLegacy : SerializableFanCurve, ITriggerFanCurveLegacyConfig
    {
        /// <summary>
        /// Pins the JSON name for Newtonsoft.Json to "SelectedTempSource".
        /// </summary>
        [JsonProperty("SelectedTempSource")]
        public ISensorId SelectedTempSource { get; set; }
        public int LoadFanSpeed { get; set; }
        public double LoadTemperature { get; set; }
        public int IdleFanSpeed { get; set; }
        public double IdleTemperature { get; set; }
        /// <summary>
        /// The conversion wraps this value in a SerializableResponseTimeConfig.
        /// </summary>
        public int SelectedResponseTime { get; set; }
        public CommandMode CommandMode { get; set; }
        public bool IsHidden { get; set; }
        
    }
}

/*
 * Turns a calibration point into a two-property JSON object and back. Both directions use the same
 * nameof-derived names, so they stay in step, and a null point is a JSON null both ways.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FanControl.Domain
{
    /// <summary>
    /// Reads and writes a calibration point as {"Command": 50, "Rpm": 1000}; Rpm may be null.
    /// </summary>
    public class CalibrationPointJsonConverter : JsonConverter<CalibrationPoint>
    {
        public override void WriteJson(JsonWriter writer, CalibrationPoint? value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            writer.WriteStartObject();
            writer.WritePropertyName(nameof(CalibrationPoint.Command));
            writer.WriteValue(value.Command);
            writer.WritePropertyName(nameof(CalibrationPoint.Rpm));
            writer.WriteValue(value.Rpm);
            writer.WriteEndObject();
        }

        public override CalibrationPoint? ReadJson(JsonReader reader, Type objectType, CalibrationPoint? existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;

            var point = JObject.Load(reader);
            // Missing properties get defaults: {"Command": 50} reads as Command 50 with a null
            // Rpm, and {} reads as Command 0.
            return new CalibrationPoint(point[nameof(CalibrationPoint.Command)]?.Value<int>() ?? 0, point[nameof(CalibrationPoint.Rpm)]?.Value<float?>());
        }
    }
}

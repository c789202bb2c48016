/*
 * Write-only Json.NET converter that writes a double as a raw JSON number in the round-trip "G17"
 * format with invariant culture. The text therefore reads back to the same double and uses "." as
 * the decimal separator; with CanRead false, reading falls back to Json.NET's normal handling.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace FanControl.Serializable;

public class G17DoubleConverter : JsonConverter<double>
{
    public override bool CanRead => false;

    public override double ReadJson(JsonReader reader, Type objectType, double existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        throw new NotImplementedException();
    }

    public override void WriteJson(JsonWriter writer, double value, JsonSerializer serializer)
    {
        writer.WriteRawValue(value.ToString("G17", CultureInfo.InvariantCulture));
    }
}

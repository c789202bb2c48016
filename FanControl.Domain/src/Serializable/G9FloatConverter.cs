/*
 * Write-only Json.NET converter that writes a float as a raw JSON number in the round-trip "G9"
 * format with invariant culture. The text therefore reads back to the same float and uses "." as
 * the decimal separator; with CanRead false, reading falls back to Json.NET's normal handling.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace FanControl.Serializable;

public class G9FloatConverter : JsonConverter<float>
{
    public override bool CanRead => false;

    public override float ReadJson(JsonReader reader, Type objectType, float existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        throw new NotImplementedException();
    }

    public override void WriteJson(JsonWriter writer, float value, JsonSerializer serializer)
    {
        writer.WriteRawValue(value.ToString("G9", CultureInfo.InvariantCulture));
    }
}

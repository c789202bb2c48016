/*
 * Json.NET converter that reads a value declared as exactly TAbstract as the concrete TReal, which
 * needs a parameterless constructor; subtypes are not matched, and writing hands the value
 * straight back to the serializer.
 */
using Newtonsoft.Json;
using System;

namespace FanControl.Serializable
{
    public class TypeMap<TReal, TAbstract> : JsonConverter where TReal : TAbstract, new()
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(TAbstract);
        }

        public override object ReadJson(JsonReader reader, Type type, object value, JsonSerializer jser)
        {
            return jser.Deserialize<TReal>(reader);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer jser)
        {
            jser.Serialize(writer, value);
        }
    }
}

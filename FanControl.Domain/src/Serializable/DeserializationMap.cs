/*
 * Newtonsoft.Json converters that deserialize an abstract or interface type into a concrete class.
 * The two-type version always reads the one mapped class. The builder-made version picks among
 * registered classes by comparing their public property names with the JSON object's keys. Both
 * report CanWrite false, so the serializer writes values itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FanControl.Serializable;

public class DeserializationMap<TReal, TAbstract>
    : JsonConverter
        where TReal : TAbstract, new()
{
    public override bool CanRead => true;
    public override bool CanWrite => false;
    public override bool CanConvert(Type objectType) => objectType == typeof(TAbstract);

    public override object? ReadJson(JsonReader reader, Type type, object? value, JsonSerializer jser)
        => jser.Deserialize<TReal>(reader);

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer jser)
        => jser.Serialize(writer, value);
}

public class DeserializationMap<TAbstract>
    : JsonConverter, IDeserializationMapBuilder<TAbstract>
{
    public static IDeserializationMapBuilder<TAbstract> GetBuilder() => new DeserializationMap<TAbstract>();
    /// <summary>
    /// Candidate concrete types in registration order. Because the LINQ ordering is stable, this
    /// order breaks ties in ReadJson.
    /// </summary>
    private List<Type> _types = new();

    private DeserializationMap() { }

    public override bool CanRead => true;
    public override bool CanWrite => false;
    public override bool CanConvert(Type objectType) => objectType == typeof(TAbstract);

    public override object? ReadJson(JsonReader reader, Type type, object? value, JsonSerializer jser)
    {
        if (reader.TokenType == JsonToken.Null)
        {
            return null;
        }

        // Loads the whole object so its keys can be inspected and then replayed into the chosen
        // type.
        var jObject = JObject.Load(reader);
        // The most matching property names wins, then the fewest unmatched ones. For example, keys
        // {Name, Percent} against a type with Name, Percent and IsHidden (2 matched, 1 missing)
        // beat a type with Name and Points (1 matched).
        var realType = _types
            .Select(t => new
            {
                t,
                numMatchingProperties = t.GetProperties().Where(p => jObject.ContainsKey(p.Name)).Count(),
                numMissingProperties = t.GetProperties().Where(p => !jObject.ContainsKey(p.Name)).Count()
            })
            .OrderByDescending(r => r.numMatchingProperties)
            .ThenBy(r => r.numMissingProperties)
            .Select(r => r.t)
            .FirstOrDefault();

        // Reached only when no types were registered, since any registered type yields a
        // candidate.
        if (realType == null)
        {
            throw new Exception("No target type found for item with the following properties: " + string.Join(", ", jObject.Properties()) + " ");
        }

        // ToObject with the same serializer keeps its settings and converters for nested values.
        return jObject.ToObject(realType, jser);
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer jser)
        => throw new NotSupportedException();

    /// <summary>
    /// Returns the same instance so registrations chain. Build also returns this instance, so types
    /// added after Build still take effect.
    /// </summary>
    public IDeserializationMapBuilder<TAbstract> AddType<TReal>() where TReal : TAbstract, new()
    {
        _types.Add(typeof(TReal));
        return this;
    }

    public DeserializationMap<TAbstract> Build()
    {
        return this;
    }
}

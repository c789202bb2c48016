/*
 * Read-only Json.NET converters that turn JSON for an abstract or interface type into a concrete
 * class. The two-parameter map always reads the single TReal. The one-parameter map is built with
 * GetBuilder, AddType calls and Build, and it keeps a list of candidate types. For each JSON
 * object it picks the candidate whose public property names appear most often among the object's
 * keys. A tie goes to the candidate with the fewest properties missing from the JSON, and a full
 * tie to the type added first, because LINQ ordering is stable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FanControl.Serializable;

public class InterfaceDeserializationMap<TReal, TAbstract>
    : JsonConverter
    where TReal : TAbstract, new()
{
    public override bool CanRead => true;

    public override bool CanWrite => false;

    public override bool CanConvert(Type objectType)
    {
        // Only an exact match on TAbstract is handled; derived or implementing types use other
        // converters or the default handling.
        return objectType == typeof(TAbstract);
    }

    public override object ReadJson(JsonReader reader, Type type, object? value, JsonSerializer jser)
        => jser.Deserialize<TReal>(reader)!;

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer jser)
        => jser.Serialize(writer, value);
}

public class InterfaceDeserializationMap<TAbstract> : JsonConverter, IDeserializationMapBuilder<TAbstract>
{
    /// <summary>
    /// The constructor is private, so this builder is the only way to create the map.
    /// </summary>
    public static IDeserializationMapBuilder<TAbstract> GetBuilder() => new InterfaceDeserializationMap<TAbstract>();

    /// <summary>
    /// Candidates are kept in the order they were added; that order decides full ties.
    /// </summary>
    private List<Type> _types = new List<Type>();

    private InterfaceDeserializationMap()
    {
    }

    public override bool CanRead => true;

    public override bool CanWrite => false;

    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(TAbstract);
    }

    public override object? ReadJson(JsonReader reader, Type type, object? value, JsonSerializer jser)
    {
        // A JSON null becomes a null reference here, because JObject.Load expects an object token.
        if (reader.TokenType == JsonToken.Null)
        {
            return null;
        }

        var jsonObject = JObject.Load(reader);

        // Example: for keys Name, Points and SelectedTempSource, a type with Name, Points,
        // SelectedTempSource and IsHidden scores 3 matched and 1 missing, while a type with Name
        // and Percent scores 1, so the first type wins.
        var bestMatchType = _types
            .Select(t => new
            {
                type = t,
                count = t.GetProperties().Where(p => jsonObject.ContainsKey(p.Name)).Count(),
                missing = t.GetProperties().Where(p => !jsonObject.ContainsKey(p.Name)).Count()
            })
            .OrderByDescending(r => r.count)
            .ThenBy(r => r.missing)
            .Select(r => r.type)
            .FirstOrDefault();

        // This is reached only when no type was added; otherwise some candidate is chosen even if
        // none of its properties match.
        if(bestMatchType == null)
        {
            throw new Exception("No target type found for item with the following properties: " +
                string.Join(", ", jsonObject.Properties()) + " ");
        }

        // Passing the same serializer keeps its converters in effect for the nested values of the
        // chosen type.
        return jsonObject.ToObject(bestMatchType, jser);
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        throw new NotImplementedException();
    }

    public IDeserializationMapBuilder<TAbstract> AddType<TReal>() where TReal : TAbstract, new()
    {
        _types.Add(typeof(TReal));
        // Returning the same instance lets AddType calls be chained before Build.
        return this;
    }

    public InterfaceDeserializationMap<TAbstract> Build() => this;
}

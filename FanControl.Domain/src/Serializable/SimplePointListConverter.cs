/*
 * Converts between JSON and a read-only list of WPF points. Writing emits the compact text form
 * shown below, and reading accepts either element form, so older and newer files both load. A JSON
 * null maps to a null list both ways.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FanControl.Serializable;

/// <summary>
/// Point list of the older graph layout: each point is written as the text "X,Y" with invariant
/// numbers, e.g. ["40,20","80,80"]. Reading also takes the points as {"X":..,"Y":..} objects.
/// </summary>
public class SimplePointListConverter : JsonConverter<IReadOnlyList<Point>>
{
    public override void WriteJson(JsonWriter writer, IReadOnlyList<Point>? value, JsonSerializer serializer)
    {
        if (value == null)
        {
            writer.WriteNull();
            return;
        }

        writer.WriteStartArray();
        foreach (var point in value)
            writer.WriteValue(string.Format(CultureInfo.InvariantCulture, "{0},{1}", point.X, point.Y));
        writer.WriteEndArray();
    }

    public override IReadOnlyList<Point>? ReadJson(JsonReader reader, Type objectType, IReadOnlyList<Point>? existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
            return null;

        // The whole array is loaded at once, and each element is turned into a point
        // independently, so string and object elements may be mixed.
        return JArray.Load(reader).Select(ReadPoint).ToArray();
    }

    private static Point ReadPoint(JToken token)
    {
        if (token is JObject point)
            return new Point(point.Value<double>("X"), point.Value<double>("Y"));

        var parts = token.Value<string>()!.Split(',');
        // "40.5,20" splits into "40.5" and "20", giving Point(40.5, 20). The invariant culture
        // keeps the dot as the decimal mark on any system locale.
        return new Point(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture));
    }
}

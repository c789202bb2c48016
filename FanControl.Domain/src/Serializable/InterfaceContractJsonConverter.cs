/*
 * Write-only Json.NET converter that writes an object through the public instance properties of a
 * chosen contract type and that type's interfaces, not through the object's runtime type. Members
 * that only the concrete class adds are left out. WriteJson gathers those properties and passes
 * each value to SerializePropertyValue. That method writes null, walks collections element by
 * element, starts a nested converter for interface-typed values and hands every other value to the
 * serializer. The generic subclass only fixes the contract type as T.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace FanControl.Serializable;

public class InterfaceContractJsonConverter<T>
    : InterfaceContractJsonConverter where T : class
{
    public InterfaceContractJsonConverter()
        : base(typeof(T))
    {
    }
}

public class InterfaceContractJsonConverter : JsonConverter
{
    private readonly Type _type;

    public override bool CanRead => false;

    public override bool CanWrite => true;

    /// <summary>
    /// Matches the contract type and anything assignable to it, such as a concrete class that
    /// implements the contract interface.
    /// </summary>
    public override bool CanConvert(Type objectType) =>
        _type.IsAssignableFrom(objectType);

    public InterfaceContractJsonConverter(Type type)
    {
        _type = type;
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        writer.WriteStartObject();
        // When the contract is an interface, GetProperties returns only the members it declares
        // itself, so its inherited interfaces are listed as well to reach their properties; the
        // contract type's own properties come last.
        foreach (var prop in _type.GetInterfaces().Append(_type).SelectMany(x => x.GetProperties(BindingFlags.Instance | BindingFlags.Public)))
        {
            writer.WritePropertyName(prop.Name);
            SerializePropertyValue(
                writer,
                prop.GetValue(value),
                prop.PropertyType,
                serializer);
        }

        writer.WriteEndObject();
    }

    private void SerializePropertyValue(
        JsonWriter writer,
        object? value,
        Type declaredType,
        JsonSerializer serializer)
    {
        // Null is written before any type checks, so a null element inside a collection also ends
        // up here during the recursive call.
        if (value == null)
        {
            writer.WriteNull();
            return;
        }

        // If it's a collection type
        if (typeof(IEnumerable).IsAssignableFrom(declaredType) && declaredType != typeof(string))
        {
            writer.WriteStartArray();
            foreach (var item in (IEnumerable)value)
            {
                // Arrays use their element type and generic collections use their first type
                // argument; for example, IReadOnlyList of ISensorId gives ISensorId, so each
                // element goes through the interface branch below. Other collections fall back to
                // the item's runtime type.
                var itemType = declaredType.IsArray
                    ? declaredType.GetElementType()!
                    : declaredType.GetGenericArguments().FirstOrDefault() ?? item?.GetType()!;

                SerializePropertyValue(writer, item, itemType, serializer);
            }

            writer.WriteEndArray();
            return;
        }

        // Use interface-based contract if declared type is an interface
        if (declaredType.IsInterface)
        {
            // A fresh converter for the declared interface keeps nested values limited to that
            // interface's properties as well.
            new InterfaceContractJsonConverter(declaredType).WriteJson(writer, value, serializer);
        }
        else
        {
            // Concrete declared types go through the serializer with its normal settings and
            // converters.
            serializer.Serialize(writer, value);
        }
    }

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        throw new NotImplementedException("DeclaredTypeJsonConverter is write-only.");
    }
}

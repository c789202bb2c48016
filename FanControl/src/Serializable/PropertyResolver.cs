/*
 * Limits and orders the JSON properties of each registered type. AddSerializationContract records
 * the sorted property names of a contract type and of its interfaces. CreateProperties then keeps
 * only writable properties named in that record and sorts them by name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace FanControl.Serializable
{
    public class PropertyResolver : DefaultContractResolver
    {
        private readonly Dictionary<Type, string[]> _propertyNamesByType = new Dictionary<Type, string[]>();

        public PropertyResolver AddSerializationContract<TReal, TContract>()
            where TReal : TContract
        {
            // GetProperties on an interface returns only the properties it declares itself, so
            // inherited interfaces are added here.
            var props = typeof(TContract)
                .GetInterfaces()
                .Append(typeof(TContract))
                .SelectMany(t => t.GetProperties())
                .Select(x => x.Name)
                .OrderBy(x => x)
                .ToArray();

            // Registering the same real type twice makes Dictionary.Add throw.
            _propertyNamesByType.Add(typeof(TReal), props);

            return this;
        }

        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            var allowedNames = _propertyNamesByType.TryGetValue(type, out var dictValue) ? dictValue : Array.Empty<string>();
            return base.CreateProperties(type, memberSerialization)
                .Where(p => p.Writable)
                .Where(p => allowedNames.Length == 0 || allowedNames.Contains(p.PropertyName))
                .OrderBy(x => x.PropertyName)
                .ToList();
        }
    }
}

/*
 * Serializable reference to a sensor that carries only its identifier string.
 */
using FanControl.Serializable.Interfaces;

namespace FanControl.Serializable
{
    public class SerializableSensorId : ISensorId
    {
        public string Identifier { get; set; }
    }
}

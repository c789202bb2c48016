/*
 * Abstract base for user-defined sensors that stores a nickname and a hidden flag. Identifier is
 * always computed from the subclass's Type and the NickName, and its setter discards any value, so
 * an identifier read from JSON is replaced by the computed one.
 */
using FanControl.Domain.Engine;
using FanControl.Domain.Utilities;
using FanControl.Serializable.Interfaces;
using Newtonsoft.Json;

namespace FanControl.Serializable;

public abstract class SerializableCustomSensorConfig : ISensorConfig
{
    /// <summary>
    /// Each subclass fixes its type, so it is not stored in JSON.
    /// </summary>
    [JsonIgnore]
    public abstract CustomSensorType Type { get; }

    public SerializableCustomSensorConfig()
    {
    }

    public SerializableCustomSensorConfig(ISensorConfig config)
    {
        NickName = config.NickName;
        IsHidden = config.IsHidden;
    }

    public string NickName { get; set; } = default!;

    public string Identifier
    {
        get => CustomSensorsUtilities.GetIdentifier(Type, NickName);
        // The empty setter lets a deserializer assign the property without error while the
        // computed value stays in force.
        set { }
    }

    public bool IsHidden { get; set; }
}

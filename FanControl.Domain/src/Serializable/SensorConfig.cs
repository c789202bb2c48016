/*
 * Sensor interfaces built on a string Identifier: configs add a name and nickname; sources add a
 * backend type and a nullable value.
 */
using FanControl.Domain;

namespace FanControl.Serializable;

public interface ISensorConfig : ISensorId, IHidden
{
    string Name { get; }

    string NickName { get; }
}

public interface ISensorId
{
    string Identifier { get; }
}

public interface ISensorSource : ISensorId
{
    BackendSensorType Type { get; }

    float? Value { get; }
}

/*
 * Serves sensor readings over gRPC from a snapshot of the engine's sensors. The snapshot is
 * rebuilt when the computer access layer finishes initializing or the engine loads a config, and
 * emptied when the layer closes. SetSensors assigns a fresh array and a fresh case-insensitive
 * lookup, so a call already enumerating the old array keeps working on it. Each entry pairs a
 * reused SensorMessage with a closure that copies the sensor's current value into it. The RPC
 * methods run that closure just before handing the message out.
 */
using FanControl.Domain;
using FanControl.Domain.Engine;
using FanControl.Domain.Interfaces;
using FanControl.Serializable.Interfaces;

using Grpc.Core;

using System.Collections.Frozen;
using System.Diagnostics.CodeAnalysis;

using static SensorsRPC;

namespace FanControl.Service;

public sealed class SensorsRPCService : SensorsRPCBase, IDisposable
{
    private readonly IComputerAccessLayer _cal;
    private readonly IFanControlEngine _engine;
    /// <summary>
    /// There are two views of one snapshot: the array keeps engine order for GetAllSensors, and the
    /// dictionary serves lookups by identifier. Both are reassigned in SetSensors.
    /// </summary>
    private (SensorMessage Message, Action UpdateValue)[] _sensors;
    private IReadOnlyDictionary<string, (SensorMessage Message, Action UpdateValue)> _sensorsById =
        new Dictionary<string, (SensorMessage Message, Action UpdateValue)>(StringComparer.OrdinalIgnoreCase);

    public SensorsRPCService(IComputerAccessLayer cal, IFanControlEngine engine)
    {
        _cal = cal;
        _engine = engine;

        _cal.Initialized += Cal_Initialized;
        _cal.Closing += Cal_Closing;
        _engine.ConfigLoaded += Engine_ConfigLoaded;
        _sensors = [];
    }

    public override Task<GetAllSensorsReply> GetAllSensors(GetAllSensorsRequest request, ServerCallContext context)
    {
        var reply = new GetAllSensorsReply();
        foreach (var (sensor, updateValue) in _sensors)
        {
            // Values are refreshed at request time rather than cached, so each reply reflects the
            // sensor at the moment of the call.
            updateValue();
            reply.Sensors.Add(sensor);
        }

        return Task.FromResult(reply);
    }

    public override Task<ReadSensorValuesReply> ReadSensorValues(ReadSensorValuesRequest request, ServerCallContext context)
    {
        var reply = new ReadSensorValuesReply();
        foreach (string id in request.Ids)
        {
            // Unknown ids are left out of the reply instead of failing the call, and so are
            // sensors with blank identifiers, which SetSensors skips. The lookup ignores case, so
            // "CPU" and "cpu" match the same sensor.
            if (!_sensorsById.TryGetValue(id, out var sensor))
            {
                continue;
            }

            sensor.UpdateValue();
            reply.Values[id] = sensor.Message.Value;
        }

        return Task.FromResult(reply);
    }

    private void Cal_Initialized()
    {
        SetSensors(BuildSensorList(_engine));
    }

    private void Engine_ConfigLoaded(IReadOnlyCollection<Error> _)
    {
        SetSensors(BuildSensorList(_engine));
    }

    private void Cal_Closing()
    {
        SetSensors([]);
    }

    private void SetSensors((SensorMessage Message, Action UpdateValue)[] sensors)
    {
        _sensors = sensors;

        var sensorsById = new Dictionary<string, (SensorMessage Message, Action UpdateValue)>(
            sensors.Length,
            StringComparer.OrdinalIgnoreCase);

        foreach (var sensor in sensors)
        {
            if (string.IsNullOrWhiteSpace(sensor.Message.Identifier))
            {
                continue;
            }

            // If an identifier appears twice, the later sensor wins in the lookup while the array
            // still holds both.
            sensorsById[sensor.Message.Identifier] = sensor;
        }

        _sensorsById = sensorsById;
    }

    public void Dispose()
    {
        _cal.Initialized -= Cal_Initialized;
        _cal.Closing -= Cal_Closing;
        _engine.ConfigLoaded -= Engine_ConfigLoaded;
    }

    private static (SensorMessage Message, Action UpdateValue)[] BuildSensorList(IFanControlEngine engine)
    {
        // Speed sensors, temperatures, custom sensors and those controls that are also configured
        // sensors are merged, in that order. The Concat type arguments widen each collection to a
        // shared sensor interface.
        return engine.SpeedSensors
            .Concat<IConfigurableSensor<ISensorConfig>>(engine.Temperatures)
            .Concat<IConfiguredSensor<ISensorConfig>>(engine.CustomSensors)
            .Concat(engine.Controls.OfType<IConfiguredSensor<ISensorConfig>>())
            .Select(s =>
            {
                var value = new SensorValue();
                void UpdateValue()
                {
                    // A sensor with no reading clears the message value instead of leaving the
                    // previous reading in place.
                    if (s.Value.HasValue)
                    {
                        value.Value = s.Value.Value;
                        return;
                    }

                    value.ClearValue();
                }

                // A missing or blank nickname falls back to the sensor's own name; for example, a
                // nickname of "  " shows Name.
                string? name = s.Config?.NickName;
                if (name is null || string.IsNullOrWhiteSpace(name))
                {
                    name = s.Name;
                }

                var message = new SensorMessage
                {
                    Identifier = s.Identifier ?? string.Empty,
                    Name = name,
                    Origin = s.Origin ?? string.Empty,
                    Type = (SensorMessageType)s.Type,
                    Value = value
                };

                // Filling the value once here means a freshly built snapshot already carries
                // readings.
                UpdateValue();
                return (message, (Action)UpdateValue);
            })
            .ToArray();
    }
}

/*
 * Serves sensor listings and values over gRPC from a cached snapshot of the engine's sensors. The
 * snapshot is rebuilt when the hardware access layer finishes initializing or the engine loads a
 * config, and it is emptied when the layer closes. Each entry pairs a reusable SensorMessage with
 * a closure that copies the sensor's current reading into it. Requests refresh values lazily by
 * running those closures, and Dispose removes the three event subscriptions.
 */
using FanControl.Domain;
using FanControl.Domain.Engine;
using FanControl.Domain.Interfaces;
using FanControl.Serializable.Interfaces;
using Grpc.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;

namespace FanControl.Service
{
	public sealed class SensorsRPCService : SensorsRPC.SensorsRPCBase, IDisposable
	{
		private readonly IComputerAccessLayer _cal;
		private readonly IFanControlEngine _engine;
		/// <summary>
		/// Replaced as a whole by SetSensors and never modified in place; the same message objects
		/// are reused across calls.
		/// </summary>
		private (SensorMessage Message, Action UpdateValue)[] _sensors;
		/// <summary>
		/// Empty until the first Initialized or ConfigLoaded event; lookups ignore case.
		/// </summary>
		private IReadOnlyDictionary<string, (SensorMessage Message, Action UpdateValue)> _sensorsById =
			new Dictionary<string, (SensorMessage Message, Action UpdateValue)>(StringComparer.OrdinalIgnoreCase);

		public SensorsRPCService(IComputerAccessLayer cal, IFanControlEngine engine)
		{
			_cal = cal;
			_engine = engine;
			_cal.Initialized += Cal_Initialized;
			_cal.Closing += Cal_Closing;
			_engine.ConfigLoaded += Engine_ConfigLoaded;

			_sensors = Array.Empty<(SensorMessage, Action)>();
		}

		public override Task<GetAllSensorsReply> GetAllSensors(GetAllSensorsRequest request, ServerCallContext context)
		{
			var reply = new GetAllSensorsReply();
			foreach (var item in _sensors)
			{
				var msg = item.Message;
				// Returns the same message instances on every call; only their values are
				// refreshed first.
				item.UpdateValue();
				reply.Sensors.Add(msg);
			}

			return Task.FromResult(reply);
		}

		public override Task<ReadSensorValuesReply> ReadSensorValues(ReadSensorValuesRequest request, ServerCallContext context)
		{
			var reply = new ReadSensorValuesReply();
			foreach (var id in request.Ids)
			{
				// Unknown identifiers are skipped silently rather than producing an error.
				if (!_sensorsById.TryGetValue(id, out var sensor))
					continue;

				sensor.UpdateValue();
				// Sensors that have never had a reading are left out of the Values map.
				if (sensor.Message.HasValue)
					reply.Values[id] = sensor.Message.Value;
			}

			return Task.FromResult(reply);
		}

		private void Cal_Initialized()
		{
			SetSensors(BuildSensorList(_engine));
		}

		private void Engine_ConfigLoaded(IReadOnlyCollection<FanControl.Domain.Engine.Error> obj)
		{
			SetSensors(BuildSensorList(_engine));
		}

		private void Cal_Closing()
		{
			SetSensors(Array.Empty<(SensorMessage, Action)>());
		}

		private void SetSensors((SensorMessage Message, Action UpdateValue)[] sensors)
		{
			_sensors = sensors;
			// Blank identifiers are kept in the array, so GetAllSensors lists them, but they
			// cannot be read by id. When identifiers collide ignoring case, the later sensor wins.
			var sensorsById = new Dictionary<string, (SensorMessage Message, Action UpdateValue)>(sensors.Length, StringComparer.OrdinalIgnoreCase);
			foreach (var sensor in sensors)
			{
				if (string.IsNullOrWhiteSpace(sensor.Message.Identifier))
					continue;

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
			// The order is speed sensors, temperatures, custom sensors, then controls that are
			// also configured sensors. The generic Concat arguments upcast each sequence to a
			// shared sensor interface.
			return engine.SpeedSensors.Concat<IConfigurableSensor<ISensorConfig>>(engine.Temperatures)
				.Concat<IConfiguredSensor<ISensorConfig>>(engine.CustomSensors)
				.Concat(engine.Controls.OfType<IConfiguredSensor<ISensorConfig>>())
				.Select(s =>
				{
					var name = s.Config?.NickName;
					// A nickname of "  " counts as absent, so the sensor's own Name is shown
					// instead.
					var uiName = name != null && !string.IsNullOrWhiteSpace(name)
						? name
						: s.Name;

					var msg = new SensorMessage
					{
						Identifier = s.Identifier ?? string.Empty,
						Name = uiName,
						Origin = s.Origin ?? string.Empty,
						Type = s.Type
					};

					// Only a present reading is copied, so a sensor that loses its value keeps the
					// last one in its message.
					Action updateValue = () =>
					{
						if (s.Value.HasValue)
							msg.Value = s.Value.Value;
					};

					// Gives each message its current value at build time.
					updateValue();

					return (Message: msg, UpdateValue: updateValue);
				}).ToArray();
		}
	}
}
